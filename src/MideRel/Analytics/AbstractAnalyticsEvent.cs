using System;

namespace MideRel.Analytics
{
  // An analytics event: its name, when it happened (UTC) and, in subclasses, its properties.
  public abstract class AbstractAnalyticsEvent
  {
    protected AbstractAnalyticsEvent()
    {
      EventTime = DateTime.UtcNow;
    }

    public abstract string EventName { get; }

    public DateTime EventTime { get; set; }
  }
}
