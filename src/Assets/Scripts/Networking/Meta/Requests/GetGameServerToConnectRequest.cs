/*
 * A session request for a game server to connect to, sending the client version and an IgnoreGl
 * switch.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class GetGameServerToConnectRequest : BaseUserRequest {

        public GetGameServerToConnectRequest(string sessionToken) : base(sessionToken) {}

        public bool IgnoreGl { get; set; }

        public string Version { get; set; }
    }
}
