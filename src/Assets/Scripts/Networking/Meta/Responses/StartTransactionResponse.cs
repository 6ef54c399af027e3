/*
 * An opened purchase: the player id, the internal and external store codes, and the transaction
 * id.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class StartTransactionResponse : BaseResponse {
        public string PlayerId { get; set; }

        public string InternalCode { get; set; }

        public string ExternalCode { get; set; }

        public string TransactionId { get; set; }
    }
}
