/*
 * Immutable event args for one step of a purchase: the progress state, the product involved and an
 * optional error message. ToString writes the state, the product's own text and the error, one per
 * line, after a blank line.
 */
using System.Text;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;

namespace MideRel.Billing.BillingEventArgs
{
    /// <summary>
    /// An object used as the event args of the class BillingManager's event PurchaseProgressEvent.
    /// </summary>
    public class PurchaseProgressEventArgs
    {
        #region Constructor

        /// <summary>
        /// The error message defaults to empty for steps that did not fail.
        /// </summary>
        public PurchaseProgressEventArgs(PurchaseProgressStateType progressState, TransactionProduct transactionProduct,
            string errorMessage = "")
        {
            ProgressState = progressState;
            TransactionProduct = transactionProduct;
            ErrorMessage = errorMessage;
        }

        #endregion Constructor

        #region Properties

        public PurchaseProgressStateType ProgressState { get; private set; }

        public TransactionProduct TransactionProduct { get; private set; }

        public string ErrorMessage { get; private set; }

        #endregion Properties

        #region Custom Methods

        public override string ToString()
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine("\n[PurchaseProgressEventArgs]");
            logBuilder.AppendLine("ProgressState = " + ProgressState);
            // Calls ToString on the product directly, so args built with a null product throw
            // NullReferenceException here.
            logBuilder.AppendLine(TransactionProduct.ToString());
            logBuilder.AppendLine("ErrorMessage = " + ErrorMessage);

            return logBuilder.ToString();
        }

        #endregion Custom Methods
    }
}
