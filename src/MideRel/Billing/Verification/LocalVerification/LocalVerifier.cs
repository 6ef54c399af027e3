/*
 * Verifies receipts on the device through a handler picked once, when the verifier is built. On
 * Android the handler checks each signature with the given public key; on every other platform it
 * approves everything. Calls are synchronous, so callbacks run before Verify or VerifyMultiple
 * returns.
 */
using System;
using System.Collections.Generic;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification.Interfaces;
using MideRel.Billing.Verification.LocalVerification.VerificationHandlers.Interfaces;
using MideRel.Utils;

namespace MideRel.Billing.Verification.LocalVerification
{
    public class LocalVerifier : IVerifier
    {
        private readonly ILocalVerificationHandler _localVerificationHandler;

        public LocalVerifier(string googlePublicKey)
        {
            _localVerificationHandler = GetLocalVerifyHandler(googlePublicKey);
        }

        public void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback)
        {
            var result = _localVerificationHandler.Verify(transactionProduct);
            verificationCallback.SafeInvoke(result);
        }

        /// <summary>
        /// Results keep the input order with one per product, and the callback runs once after all
        /// products are checked; an empty list gives an empty result list.
        /// </summary>
        public void VerifyMultiple(List<TransactionProduct> transactionProduct, Action<List<VerificationResult>> verificationCallback)
        {
            var results = new List<VerificationResult>();
            foreach (var transactionProduct1 in transactionProduct)
            {
                var result = _localVerificationHandler.Verify(transactionProduct1);
                results.Add(result);
            }
            verificationCallback.SafeInvoke(results);
        }

        private ILocalVerificationHandler GetLocalVerifyHandler(string googlePublicKey)
        {
            // The platform is read only here, so the handler stays fixed for the verifier's
            // lifetime.
            var targetPlatform = TargetPlatformHelper.CurrentDeploymentPlatform;
            switch (targetPlatform)
            {
                case MideRel.Utils.TargetPlatformType.Android:
                    return new VerificationHandlers.GoogleLocalVerifierHandler(googlePublicKey);
                default:
                    return new VerificationHandlers.FakeLocalVerifierHandler();
            }
        }
    }
}
