/*
 * Reports a capture gate breaking as "CaptureGate_Broken" with the gate id and a monster count,
 * built on the round-level base rather than a per-player one.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Round
{
    [Skip]
    public class GlobalCaptureGateBrokenEvent : BaseRoundEvent
    {
        public GlobalCaptureGateBrokenEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get
            {
                return "CaptureGate_Broken";
            }
        }

        public string CaptureGateID
        {
            get; set;
        }
       
        public int TotalMonsters
        {
            get; set;
        }
    }
}
