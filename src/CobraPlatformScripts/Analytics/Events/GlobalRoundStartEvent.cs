/*
 * Reports a round's opening state as "Server_Round_Start": bot and player counts for the army and
 * monster sides and a rank for each side, all plain ints that read 0 until set.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class GlobalRoundStartEvent : BaseRoundEvent
    {
        public GlobalRoundStartEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Server_Round_Start"; }
        }

        public int ArmyBotsInRound
        {
            get; set;
        }

        public int MonsterBotsInRound
        {
            get; set;
        }

        public int ArmyPlayersInRound
        {
            get; set;
        }

        public int MonsterPlayersInRound
        {
            get; set;
        }

        /// <summary>
        /// Ranks are stored exactly as given; the class neither computes nor bounds them.
        /// </summary>
        public int ArmyRank
        {
            get; set;
        }

        public int MonsterRank
        {
            get; set;
        }
    }
}
