using Beebyte.Obfuscator;
using MideRel.Analytics;

namespace Assets.Scripts.Analytics.Events
{
    // Adds to counters on the player's analytics profile (one more login per session).
    [Skip]
    public class CobraPlayerAddEvent : MixpanelPlayerDataEvent
    {
        public CobraPlayerAddEvent(string distinctId) : base(distinctId, PlayerDataActionType.add)
        {
        }

        public override string EventName
        {
            get { return "Player_Add"; }
        }

        public int LoginCount
        {
            get; set;
        }
    }
}
