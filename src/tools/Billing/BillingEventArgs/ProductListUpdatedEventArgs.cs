/*
 * Immutable result of a product list update. It holds a success flag, an error message, the
 * products the user owns and the store's product details. ToString writes each list item on its
 * own line, or a placeholder line when a list has no items.
 */
using System.Collections.Generic;
using System.Text;
using MideRel.Billing.ProductObject;
using MideRel.Extensions;

namespace MideRel.Billing.BillingEventArgs
{
    /// <summary>
    /// an object used as the event args of the class BillingManager's event ProductListUpdatedEvent.
    /// </summary>
    public class ProductListUpdatedEventArgs
    {
        #region Constructor

        /// <summary>
        /// The lists are stored as given, with no copy, so later changes to them show through these
        /// properties.
        /// </summary>
        public ProductListUpdatedEventArgs(bool isUpdatedSuccessfully,
            List<TransactionProduct> userOwnedProducts, List<StoreProductDetails> storeProductDetailList,
            string errorMessage = "")
        {
            IsUpdatedSuccessfully = isUpdatedSuccessfully;
            UserOwnedProducts = userOwnedProducts;
            StoreProductDetailList = storeProductDetailList;
            ErrorMessage = errorMessage;
        }

        #endregion Constructor

        #region Properties

        public bool IsUpdatedSuccessfully { get; private set; }
        public string ErrorMessage { get; private set; }

        public List<TransactionProduct> UserOwnedProducts { get; private set; }
        public List<StoreProductDetails> StoreProductDetailList { get; private set; }

        #endregion Properties

        #region Custom Methods

        public override string ToString()
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine("\n[ProductListUpdatedEventArgs]");
            logBuilder.AppendLine("IsUpdatedSuccessfully: " + IsUpdatedSuccessfully);
            logBuilder.AppendLine("ErrorMessage: " + ErrorMessage);

            logBuilder.AppendLine("UserOwnedProducts: ");
            // The placeholder appears when the extension reports the list as null or empty, so a
            // null list does not stop the log from being built.
            if (UserOwnedProducts.IsNullOrEmpty())
            {
                logBuilder.AppendLine("***** No owned products. *****");
            }
            else
            {
                foreach (TransactionProduct ownedProduct in UserOwnedProducts)
                {
                    logBuilder.AppendLine(ownedProduct.ToString());
                }
            }

            logBuilder.AppendLine("StoreProductDetailList: ");
            // Checked separately from the owned products, so one list can be empty while the other
            // still prints its items.
            if (StoreProductDetailList.IsNullOrEmpty())
            {
                logBuilder.AppendLine("***** Store listing is empty. *****");
            }
            else
            {
                foreach (StoreProductDetails productDetails in StoreProductDetailList)
                {
                    logBuilder.AppendLine(productDetails.ToString());
                }
            }

            return logBuilder.ToString();
        }

        #endregion Custom Methods
    }
}
