using Beebyte.Obfuscator;
using MideRel.Analytics;

namespace Assets.Scripts.Analytics.Events
{
    // Sets values on the player's analytics profile that are never overwritten (the name the player chose).
    [Skip]
    public class CobraPlayerSetOnceEvent : MixpanelPlayerDataEvent
    {
        public CobraPlayerSetOnceEvent(string distinctId) : base(distinctId, PlayerDataActionType.set_once)
        {
        }

        public override string EventName
        {
            get { return "Player_Set_Once"; }
        }

        public string name
        {
            get; set;
        }
    }
}
