/*
 * Reports a player starting a round as "Round_Start", adding only the team name, held as a
 * free-form string.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class StartRoundEvent : BaseRoundPlayerEvent
    {
        public StartRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Round_Start"; }
        }

        public string Team
        {
            get; set;
        }
    }
}
