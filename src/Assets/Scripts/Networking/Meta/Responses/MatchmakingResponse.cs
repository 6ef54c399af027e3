/*
 * Where to connect for a match: the server address and port, plus the game and player session ids.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class MatchmakingResponse : BaseResponse {

        public string ServerUrl { get; set; }

        public int Port { get; set; }

        public string GameSessionId { get; set; }

        public string PlayerSessionId { get; set; }
    }
}
