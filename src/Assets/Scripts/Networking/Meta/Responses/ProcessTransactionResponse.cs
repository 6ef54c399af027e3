/*
 * The outcome of processing a purchase: the transaction id, internal code, player id, updated
 * player data, granted items, any claimed chest, and gem and coin amounts. Its TransactionId and
 * InternalCode match fields in StartTransactionResponse.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class ProcessTransactionResponse : BaseResponse {
        public string TransactionId { get; set; }

        public string InternalCode {
            get;
            set;
        }

        public string PlayerId { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public ClaimChestData ChestData { get; set; }

        public int Gems { get; set; }

        public int Coins { get; set; }
    }
}
