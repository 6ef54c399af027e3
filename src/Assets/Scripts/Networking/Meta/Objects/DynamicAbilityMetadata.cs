using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // What an ability is: the unit that has it, the slot it fits and its place among that slot's abilities.
    [Skip]
    public class DynamicAbilityMetadata {

        public AbilityType Id { get; set; }

        public UnitType UnitType { get; set; }

        public byte Slot { get; set; }

        public byte Index { get; set; }

        public AbilityRarityType Rarity { get; set; }

        // A built-in ability needs no armory item.
        public bool IsBuiltin { get; set; }

        public override string ToString() {
            return string.Format("{0} ({1}, slot {2}, index {3}, {4})", Id, UnitType, Slot, Index, Rarity);
        }
    }
}
