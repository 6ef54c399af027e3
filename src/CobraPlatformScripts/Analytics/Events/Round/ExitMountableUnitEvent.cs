/*
 * Mirrors the enter event under the name "Exit_Mountable_Unit" but drops the unit's own health,
 * keeping only the mountable unit's health and the two damage totals.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Round
{
    [Skip]
    public class ExitMountableUnitEvent : BaseUnitRoundEvent
    {
        public ExitMountableUnitEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Exit_Mountable_Unit"; }
        }

        public float MountableUnitHealthPercentage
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
    }
}
