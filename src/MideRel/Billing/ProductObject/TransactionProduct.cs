/*
 * Immutable record of one purchase transaction: product id, transaction id, receipt data and its
 * signature, and extra data supplied by the caller.
 */
using System.Text;
using UnityEngine.Purchasing;

namespace MideRel.Billing.ProductObject
{
    public class TransactionProduct
    {
        public TransactionProduct(string productId, string transactionId, string receiptSignature, string receiptData, string attachedData)
        {
            ProductId = productId;
            TransactionId = transactionId;
            ReceiptSignature = receiptSignature;
            ReceiptData = receiptData;
            // The attachedData argument is stored as ExtraInfo; before a store transaction exists,
            // BillingManager leaves the receipt and transaction fields null or empty.
            ExtraInfo = attachedData;
        }

        public string ProductId { get; private set; }
        public string TransactionId { get; private set; }
        public string ReceiptSignature { get; private set; }
        public string ReceiptData { get; private set; }
        public string ExtraInfo { get; private set; }

        /// <summary>
        /// Starts with a line break so the block begins on its own line when appended to a log
        /// message; ReceiptData is printed under the label Receipt.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("\n[TransactionProduct]");
            sb.AppendLine("ProductId = " + ProductId);
            sb.AppendLine("TransactionId = " + TransactionId);
            sb.AppendLine("Receipt = " + ReceiptData);
            sb.AppendLine("ReceiptSignature = " + ReceiptSignature);
            sb.AppendLine("AttachedData = " + ExtraInfo);
            return sb.ToString();
        }
    }
}
