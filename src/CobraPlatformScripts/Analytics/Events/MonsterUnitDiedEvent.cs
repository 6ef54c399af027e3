/*
 * Reports a monster's death as "Monster_Died" on BaseUnitRoundEvent, with the same kill, building
 * and distance stats as the monster round events. Unlike ArmyUnitDiedEvent, it has no killer or
 * suicide fields.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class MonsterUnitDiedEvent : BaseUnitRoundEvent
    {
        public MonsterUnitDiedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Monster_Died"; }
        }

        public int DefaultAbilityKillingAmount
        {
            get; set;
        }

        public int MainAbilityKillingAmount
        {
            get; set;
        }

        public int SecondaryAbilityKillingAmount
        {
            get; set;
        }

        public int SteppedOnKillingAmount
        {
            get; set;
        }

        public int BuildingsDestroyed
        {
            get; set;
        }

        public float DistanceTraveled
        {
            // Defaults to 0 when unset.
            get; set;
        }
    }
}
