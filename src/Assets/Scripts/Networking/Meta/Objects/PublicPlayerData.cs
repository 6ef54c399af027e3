using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class PublicPlayerData {

        public string PublicId { get; set; }

        public string Name { get; set; }

        public int Rank { get; set; }

        public int Arena { get; set; }
    }
}
