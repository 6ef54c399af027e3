using System;
using System.Collections.Generic;
using MideRel.Extensions;

namespace MideRel.Analytics
{
  public class GardevelAnalyticsSerializer : BaseMixpanelLikeSerializer
  {
    private const string GUID_REQUEST_KEY = "guid";
    private const string TIME_REQUEST_KEY = "time";

    private string _eventsUrlFormat;
    private string _peopleUrlFormat;

    protected override string EngageUrlFormat
    {
      get { return _eventsUrlFormat; }
    }

    protected override string EngageBatchUrlFormat
    {
      get { return _eventsUrlFormat; }
    }

    protected override string TrackUrlFormat
    {
      get { return _eventsUrlFormat; }
    }

    protected override string TrackBatchUrlFormat
    {
      get { return _eventsUrlFormat; }
    }

    protected override string PeopleUrlFormat
    {
      get { return _peopleUrlFormat; }
    }

    protected override string PeopleBatchUrlFormat
    {
      get { return _peopleUrlFormat; }
    }

    public void SetSettings(string token, string eventsUrlFormat, string peopleUrlFormat)
    {
      SetSettings(null, token, eventsUrlFormat, peopleUrlFormat);
    }

    public void SetSettings(string distinctId, string token, string eventsUrlFormat, string peopleUrlFormat)
    {
      SetSettings(distinctId, token);

      _eventsUrlFormat = eventsUrlFormat;
      _peopleUrlFormat = peopleUrlFormat;
    }

    public override void LogEventBatch(List<AbstractAnalyticsEvent> eventsToLog, IDictionary<string, object> sessionContext)
    {
      foreach (var eventToLog in eventsToLog)
      {
        LogEvent(eventToLog, sessionContext);
      }
    }

    protected override Dictionary<string, object> ParseGameEvent(AbstractAnalyticsEvent eventToLog, IDictionary<string, object> sessionContext)
    {
      var eventProperties = base.ParseGameEvent(eventToLog, sessionContext);
      AddGuid(eventProperties);
      AddTime(eventProperties, eventToLog.EventTime.GetPosixTimestamp());
      return eventProperties;
    }

    protected override Dictionary<string, object> ParsePlayerEvent(MixpanelPlayerDataEvent eventToLog)
    {
      var eventProperties = base.ParsePlayerEvent(eventToLog);
      AddGuid(eventProperties);
      return eventProperties;
    }

    protected override Dictionary<string, object> ParseTransactionEvent(MixpanelPlayerTransactionEvent eventToLog)
    {
      var eventProperties = base.ParseTransactionEvent(eventToLog);
      AddGuid(eventProperties);
      return eventProperties;
    }

    private void AddGuid(Dictionary<string, object> result)
    {
      result.Add(GUID_REQUEST_KEY, Guid.NewGuid().ToString());
    }

    private void AddTime(Dictionary<string, object> result, int timestamp)
    {
      result.Add(TIME_REQUEST_KEY, timestamp);
    }
  }
}
