/*
 * The base for requests sent without a player session: an API key and a version, both fixed at
 * construction. The round and server-process requests derive from it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BaseGeneralInternalRequest {

        public BaseGeneralInternalRequest(string apiKey, string version) {
            ApiKey = apiKey;
            Version = version;
        }

        public string ApiKey { get; private set; }

        public string Version { get; private set; }
    }
}
