/*
 * A session request whose only payload is an Index that selects one army chest.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class ArmyChestRequest : BaseUserRequest {

        public ArmyChestRequest(string sessionToken) : base(sessionToken) {}

        public int Index { get; set; }
    }
}
