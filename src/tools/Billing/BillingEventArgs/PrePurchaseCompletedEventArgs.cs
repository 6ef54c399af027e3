/*
 * Immutable event args that carry one pre-purchase data object. ToString puts a header line above
 * that object's own text.
 */
using System.Text;
using MideRel.Billing.PrePurchase.Data;

namespace MideRel.Billing.BillingEventArgs
{
    /// <summary>
    /// An object used as the event args of the class BillingManager's event PrePurchaseCompletedEvent.
    /// </summary>
    public class PrePurchaseCompletedEventArgs
    {
        #region Constructor

        public PrePurchaseCompletedEventArgs(AbstructPrePurchaseData prePurchaseData)
        {
            PrePurchaseData = prePurchaseData;
        }

        #endregion Constructor

        #region Properties

        public AbstructPrePurchaseData PrePurchaseData { get; private set; }

        #endregion Properties

        #region Custom Methods

        public override string ToString()
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine("[PrePurchaseCompletedEventArgs]");
            // Calls ToString on the data directly, so args built with null data throw
            // NullReferenceException here.
            logBuilder.AppendLine(PrePurchaseData.ToString());

            return logBuilder.ToString();
        }

        #endregion Custom Methods
    }
}
