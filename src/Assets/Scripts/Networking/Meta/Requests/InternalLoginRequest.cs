/*
 * A login request built on the server. It adds the game and player session ids and an
 * existing-session flag to the snapshot its base constructor takes.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class InternalLoginRequest : BaseInternalServerUpdateRequest {
        public string GameSessionId;
        public string PlayerSessionId;
        public bool IsExistingPlayerSession;

        public InternalLoginRequest(string sessionToken, string apiKey, string version) : base(sessionToken, apiKey, version) {
        }
    }
}
