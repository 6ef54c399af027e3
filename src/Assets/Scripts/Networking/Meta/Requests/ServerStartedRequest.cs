/*
 * A notice, authenticated by API key, that the server with the given ServerId has started.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class ServerStartedRequest : BaseGeneralInternalRequest {
        public ServerStartedRequest(string apiKey, string version) : base(apiKey, version) {
        }

        public string ServerId { get; set; }
    }
}
