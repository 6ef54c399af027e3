using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Chests {

    // A chest a store package granted.
    [Skip]
    public class ClaimChestData {

        public ChestData ChestData { get; set; }

        public AbilityType[] UnlockedItems { get; set; }
    }
}
