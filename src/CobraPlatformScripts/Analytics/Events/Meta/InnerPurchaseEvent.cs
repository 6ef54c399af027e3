/*
 * Records a store acquisition as "Store_Acquire": what triggered it, the package id, purchase
 * status, in-app data, currency type and price, and the item's name, type and amount. It lives in
 * the Analytics.Events.Meta namespace, not the Assets.Scripts one used by its folder neighbours.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class InnerPurchaseEvent : CobraAbstractPlayerEvent
    {
        public InnerPurchaseEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Store_Acquire"; }
        }

        public string TriggeredBy
        {
            get; set;
        }

        public string TriggeredByData
        {
            get; set;
        }

        public string JellyPackageID
        {
            get; set;
        }

        public string PurchaseStatus
        {
            get; set;
        }

        public string InAppData
        {
            get; set;
        }

        public string CurrencyType
        {
            get; set;
        }

        /// <summary>
        /// Unlike the integer price on ItemUpgradeEvent, this price is a float, so fractional
        /// amounts are kept.
        /// </summary>
        public float CurrencyPrice
        {
            get; set;
        }

        public string ItemName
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
    }
}
