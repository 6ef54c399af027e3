using Beebyte.Obfuscator;
using MideRel.Analytics;

namespace Analytics.Events.Base
{
    // Every Cobra analytics event: the player (or server) it is about, its number in the session and who sent it.
    [Skip]
    public abstract class CobraAbstractEvent : AbstractIdentifiableAnalyticsEvent
    {
        protected CobraAbstractEvent(string distinctId) : base(distinctId)
        {
        }

        public int EventNumber
        {
            get; set;
        }

        public string EventType
        {
            get; set;
        }
    }
}
