/*
 * Reports a capture gate activating as "CaptureGate_Activation" on BaseRoundEvent, identified by a
 * gate id string that is null until set.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Round
{
    [Skip]
    public class GlobalCaptureGateActivationEvent : BaseRoundEvent
    {
        public GlobalCaptureGateActivationEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get
            {
                return "CaptureGate_Activation";
            }
        }

        public string CaptureGateID
        {
            get; set;
        }    
    }
}
