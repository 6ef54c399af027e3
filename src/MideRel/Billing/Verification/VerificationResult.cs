/*
 * Outcome of verifying one transaction: the product, the resulting progress state, and an error
 * message that defaults to empty.
 */
using System.Text;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;

namespace MideRel.Billing.Verification
{
    public class VerificationResult
    {
        public VerificationResult(TransactionProduct verifiedProduct, PurchaseProgressStateType verificationState, string error = "")
        {
            VerifiedProduct = verifiedProduct;
            VerificationState = verificationState;
            Error = error;
        }

        public TransactionProduct VerifiedProduct { get; private set; }
        /// <summary>
        /// Unlike the other properties, the state can be changed after construction.
        /// </summary>
        public PurchaseProgressStateType VerificationState { get; set; }
        public string Error { get; private set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("\n[VerificationResult]");
            // Calls VerifiedProduct.ToString, so the product must not be null when a result is
            // logged.
            sb.AppendLine(VerifiedProduct.ToString());
            sb.AppendLine("VerificationState: " + VerificationState);
            sb.AppendLine("Error: " + Error);
            return sb.ToString();
        }
    }
}
