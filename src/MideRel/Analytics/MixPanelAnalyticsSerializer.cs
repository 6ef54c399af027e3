namespace MideRel.Analytics
{
  public class MixPanelAnalyticsSerializer : BaseMixpanelLikeSerializer
  {
    private const string API_TRACK_URL_FORMAT = "https://api.mixpanel.com/track/?data={0}&ip=1";
    private const string API_ENGAGE_URL_FORMAT = "https://api.mixpanel.com/engage/?data={0}";

    private const string API_TRACK_URL_FORMAT_BATCH = "https://api.mixpanel.com/track/";
    private const string API_ENGAGE_URL_FORMAT_BATCH = "https://api.mixpanel.com/engage/";

    protected override string EngageUrlFormat
    {
      get { return API_ENGAGE_URL_FORMAT; }
    }

    protected override string EngageBatchUrlFormat
    {
      get { return API_ENGAGE_URL_FORMAT_BATCH; }
    }

    protected override string TrackUrlFormat
    {
      get { return API_TRACK_URL_FORMAT; }
    }

    protected override string TrackBatchUrlFormat
    {
      get { return API_TRACK_URL_FORMAT_BATCH; }
    }

    protected override string PeopleUrlFormat
    {
      get { return API_ENGAGE_URL_FORMAT; }
    }

    protected override string PeopleBatchUrlFormat
    {
      get { return API_ENGAGE_URL_FORMAT_BATCH; }
    }
  }
}
