/*
 * Handler that marks any transaction VerificationSuccess with an empty error without reading the
 * receipt; LocalVerifier uses it on every platform except Android.
 */
using System;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification.LocalVerification.VerificationHandlers.Interfaces;

namespace MideRel.Billing.Verification.LocalVerification.VerificationHandlers
{
    public class FakeLocalVerifierHandler : ILocalVerificationHandler
    {
        public VerificationResult Verify(TransactionProduct transactionProduct)
        {
            return new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationSuccess, String.Empty);
        }
    }
}
