/*
 * Records an in-app purchase as "InApp_Purchase": what triggered it, the action type, transaction
 * ids from both the infrastructure and the vendor, the two package ids, and the item's price, type
 * and amount. It is declared in the Base namespace, so code using it imports that namespace rather
 * than the one most sibling events use.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{

    [Skip]
    public class InAppPurchaseEvent : CobraAbstractPlayerEvent
    {
        public InAppPurchaseEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "InApp_Purchase"; }
        }

        public string InAppData
        {
            get; set;
        }

        public string TriggeredBy
        {
            get; set;
        }

        public string TriggeredByData
        {
            get; set;
        }

        public string ActionType
        {
            get; set;
        }

        public string InfraTransactionID
        {
            get; set;
        }

        public string VendorTransactionID
        {
            get; set;
        }

        public string JellyPackageID
        {
            get; set;
        }

        public string VendorPackageID
        {
            get; set;
        }

        public float ItemPrice
        {
            get; set;
        }

        public string ItemType
        {
            get; set;
        }

        public int ItemAmount
        {
            get; set;
        }

        /// <summary>
        /// This combined string is stored independently of ItemType and ItemAmount; nothing here
        /// keeps the three consistent.
        /// </summary>
        public string ItemTypeAmount
        {
            get; set;
        }
    }
}
