/*
 * A session request that names, by PackageId, the in-game store package to buy.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BuyInnerPackageRequest : BaseUserRequest {

        public BuyInnerPackageRequest(string sessionToken) : base(sessionToken) {}

        public string PackageId { get; set; }
    }
}
