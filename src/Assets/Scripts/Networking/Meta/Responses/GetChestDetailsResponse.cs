/*
 * Chest details for one chest type: card and coin ranges as strings, and guaranteed epic and
 * legendary counts.
 */
namespace Assets.Scripts.Networking.Meta.Responses {

    public class GetChestDetailsResponse : BaseResponse {
        public string CardsRange { get; set; }

        public string CoinsRange { get; set; }

        public int EpicGuaranteed { get; set; }

        public int LegendaryGuaranteed { get; set; }

        public int ChestType { get; set; }
    }
}
