using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ArmyChestData {

        public int Index { get; set; }

        public ChestType ChestType { get; set; }

        public int Arena { get; set; }

        // Seconds left until the chest is unlocked.
        public int OpenEndTime { get; set; }

        // Gems that open the chest now.
        public int Gems { get; set; }

        // True once the chest started unlocking.
        public bool IsActive { get; set; }
    }
}
