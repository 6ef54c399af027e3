using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // The game server a player should connect to.
    [Skip]
    public class MatchmakeData {

        public string ServerUrl { get; set; }

        public int Port { get; set; }

        public string GameSessionId { get; set; }

        public string PlayerSessionId { get; set; }
    }
}
