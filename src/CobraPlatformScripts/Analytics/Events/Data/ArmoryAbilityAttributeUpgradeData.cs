using Assets.Abilities;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // One attribute of an ability being upgraded in the armory: its value and what the upgrade adds to it.
    [Skip]
    public class ArmoryAbilityAttributeUpgradeData
    {
        public SimpleAttributeType Type
        {
            get; set;
        }

        public float CurrentValue
        {
            get; set;
        }

        public float CurrentUpgradeValue
        {
            get; set;
        }
    }
}
