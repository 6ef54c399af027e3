using MideRel.Billing.ProductObject;

namespace MideRel.Billing.Verification.LocalVerification.VerificationHandlers.Interfaces
{
    // Checks one transaction's receipt on the device, for one store.
    public interface ILocalVerificationHandler
    {
        VerificationResult Verify(TransactionProduct transactionProduct);
    }
}
