namespace MideRel.Analytics
{
  // A change to a player's profile (Mixpanel's engage API); the action says how its properties apply.
  public abstract class MixpanelPlayerDataEvent : AbstractIdentifiableAnalyticsEvent
  {
    public enum PlayerDataActionType
    {
      set,
      set_once,
      add,
      append,
      union,
      remove,
      unset,
      delete
    }

    private readonly PlayerDataActionType _actionType;

    protected MixpanelPlayerDataEvent(string distinctId, PlayerDataActionType actionType) : base(distinctId)
    {
      _actionType = actionType;
    }

    public string EngageOption
    {
      get { return _actionType.ToString(); }
    }
  }
}
