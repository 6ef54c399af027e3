using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ArmoryItemData {

        public AbilityType Id { get; set; }

        public int Level { get; set; }

        public int Amount { get; set; }

        public bool IsMaxLevel { get; set; }

        public UpgradeData UpgradeData { get; set; }

        public bool HasEnoughItemsForUpgrade => !IsMaxLevel && UpgradeData != null && Amount >= UpgradeData.Amount;
    }
}
