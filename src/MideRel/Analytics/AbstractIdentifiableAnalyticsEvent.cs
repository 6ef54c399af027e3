namespace MideRel.Analytics
{
  // An analytics event that names the player it is about.
  public abstract class AbstractIdentifiableAnalyticsEvent : AbstractAnalyticsEvent
  {
    protected AbstractIdentifiableAnalyticsEvent(string distinctId)
    {
      DistinctId = distinctId;
    }

    public string DistinctId { get; private set; }
  }
}
