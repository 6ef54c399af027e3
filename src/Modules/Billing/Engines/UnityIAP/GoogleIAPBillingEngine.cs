/*
 * Turns a Unity IAP product into a TransactionProduct by unwrapping nested JSON. The outer
 * receipt's Payload string is parsed again, its json and signature entries are taken, and json is
 * parsed a third time to read developerPayload when present. Any failure in that chain is logged,
 * and fields not yet read stay null. A TransactionProduct is still returned with the
 * store-specific id and transaction id.
 */
using System;
using System.Collections.Generic;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Billing.Engines.UnityIAP
{
    public class GoogleIAPBillingEngine : BaseIAPBillingEngine
    {
        #region Receipt keys

        private const string PAYLOAD_KEY = "Payload";
        private const string JSON_KEY = "json";
        private const string SIGNATURE_KEY = "signature";
        private const string DEVELOPER_PAYLOAD_KEY = "developerPayload";

        #endregion

        #region BaseIAPBillingEngine overrides

        protected override ProductObject.TransactionProduct UnityProductToTransactionProduct(UnityEngine.Purchasing.Product product)
        {
            string productInfo = null;
            string receiptJson = null;
            string receiptDataSignature = null;

            try
            {
                // Each level is parsed as a string-to-string map, so the Payload and json values
                // must themselves be JSON text for the next parse to work.
                Dictionary<string, string> googleReceipt = JsonUtil.Deserialize<Dictionary<string, string>>(product.receipt);
                string googleReceiptEncodedPayload = googleReceipt[PAYLOAD_KEY];
                Dictionary<string, string> payload = JsonUtil.Deserialize<Dictionary<string, string>>(googleReceiptEncodedPayload);
                receiptJson = payload[JSON_KEY];
                receiptDataSignature = payload[SIGNATURE_KEY];
                Dictionary<string, string> jsonReceiptDetails = JsonUtil.Deserialize<Dictionary<string, string>>(receiptJson);

                // developerPayload is optional. Without it productInfo stays null instead of
                // failing the whole extraction.
                if (jsonReceiptDetails.ContainsKey(DEVELOPER_PAYLOAD_KEY))
                {
                    productInfo = jsonReceiptDetails[DEVELOPER_PAYLOAD_KEY];
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("failed extracting receipt data");
                Debug.LogException(exception);
            }

            // The argument order is product id, transaction id, signature, receipt json and
            // developer payload.
            return new ProductObject.TransactionProduct(
                product.definition.storeSpecificId,
                product.transactionID,
                receiptDataSignature,
                receiptJson,
                productInfo);
        }
        #endregion BaseIAPBillingEngine overrides
    }
}
