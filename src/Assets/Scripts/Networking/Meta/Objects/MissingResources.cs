using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // What the player lacks for an upgrade.
    [Skip]
    public class MissingResources {

        public int Amount { get; set; }

        public int Cash { get; set; }
    }
}
