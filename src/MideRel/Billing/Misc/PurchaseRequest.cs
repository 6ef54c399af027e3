/*
 * Carries a product id and the caller's ExtraData from a purchase call to the billing engine.
 */
namespace MideRel.Billing.Misc
{
    public class PurchaseRequest
    {
        public PurchaseRequest(string productId, string extraData)
        {
            ExtraData = extraData;
            ProductId = productId;
        }

        public string ProductId { get; private set; }
        public string ExtraData { get; private set; }
    }
}
