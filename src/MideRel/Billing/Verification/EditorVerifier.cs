/*
 * Verifier that reports VerificationSuccess for every product without reading its receipt, calling
 * back before Verify or VerifyMultiple returns.
 */
using System;
using System.Collections.Generic;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Misc;
using MideRel.Billing.Verification.Interfaces;
using MideRel.Extensions;

namespace MideRel.Billing.Verification
{
    //Simple verifier for testing the SDK in editor
    public class EditorVerifier : IVerifier
    {
        public EditorVerifier()
        {
        }

        public void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback)
        {
            // Success is returned whatever the receipt holds, so every purchase goes on to
            // consumption.
            var verificationResult = new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationSuccess);
            verificationCallback.SafeInvoke(verificationResult);
        }

        public void VerifyMultiple(List<TransactionProduct> transactionProducts, Action<List<VerificationResult>> verificationCallback)
        {
            var verificationResults = new List<VerificationResult>();
            // A null or empty input still calls back, with an empty result list, so a caller
            // waiting on the callback still gets an answer.
            if (!transactionProducts.IsNullOrEmpty())
            {
                foreach (var transactionProduct in transactionProducts)
                {
                    var verificationResult = new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationSuccess);
                    verificationResults.Add(verificationResult);
                }
            }
            
            verificationCallback.SafeInvoke(verificationResults);
        }
    }
}
