using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Chests {

    [Skip]
    public class CrownChestData : BaseChestData {

        // Crown points collected towards the crown chest.
        public int Points { get; set; }
    }
}
