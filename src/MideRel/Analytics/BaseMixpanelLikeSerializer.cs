using System;
using System.Collections.Generic;
using System.Linq;
using CobraNewtonsoft.Json;
using MideRel.Extensions;
using MideRel.Logs;

namespace MideRel.Analytics
{
  public abstract class BaseMixpanelLikeSerializer : IAnalyticsSerializer
  {
    #region Private & Protected Variables

    private const string SESSION_DURATION_KEY = "SessionDuration";
    private const string EVENT_NUNBER_KEY = "EventNumber";

    private string _distinctId;
    private string _token;

    #endregion

		#region Properties

    public event Action<SerializedEventToSend> OnSendSerializedEvent;
    public event Action<SerializedEventToSend> OnSendSerializedEventBatch;
    public Action<string> OnEventJsonCreated { get; set; }

    protected abstract string EngageUrlFormat { get; }

    protected abstract string EngageBatchUrlFormat { get; }

    protected abstract string TrackUrlFormat { get; }

    protected abstract string TrackBatchUrlFormat { get; }

    protected abstract string PeopleUrlFormat { get; }

    protected abstract string PeopleBatchUrlFormat { get; }

		#endregion

		#region Public Methods

    /// <inheritdoc />
    public void SetSettings(string token)
    {
      SetSettings(null, token);
    }

    /// <inheritdoc />
    public void SetSettings(string distinctId, string token)
    {
      _distinctId = distinctId;
      _token = token;
    }

    /// <inheritdoc />
    public virtual void LogEventBatch(List<AbstractAnalyticsEvent> eventsToLog, IDictionary<string, object> sessionContext)
    {
      var batchUrlToParsedData = new Dictionary<string, List<Dictionary<string, object>>>
      {
        [EngageBatchUrlFormat] = new List<Dictionary<string, object>>(),
        [PeopleUrlFormat] = new List<Dictionary<string, object>>(),
        [TrackBatchUrlFormat] = new List<Dictionary<string, object>>()
      };

      foreach (var eventToLog in eventsToLog)
      {
        if (eventToLog is MixpanelPlayerTransactionEvent)
        {
          var parsedMixpanelEvent = ParseTransactionEvent(eventToLog as MixpanelPlayerTransactionEvent);
          batchUrlToParsedData[EngageBatchUrlFormat].Add(parsedMixpanelEvent);
        }
        else if (eventToLog is MixpanelPlayerDataEvent)
        {
          var parsedMixpanelEvent = ParsePlayerEvent(eventToLog as MixpanelPlayerDataEvent);
          batchUrlToParsedData[PeopleBatchUrlFormat].Add(parsedMixpanelEvent);
        }
        else
        {
          var parsedMixpanelEvent = ParseGameEvent(eventToLog, sessionContext);
          batchUrlToParsedData[TrackBatchUrlFormat].Add(parsedMixpanelEvent);
        }
      }

      //now serialize each url batch
      foreach (var keyPair in batchUrlToParsedData)
      {
        if (keyPair.Value.Count > 0)
        {
          string eventToSend = JsonConvert.SerializeObject(keyPair.Value);
          var serializedEventToSend = EncodeEventToSend(keyPair.Key, eventToSend);
          OnSendSerializedEventBatch.SafeInvoke(serializedEventToSend);
        }
      }
    }

    /// <inheritdoc />
    public void LogEvent(AbstractAnalyticsEvent eventToLog, IDictionary<string, object> sessionContext)
    {
      Dictionary<string, object> resultDictionary;
      var urlToSendEvent = string.Empty;

      if (eventToLog is MixpanelPlayerTransactionEvent)
      {
        resultDictionary = ParseTransactionEvent(eventToLog as MixpanelPlayerTransactionEvent);
        urlToSendEvent = EngageUrlFormat;
      }
      else if (eventToLog is MixpanelPlayerDataEvent)
      {
        resultDictionary = ParsePlayerEvent(eventToLog as MixpanelPlayerDataEvent);
        urlToSendEvent = PeopleUrlFormat;
      }
      else
      {
        resultDictionary = ParseGameEvent(eventToLog, sessionContext);
        urlToSendEvent = TrackUrlFormat;
      }

      string postDataUrlParam = JsonConvert.SerializeObject(resultDictionary);
      var serializedEventToSend = EncodeEventToSend(urlToSendEvent, postDataUrlParam);
      OnSendSerializedEvent.SafeInvoke(serializedEventToSend);
    }
		#endregion

		#region Parse Event Methods

    protected virtual Dictionary<string, object> ParsePlayerEvent(MixpanelPlayerDataEvent eventToLog)
    {
      Dictionary<string, object> parsedEvent = ConvertToDictionary(eventToLog);
      parsedEvent.Remove("EventName");
      parsedEvent.Remove("DistinctId");
      var actionType = parsedEvent["EngageOption"].ToString();
      parsedEvent.Remove("EngageOption");
      foreach (var key in parsedEvent.Keys.ToList())
      {
        if (key.Contains("first_name")
            || key.Contains("last_name")
            || key.Contains("name")
            || key.Contains("created")
            || key.Contains("email")
            || key.Contains("phone")
        )
        {
          parsedEvent["$" + key] = parsedEvent[key];
          parsedEvent.Remove(key);
        }
      }
      Dictionary<string, object> resultDictionary = new Dictionary<string, object>
      {
        { string.Format("${0}", actionType), parsedEvent },
        { "$distinct_id", GetDistinctId(eventToLog) }
      };

      if (!string.IsNullOrEmpty(_token))
        resultDictionary["$token"] = _token;

      parsedEvent.Remove("EventTime");
      string formatedTime = eventToLog.EventTime.ToString("yyyy-MM-ddTHH:mm:ss");
      resultDictionary.Add("$time", formatedTime);
      return resultDictionary;
    }

    protected virtual Dictionary<string, object> ParseTransactionEvent(MixpanelPlayerTransactionEvent eventToLog)
    {
      Dictionary<string, object> parsedEvent = ConvertToDictionary(eventToLog);
      parsedEvent.Remove("EngageOption");
      parsedEvent.Remove("price");
      parsedEvent.Remove("EventName");
      parsedEvent.Remove("EventTime");
      parsedEvent.Remove("DistinctId");
      parsedEvent.Add("$amount", eventToLog.Price);

      string formatedTime = eventToLog.EventTime.ToString("yyyy-MM-ddTHH:mm:ss");
      parsedEvent.Add("$time", formatedTime);

      var transactionsDictionary = new Dictionary<string, object>();
      transactionsDictionary.Add("$transactions", parsedEvent);

      var resultDictionary = new Dictionary<string, object>();
      resultDictionary.Add("$distinct_id", GetDistinctId(eventToLog));
      if (!string.IsNullOrEmpty(_token))
        resultDictionary.Add("$token", _token);

      resultDictionary.Add(string.Format("${0}", MixpanelPlayerDataEvent.PlayerDataActionType.append), transactionsDictionary);

      return resultDictionary;
    }

    protected virtual Dictionary<string, object> ParseGameEvent(AbstractAnalyticsEvent eventToLog, IDictionary<string, object> sessionContext)
    {
      Dictionary<string, object> resultDictionary = new Dictionary<string, object>();

      resultDictionary.Add("distinct_id", GetDistinctId(eventToLog));
      
      if (!string.IsNullOrEmpty(_token))
        resultDictionary.Add("token", _token);

      if (sessionContext != null)
      {
        foreach (var keyPair in sessionContext)
        {
          resultDictionary[keyPair.Key] = keyPair.Value;
        }
      }

      // after session context so event properties override it
      foreach (var keyPair in ConvertToDictionary(eventToLog))
      {
        resultDictionary[keyPair.Key] = keyPair.Value;
      }

      var eventName = resultDictionary["EventName"];
      resultDictionary.Remove("EventName");
      resultDictionary.Remove("DistinctId");

      var eventTime = (DateTime)resultDictionary["EventTime"];
      resultDictionary.Remove("EventTime");

      resultDictionary.Add("time", eventTime.GetPosixTimestamp());
      TryRemoveEmptySessionDurationProperty(ref resultDictionary);
      TryRemoveEmptyEventNumberProperty(ref resultDictionary);

      var parsedEvent = new Dictionary<string, object>
      {
        {"event", eventName},
        {"properties", resultDictionary}
      };

      return parsedEvent;
    }

    private void TryRemoveEmptySessionDurationProperty(ref Dictionary<string, object> propertiesDictionary)
    {
      if (!propertiesDictionary.TryGetValue(SESSION_DURATION_KEY, out var sessionDuration)) return;
      var sessionDurationTimestamp = Convert.ToInt32(sessionDuration);
      if (sessionDurationTimestamp != 0) return;
      propertiesDictionary.Remove(SESSION_DURATION_KEY);
    }

    private void TryRemoveEmptyEventNumberProperty(ref Dictionary<string, object> propertiesDictionary)
    {
      if (!propertiesDictionary.TryGetValue(EVENT_NUNBER_KEY, out var eventNumber)) return;
      var eventNumberValue = Convert.ToInt32(eventNumber);
      if (eventNumberValue != 0) return;
      propertiesDictionary.Remove(EVENT_NUNBER_KEY);
    }

    #endregion

		private string GetDistinctId(AbstractAnalyticsEvent analyticsEvent)
    {
      if (analyticsEvent is AbstractIdentifiableAnalyticsEvent identifiableEvent)
        return identifiableEvent.DistinctId;
      
      if (string.IsNullOrEmpty(_distinctId))
      {
        JellyLog.Log("No distinct ID provided for event {0} on {1}", LogLevelType.Warn, analyticsEvent.EventName, GetType().Name);
      }
      return _distinctId;
    }

    private SerializedEventToSend EncodeEventToSend(string url, string eventToSend)
    {
      OnEventJsonCreated.SafeInvoke(eventToSend);
      JellyLog.Log("Json Serialized: " + eventToSend);
      var serializedEvent = new SerializedEventToSend();
      serializedEvent.SendToUrl = url;
      serializedEvent.SerializedEvent = eventToSend.EncodeTo64();
      return serializedEvent;
    }

    private Dictionary<string, object> ConvertToDictionary(object objToConvert)
    {
      string jsonSerializedEvent = JsonConvert.SerializeObject(objToConvert);
      var eventDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonSerializedEvent);
      eventDic.FloatsToDoubles();
      return eventDic;
    }
  }
}
