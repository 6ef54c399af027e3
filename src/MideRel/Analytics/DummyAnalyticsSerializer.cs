using System;
using System.Collections.Generic;

namespace MideRel.Analytics
{
  public class DummyAnalyticsSerializer : IAnalyticsSerializer
  {
    public event Action<SerializedEventToSend> OnSendSerializedEvent;

    public event Action<SerializedEventToSend> OnSendSerializedEventBatch
    {
      add { throw new NotSupportedException(); }
      remove { }
    }

    public void LogEvent(AbstractAnalyticsEvent eventToLog, IDictionary<string, object> sessionContext)
    {
      OnSendSerializedEvent.SafeInvoke(new SerializedEventToSend());
    }

    public void LogEventBatch(List<AbstractAnalyticsEvent> eventsToLog, IDictionary<string, object> sessionContext)
    {
      OnSendSerializedEvent.SafeInvoke(new SerializedEventToSend());
    }
  }
}
