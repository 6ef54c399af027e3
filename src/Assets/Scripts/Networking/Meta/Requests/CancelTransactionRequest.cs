/*
 * A session request that names, by TransactionId, the purchase transaction to cancel.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class CancelTransactionRequest : BaseUserRequest {

        public CancelTransactionRequest(string sessionToken) : base(sessionToken) {}

        public string TransactionId { get; set; }
    }
}
