using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class PlayerData {

        public int Cash { get; set; }

        public int Gems { get; set; }

        public int Rank { get; set; }

        public int Arena { get; set; }
    }
}
