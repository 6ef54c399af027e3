using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // A player's results when the round ends: rewards, rank and score.
    [Skip]
    public abstract class BaseEndRoundEvent : BaseUnitRoundEvent
    {
        protected BaseEndRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public int TotalCoinsEarned
        {
            get; set;
        }

        public int TotalGemsEarned
        {
            get; set;
        }

        public int TotalStarsEarned
        {
            get; set;
        }

        public int TotalRankEarned
        {
            get; set;
        }

        public int RoundRank
        {
            get; set;
        }

        public int RoundScore
        {
            get; set;
        }

        public int TotalDamage
        {
            get; set;
        }
    }
}
