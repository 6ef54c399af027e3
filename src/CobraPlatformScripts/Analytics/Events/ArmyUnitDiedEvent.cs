/*
 * Records an army unit's death as "Unit_Died" on top of BaseUnitRoundEvent, pairing the unit's own
 * damage totals with details of what killed it.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ArmyUnitDiedEvent : BaseUnitRoundEvent
    {
        public ArmyUnitDiedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Unit_Died"; }
        }

        /// <summary>
        /// Defaults to false if never set.
        /// </summary>
        public bool IsSuicide
        {
            get; set;
        }

        public int MainAbilityDamageDone
        {
            get; set;
        }

        public int SecondaryAbilityDamageDone
        {
            get; set;
        }

        /// <summary>
        /// The three killer strings start as null and stay null unless the caller assigns them, so
        /// a death with no recorded killer carries nulls here.
        /// </summary>
        public string KillerPlayerId
        {
            get; set;
        }

        public string KillerUnitType
        {
            get; set;
        }

        public string KillingAbility
        {
            get; set;
        }
    }
}
