/*
 * Pairs an unlocked ability with its upgrade data, as listed in LoginResponse.UnlockedItems.
 */
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class UnlockedItemData {
        public AbilityType Id { get; set; }

        public UpgradeData UpgradeData { get; set; }
    }
}
