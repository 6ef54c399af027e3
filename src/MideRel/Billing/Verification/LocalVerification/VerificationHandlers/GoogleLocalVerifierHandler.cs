/*
 * Checks a Google Play purchase on the device. The receipt data is treated as the signed JSON and
 * checked against the receipt signature, with the public key given to the constructor, through a
 * static Java method called from Unity. Missing data, a missing signature or a failed check yields
 * VerificationError with a matching message; otherwise the result is VerificationSuccess.
 */
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Extensions;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Billing.Verification.LocalVerification.VerificationHandlers
{
    public class GoogleLocalVerifierHandler : Interfaces.ILocalVerificationHandler
    {
        private const string OriginalJsonIsNull = "OriginalJson is null or empty";
        private const string SignatureIsNull = "Signature is null or empty";
        private const string InternalVerificationFailed = "internal verification failed";

        private readonly string _publicKey;

        public GoogleLocalVerifierHandler(string publicKey)
        {
            _publicKey = publicKey;
        }

        public VerificationResult Verify(TransactionProduct transactionProduct)
        {
            var originalJson = ExtractOriginalJson(transactionProduct);
            var originalJsonIsNullOrEmpty = originalJson.IsNullOrEmpty();
            var signatureIsNullOrEmpty = transactionProduct.ReceiptSignature.IsNullOrEmpty();
            // The JSON check comes first, so when both are missing the error names the JSON.
            if (originalJsonIsNullOrEmpty)
            {
                return new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationError, OriginalJsonIsNull);
            }
    
            if (signatureIsNullOrEmpty)
            {
                return new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationError, SignatureIsNull);
            }

            var result = GetVerificationResult(originalJson, transactionProduct.ReceiptSignature);
            var error = string.Empty;
            if (!result)
            {
                error = InternalVerificationFailed;                
            }
            // Error stays empty on success.
            return new VerificationResult(transactionProduct, result ? PurchaseProgressStateType.VerificationSuccess : PurchaseProgressStateType.VerificationError, error);
        }

        private string ExtractOriginalJson(TransactionProduct transactionProduct)
        {
            return transactionProduct.ReceiptData;
        }

        private bool GetVerificationResult(string signedData, string signature)
        {
            // The Java class wrapper is disposed after its single static call, so each
            // verification creates a new one.
            using(var GooglePlayObj = new AndroidJavaClass("com.prime31.util.Security"))
            {
                var result = GooglePlayObj.CallStatic<bool>("verifyPurchase", _publicKey, signedData, signature);
                return result;
            }
        }
    }
}
