using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // A player leaving a round before its end: who else was playing, and what the player earned and scored.
    [Skip]
    public abstract class BaseExitRoundEvent : BaseUnitRoundEvent
    {
        protected BaseExitRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public bool IsKicked
        {
            get; set;
        }

        public int PlayersInRound
        {
            get; set;
        }

        public int BotsInRound
        {
            get; set;
        }

        public float TotalCoinsEarned
        {
            get; set;
        }

        public float TotalGemsEarned
        {
            get; set;
        }

        public int TotalRankEarned
        {
            get; set;
        }

        public int RoundScore
        {
            get; set;
        }

        public int RoundPlayTime
        {
            get; set;
        }

        public int TotalDamage
        {
            get; set;
        }
    }
}
