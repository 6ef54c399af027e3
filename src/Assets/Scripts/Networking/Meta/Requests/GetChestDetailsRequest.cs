/*
 * A session request for the details of one chest type, which is sent as a plain int rather than
 * the enum.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class GetChestDetailsRequest : BaseUserRequest {

        public GetChestDetailsRequest(string sessionToken) : base(sessionToken) {}

        public int ChestType { get; set; }
    }
}
