/*
 * Marks a successful reconnection as "Reconnection_Success"; it has no fields, so only its name
 * and the base player data describe it.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class ReconnectionSuccessEvent : CobraAbstractPlayerEvent
    {
        public ReconnectionSuccessEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Reconnection_Success"; }
        }
    }
}
