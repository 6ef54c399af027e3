/*
 * Reports the store opening as "Store_Open" with trigger and trigger data strings, the same pair
 * that StoreClosedEvent carries, both null until set.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class StoreOpenedEvent : CobraAbstractPlayerEvent
    {
        public StoreOpenedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Store_Open"; }
        }

        public string TriggeredBy
        {
            get; set;
        }

        public string TriggeredByData
        {
            get; set;
        }
    }
}
