using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Chests {

    [Skip]
    public abstract class BaseChestData {

        // Seconds until the next chest.
        public int NextChest { get; set; }
    }
}
