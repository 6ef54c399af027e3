/*
 * A session request that begins a purchase, identified by an internal code on the given platform.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class StartTransactionRequest : BaseUserRequest {

        public StartTransactionRequest(string sessionToken) : base(sessionToken) {}

        public string InternalCode { get; set; }

        public PlatformType Platform { get; set; }
    }
}
