using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ArenaUnlockData {

        public int NewArena { get; set; }

        public string NewMapId { get; set; }

        public UnitType[] Roles { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public UnitEquippedItems[] EquippedItems { get; set; }
    }
}
