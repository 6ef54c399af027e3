/*
 * Data for one entry inside a store package: an item name, an amount, a type string, a rarity and
 * a monster-ability flag.
 */
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Store {

    [Skip]
    public class BasePackageContentData {
        public string Name { get; set; }

        public int Amount { get; set; }

        public string Type { get; set; }

        public AbilityRarityType Rarity { get; set; }

        public bool IsMonsterAbility { get; set; }
    }
}
