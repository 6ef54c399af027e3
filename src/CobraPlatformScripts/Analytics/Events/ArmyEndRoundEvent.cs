/*
 * Describes one army unit's end-of-round report under the fixed name "Unit_Round_End", adding two
 * damage totals to whatever BaseEndRoundEvent already carries.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ArmyEndRoundEvent : BaseEndRoundEvent
    {
        public ArmyEndRoundEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Unit_Round_End"; }
        }

        /// <summary>
        /// Reads 0 unless the caller sets it before the event is used.
        /// </summary>
        public int MainAbilityDamageDone
        {
            get; set;
        }

        public int SecondaryAbilityDamageDone
        {
            get; set;
        }
    }
}
