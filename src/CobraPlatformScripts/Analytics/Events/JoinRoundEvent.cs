/*
 * Reports a player joining a round as "Round_Join", adding the game state and the join time to
 * BaseRoundPlayerEvent.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class JoinRoundEvent : BaseRoundPlayerEvent
    {
        public JoinRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Round_Join"; }
        }

        public string GameState
        {
            get; set;
        }

        /// <summary>
        /// The join time is a string, so its format is whatever the caller writes.
        /// </summary>
        public string TimeWhenJoinedRound
        {
            get; set;
        }
    }
}
