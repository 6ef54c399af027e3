/*
 * A notice, authenticated by API key, naming the game session and server whose process ended. It
 * needs no player session token.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class ProcessTerminatedRequest : BaseGeneralInternalRequest {
        public string GameSessionId;
        public string ServerId;
        public ProcessTerminatedRequest(string apiKey, string version) : base(apiKey, version) {}
    }
}
