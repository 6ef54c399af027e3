/*
 * Holds one store product's display details as strings, formats them for logs, and builds fake
 * products with fixed USD prices.
 */
using System.Text;
using MideRel.Extensions;
using UnityEngine.Purchasing;

namespace MideRel.Billing.ProductObject
{
    public class StoreProductDetails
    {
        /// <summary>
        /// All values are kept as given; the price stays a string and is never parsed here.
        /// </summary>
        public StoreProductDetails(string productId, string title, string description, string price, string priceCurrencyCode,string formattedPrice)
        {
            ProductId = productId;
            Title = title;
            Description = description;
            Price = price;
            PriceCurrencyCode = priceCurrencyCode;
            FormattedPrice = formattedPrice;
        }

        public string ProductId { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Price { get; private set; }
        public string PriceCurrencyCode { get; private set; }
        public string FormattedPrice { get; private set; }

        /// <summary>
        /// Writes one labelled line per field, each ending in a line break, so the whole product
        /// reads as a block in a log message.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("[StoreProductDetails]");
            sb.AppendLine("ProductId: " + ProductId);
            sb.AppendLine("Title: " + Title);
            sb.AppendLine("Description: " + Description);
            sb.AppendLine("Price: " + Price);
            sb.AppendLine("PriceCurrencyCode: " + PriceCurrencyCode);
            sb.AppendLine("FormattedPrice: " + FormattedPrice);
            return sb.ToString();
        }

        public static StoreProductDetails CreateFakeProductDetails(string productId)
        {
            var title = productId;
            var description = "Fake description for " + productId;
            var price = "5.00";
            var priceCurrencyCode = "USD";
            // Gives "5.00 USD", with a space between the amount and the currency code.
            var formattedPrice = price + " " + priceCurrencyCode;

            var product = new StoreProductDetails(productId, title, description, price, priceCurrencyCode, formattedPrice);
            return product;
        }

        /// <summary>
        /// Uses one fixed id as both id and title, priced "2.00 USD" by the same formatting as
        /// CreateFakeProductDetails.
        /// </summary>
        public static StoreProductDetails CreateFakeSaleProductDetails()
        {
            var productId = "vendor_package_sale";
            var description = "Fake description for a sale product";
            var price = "2.00";
            var priceCurrencyCode = "USD";
            var formattedPrice = price + " " + priceCurrencyCode;

            var product = new StoreProductDetails(productId, productId, description, price, priceCurrencyCode, formattedPrice);
            return product;
        }
    }
}
