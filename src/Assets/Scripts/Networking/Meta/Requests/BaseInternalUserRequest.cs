/*
 * A session request that also carries an API key and a version, both read-only after construction.
 * The loot goblin and server-update requests build on it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BaseInternalUserRequest : BaseUserRequest {

        public BaseInternalUserRequest(string sessionToken, string apiKey, string version) : base(sessionToken) {
            ApiKey = apiKey;
            Version = version;
        }

        public string ApiKey { get; private set; }

        public string Version { get; private set; }
    }
}
