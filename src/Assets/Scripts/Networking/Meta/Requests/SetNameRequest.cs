/*
 * A session request carrying the new player Name to set.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class SetNameRequest : BaseUserRequest {

        public SetNameRequest(string sessionToken) : base(sessionToken) {}

        public string Name { get; set; }
    }
}
