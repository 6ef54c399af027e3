/*
 * Data a pre-purchase handler passes to the engine along with a purchase; the empty subtype is
 * used when no handler is set.
 */
namespace MideRel.Billing.PrePurchase.Data
{
    public abstract class AbstructPrePurchaseData
    {
    }

    public class EmptyPrePurchaseData : AbstructPrePurchaseData
    {
        /// <summary>
        /// One shared instance serves every purchase made without a pre-purchase handler.
        /// </summary>
        public static readonly EmptyPrePurchaseData EmptyData = new EmptyPrePurchaseData();
    }

    public class FacebookPrePurchaseData : AbstructPrePurchaseData
    {
        public FacebookPrePurchaseData(string itemUrlFormat, string requestId)
        {
            ItemUrlFormat = itemUrlFormat;
            RequestId = requestId;
        }
        public string ItemUrlFormat { get; private set; }
        public string RequestId { get; private set; }
    }
}
