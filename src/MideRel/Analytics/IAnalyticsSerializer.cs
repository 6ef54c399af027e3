using System;
using System.Collections.Generic;

namespace MideRel.Analytics
{
  // Turns analytics events into the requests an analytics service takes, and hands them out to be sent.
  public interface IAnalyticsSerializer
  {
    event Action<SerializedEventToSend> OnSendSerializedEvent;
    event Action<SerializedEventToSend> OnSendSerializedEventBatch;

    void LogEvent(AbstractAnalyticsEvent eventToLog, IDictionary<string, object> sessionContext);

    void LogEventBatch(List<AbstractAnalyticsEvent> eventsToLog, IDictionary<string, object> sessionContext);
  }
}
