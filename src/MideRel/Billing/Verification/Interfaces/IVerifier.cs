using System;
using System.Collections.Generic;
using MideRel.Billing.ProductObject;

namespace MideRel.Billing.Verification.Interfaces
{
    // Checks that store transactions are genuine before their products are granted and consumed.
    public interface IVerifier
    {
        void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback);

        void VerifyMultiple(List<TransactionProduct> transactionProducts, Action<List<VerificationResult>> verificationCallback);
    }
}
