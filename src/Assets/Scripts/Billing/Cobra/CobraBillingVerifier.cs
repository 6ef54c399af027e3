/*
 * Verifies store transactions by sending each one to the meta server and turning the reply into a
 * VerificationResult, which is delivered through a caller-supplied callback. Verify and
 * VerifyMultiple both build on InternalVerify, which creates one promise per product.
 * InternalVerify resolves instead of rejecting for a missing transaction ID or a failed server
 * reply, so these failures reach callers as results with an error state. Successful server replies
 * are also published through OnProcessTransactionResponseSuccess before their result is resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Utils;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification;
using MideRel.Billing.Verification.Interfaces;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Billing
{
    public class CobraBillingVerifier : IVerifier
    {
        /// <summary>
        /// Raised with the server's response data for each transaction the server accepts, just
        /// before that transaction's success result is resolved.
        /// </summary>
        public event Action<ProcessTransactionResponse> OnProcessTransactionResponseSuccess;

        /// <summary>
        /// Reports exactly one result for the product; if the promise chain throws, the callback
        /// still receives a VerificationError result naming the transaction ID, and the exception
        /// is logged.
        /// </summary>
        public void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback)
        {
            InternalVerify(transactionProduct).Then(result =>
            {
                verificationCallback.SafeInvoke(result);
            }).Catch(exception =>
            {
                var errorMessage = string.Format("Promise Exception, TransactionId: {0}", transactionProduct.ExtraInfo);
                verificationCallback.SafeInvoke(new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationError, errorMessage));
                UnityEngine.Debug.LogException(exception);
            });
        }

        /// <summary>
        /// Verifies all products in parallel and calls back once with the whole list.
        /// </summary>
        public void VerifyMultiple(List<TransactionProduct> transactionProducts, Action<List<VerificationResult>> verificationCallback)
        {
            // Promise.All rejects as soon as any inner promise rejects, and the catch branch then
            // marks every product as VerificationError, including any that had already succeeded.
            Promise<VerificationResult>.All(transactionProducts.Select(product => InternalVerify(product)).ToArray()).
                Then(results =>
                {
                    verificationCallback.SafeInvoke(results.ToList());
                }).Catch(exception =>
                {
                    var resultList = new List<VerificationResult>();
                    foreach (var product in transactionProducts)
                    {
                        var errorMessage = string.Format("Promise Exception, TransactionId: {0}", product.ExtraInfo);
                        resultList.Add(new VerificationResult(product, PurchaseProgressStateType.VerificationError, errorMessage));
                    }

                    verificationCallback.SafeInvoke(resultList);
                    UnityEngine.Debug.LogException(exception);
                });
        }

        /// <summary>
        /// Both failure paths below resolve with an error result instead of rejecting, so the
        /// callers' catch branches see only thrown exceptions.
        /// </summary>
        private IPromise<VerificationResult> InternalVerify(TransactionProduct transactionProduct)
        {
            return new Promise<VerificationResult>((resolve, reject) =>
                {
                    // Without the transaction ID, nothing is sent to the server and the result is
                    // an immediate VerificationError.
                    if (string.IsNullOrEmpty(transactionProduct.ExtraInfo))
                    {
                        resolve.Invoke(new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationError,
                            "InfraTransactionID is null or empty"));

                        Debug.LogErrorFormat("InfraTransactionID is null or empty, Unable to ProcessTransaction, ProductId: {0}", transactionProduct.ProductId);
                        return;
                    }

                    MetaServerWrapper.ProcessTransaction(transactionProduct, response =>
                    {
                        // A reply counts as successful only if both the transport response and its
                        // payload report OK.
                        if (!response.IsOk || !response.ResponseData.IsOk)
                        {
                            Debug.LogErrorFormat("TransactionId: {0}, StatusCode: {1}, Error: {2}",
                                response.ResponseData?.TransactionId, response.ResponseData?.StatusCode, response.ResponseData?.Error);

                            // An IapFailed status maps to its own error state; any other failure,
                            // including a missing payload, maps to the generic VerificationError.
                            var errorCode =
                                response.ResponseData?.StatusCode == StatusCodeType.IapFailed
                                    ? PurchaseProgressStateType.VerificationServiceErrorIapFailed
                                    : PurchaseProgressStateType.VerificationError;

                            resolve.Invoke(new VerificationResult(transactionProduct, errorCode, response.ResponseData?.Error));
                            return;
                        }

                        // Subscribers see the server data before the verification callback runs.
                        OnProcessTransactionResponseSuccess.SafeInvoke(response.ResponseData);
                        resolve.Invoke(new VerificationResult(transactionProduct, PurchaseProgressStateType.VerificationSuccess, string.Empty));
                    });
                })
                .Catch(exception =>
                {
                    Debug.LogException(exception);
                });
        }
    }
}
