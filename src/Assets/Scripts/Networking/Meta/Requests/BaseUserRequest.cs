/*
 * The root of all session requests. The public constructor sets the token once, and it cannot be
 * changed afterward.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BaseUserRequest {
        private BaseUserRequest() {}

        public BaseUserRequest(string sessionToken) {
            SessionToken = sessionToken;
        }

        public string SessionToken { get; private set; }
    }
}
