/*
 * A session request that submits the receipt data and signature for one purchase transaction, with
 * the platform the purchase was made on.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class ProcessTransactionRequest : BaseUserRequest {

        public ProcessTransactionRequest(string sessionToken) : base(sessionToken) {}

        public string TransactionId { get; set; }

        public string ReceiptData { get; set; }

        public string ReceiptSignature { get; set; }

        public PlatformType Platform { get; set; }
    }
}
