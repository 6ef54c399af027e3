/*
 * Reports the store closing as "Store_Close" with trigger and trigger data strings, the same pair
 * that StoreOpenedEvent carries, both null until set.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class StoreClosedEvent : CobraAbstractPlayerEvent
    {
        public StoreClosedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Store_Close"; }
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
