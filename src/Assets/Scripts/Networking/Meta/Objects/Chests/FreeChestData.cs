using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Chests {

    [Skip]
    public class FreeChestData : BaseChestData {

        // Free chests waiting to be claimed.
        public int Amount { get; set; }
    }
}
