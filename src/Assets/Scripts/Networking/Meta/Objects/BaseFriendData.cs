using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public abstract class BaseFriendData {

        public string PublicId { get; set; }

        public string Name { get; set; }

        public int Rank { get; set; }

        public int Arena { get; set; }

        // Facebook id (null when the friend isn't connected to Facebook).
        public string Fbid { get; set; }
    }
}
