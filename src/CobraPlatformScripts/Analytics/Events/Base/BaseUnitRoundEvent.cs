using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // An event about the unit a player plays in a round: the unit, its abilities and what it earned while alive.
    [Skip]
    public abstract class BaseUnitRoundEvent : BaseRoundPlayerEvent
    {
        protected BaseUnitRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public string Team
        {
            get; set;
        }

        public string UnitType
        {
            get; set;
        }

        public int UnitDuration
        {
            get; set;
        }

        public int NoInputDuration
        {
            get; set;
        }

        public string MainAbilityType
        {
            get; set;
        }

        public int MainAbilityLevel
        {
            get; set;
        }

        public int MainAbilityScore
        {
            get; set;
        }

        public string SecondaryAbilityType
        {
            get; set;
        }

        public int SecondaryAbilityLevel
        {
            get; set;
        }

        public int SecondaryAbilityScore
        {
            get; set;
        }

        public int UnitScore
        {
            get; set;
        }

        public int CoinsEarned
        {
            get; set;
        }

        public int GemsEarned
        {
            get; set;
        }
    }
}
