/*
 * Holds the abilities equipped on one unit type as an array of slots, three by default, and
 * converts them to and from bytes and ability metadata. The byte and metadata constructors fill
 * the default array in place, the ability-array constructor swaps in the caller's array, the
 * indexer reads and writes slots with bounds checks, and AbilitiesAsBytes turns the slots back
 * into bytes.
 */
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class UnitEquippedItems {

        public const int MaxAbilityCount = 3;

        public UnitType UnitType;

        /// <summary>
        /// A read on a null array or an out-of-range index returns AbilityType.None, and a write
        /// there is dropped. For example, index 3 on the default three-slot array reads None.
        /// </summary>
        public AbilityType this[int abilityIndex] {
            get {
                if (Abilities == null || abilityIndex < 0 || abilityIndex >= Abilities.Length) {
                    return AbilityType.None;
                }
                return Abilities[abilityIndex];
            }
            set {
                if (Abilities == null || abilityIndex < 0 || abilityIndex >= Abilities.Length) return;
                Abilities[abilityIndex] = value;
            }
        }

        public AbilityType[] Abilities = new AbilityType[MaxAbilityCount];

        public UnitEquippedItems() {}

        /// <summary>
        /// Casts each byte into the slot with the same index. With two bytes, the third slot keeps
        /// its default value. With four bytes, the fourth write throws IndexOutOfRangeException.
        /// </summary>
        public UnitEquippedItems(UnitType unitType, byte[] abilities) {
            UnitType = unitType;

            for (int i = 0; i < abilities.Length; i++) {
                Abilities[i] = (AbilityType) abilities[i];
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's array, so writes through the indexer also change that
        /// array, and its length may differ from three. A null array keeps the default slots.
        /// </summary>
        public UnitEquippedItems(UnitType unitType, AbilityType[] abilities) {
            UnitType = unitType;
            if (abilities != null) {
                Abilities = abilities;
            }
        }

        public UnitEquippedItems(UnitType unitType) {
            UnitType = unitType;
        }

        /// <summary>
        /// Each entry's Id goes into the slot with the same index, and a null entry becomes None.
        /// Calling it with no metadata leaves every default slot untouched.
        /// </summary>
        public UnitEquippedItems(UnitType unitType, params DynamicAbilityMetadata[] abilities) {
            UnitType = unitType;
            for (int i = 0; i < abilities.Length; i++) {
                DynamicAbilityMetadata ability = abilities[i];
                if (ability == null) {
                    Abilities[i] = AbilityType.None;
                } else {
                    Abilities[i] = ability.Id;
                }
            }

        }

        /// <summary>
        /// Builds a new array on every call, so changing the result does not change the slots.
        /// </summary>
        public byte[] AbilitiesAsBytes {
            get {
                byte[] abilities = new byte[Abilities.Length];
                for (int i = 0; i < Abilities.Length; i++) {
                    abilities[i] = (byte)Abilities[i];
                }
                return abilities;
            }
        }
    }
}
