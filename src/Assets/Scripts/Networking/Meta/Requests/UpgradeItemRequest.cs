/*
 * A session request that names, by ItemId, the item to upgrade.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class UpgradeItemRequest : BaseUserRequest {

        public UpgradeItemRequest(string sessionToken) : base(sessionToken) {}

        public string ItemId { get; set; }
    }
}
