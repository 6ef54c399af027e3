/*
 * Turns a Unity IAP product into a TransactionProduct by parsing the outer receipt's Payload
 * string as JSON again and reading its developerPayload and receiptData entries. Unlike the Google
 * engine, both keys are required, so a missing key or bad JSON is logged. Any field not read by
 * then stays an empty string rather than null. The transaction id is passed both as the
 * transaction id and in the signature position.
 */
using System;
using System.Collections.Generic;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Billing.Engines.UnityIAP
{
    public class IosIAPBillingEngine : BaseIAPBillingEngine
    {
        #region Receipt keys

        private const string PAYLOAD_KEY = "Payload";
        private const string DEVELOPER_PAYLOAD_KEY = "developerPayload";
        private const string RECEIPT_DATA_KEY = "receiptData";

        #endregion

        #region BaseIAPBillingEngine overrides

        protected override ProductObject.TransactionProduct UnityProductToTransactionProduct(UnityEngine.Purchasing.Product product)
        {
            string productInfo = string.Empty;
            string base64Receipt = string.Empty;

            try
            {
                Dictionary<string, string> appleReceipt = JsonUtil.Deserialize<Dictionary<string, string>>(product.receipt);
                string applePayloadJson = appleReceipt[PAYLOAD_KEY];
                Dictionary<string, string> applePayload = JsonUtil.Deserialize<Dictionary<string, string>>(applePayloadJson);
                // productInfo is read before base64Receipt, so if only receiptData is missing, the
                // developer payload is still kept.
                productInfo = applePayload[DEVELOPER_PAYLOAD_KEY];
                base64Receipt = applePayload[RECEIPT_DATA_KEY];
            }
            catch (Exception exception)
            {
                Debug.LogError("failed extracting receipt data");
                Debug.LogException(exception);
            }

            return new ProductObject.TransactionProduct(
                product.definition.storeSpecificId,
                product.transactionID,
                product.transactionID,
                base64Receipt,
                productInfo);
        }

        #endregion BaseIAPBillingEngine overrides
    }
}
