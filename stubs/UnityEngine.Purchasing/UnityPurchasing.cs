// Plain stand-in for Unity IAP (UnityEngine.Purchasing; the app stores are not reachable here). Initialize answers
// OnInitialized with the builder's products; every purchase answers OnPurchaseFailed(PaymentDeclined): nothing is
// paid. Only a test's own call UnityPurchasing.TestSetStorePays(true) makes the store take payment; the purchase then
// carries an UNSIGNED receipt (empty signature), so the game's own verification still decides. Paid purchases stay
// pending (hasReceipt, delivered again on the next Initialize) until ConfirmPendingPurchase or a Complete answer.
// Store prices are those the store console was given (SetProductPrice: the Player gives the meta server stand-in's IAP
// packages' prices), else empty; titles are empty unless a test sets them (TestSetProductMetadata).
// The store keeps the orders it took payment for: the meta server stand-in's receipt check asks it (IsPaidOrder).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined,
        DuplicateTransaction, Unknown
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId, string payload);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => Module;
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder() { }

        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, id));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public override bool Equals(object obj) => obj is ProductDefinition d && d.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata, bool available)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = available;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly Product[] _products;
        internal ProductCollection(Product[] products) { _products = products; }

        public Product[] all => _products;
        public Product WithID(string id) => _products.FirstOrDefault(p => p.definition.id == id);
        public Product WithStoreSpecificID(string id) => _products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        private static bool _storePays;
        private static readonly Dictionary<string, ProductMetadata> Metadata = new Dictionary<string, ProductMetadata>();
        // Paid purchases not yet confirmed by the game, by product id: (transaction id, receipt).
        private static readonly Dictionary<string, KeyValuePair<string, string>> Unfinished = new Dictionary<string, KeyValuePair<string, string>>();

        // The orders the store took payment for (order id -> developer payload): what a server's receipt check asks.
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> PaidOrders = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        public static void TestSetStorePays(bool pays) => _storePays = pays;

        internal static bool IsPaidOrder(string orderId, string payload) =>
            orderId != null && PaidOrders.TryGetValue(orderId, out var paid) && paid == (payload ?? string.Empty);

        public static void TestSetProductMetadata(string productId, decimal price, string isoCurrencyCode, string priceString, string title, string description)
        {
            Metadata[productId] = new ProductMetadata(priceString, title, description, isoCurrencyCode, price);
        }

        // A product's price as the store console holds it: the price, its currency code and the price localized for it.
        public static void SetProductPrice(string productId, decimal price, string isoCurrencyCode)
        {
            var culture = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
                .FirstOrDefault(c => new System.Globalization.RegionInfo(c.Name).ISOCurrencySymbol == isoCurrencyCode) ?? System.Globalization.CultureInfo.InvariantCulture;
            Metadata[productId] = new ProductMetadata(price.ToString("C", culture), "", "", isoCurrencyCode, price);
        }

        public static void TestReset()
        {
            _storePays = false;
            Metadata.Clear();
            Unfinished.Clear();
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = builder.products.Select(d => new Product(d, Metadata.TryGetValue(d.id, out var m) ? m : new ProductMetadata("", "", "", "", 0m), true)).ToArray();
            foreach (var p in products.Where(p => Unfinished.ContainsKey(p.definition.id)))
            {
                p.transactionID = Unfinished[p.definition.id].Key;
                p.receipt = Unfinished[p.definition.id].Value;
            }
            var controller = new StoreController(listener, new ProductCollection(products));
            listener.OnInitialized(controller, controller);
            foreach (var p in products.Where(p => p.hasReceipt).ToList()) controller.Deliver(p);
        }

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId, string payload)
            {
                var product = products.WithID(productId);
                if (product == null)
                    _listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId), new ProductMetadata("", "", "", "", 0m), false), PurchaseFailureReason.ProductUnavailable);
                else if (Unfinished.ContainsKey(productId))
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                else if (!_storePays)
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                else
                {
                    product.transactionID = "standin." + Guid.NewGuid().ToString("N");
                    product.receipt = UnsignedReceipt(product, payload);
                    PaidOrders[product.transactionID] = payload ?? string.Empty;
                    Unfinished[productId] = new KeyValuePair<string, string>(product.transactionID, product.receipt);
                    Deliver(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null) Unfinished.Remove(product.definition.id);
            }

            internal void Deliver(Product product)
            {
                if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
            }

            private static string UnsignedReceipt(Product product, string payload)
            {
                var purchase = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["orderId"] = product.transactionID, ["productId"] = product.definition.storeSpecificId,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["developerPayload"] = payload ?? string.Empty,
                });
                var storePayload = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["json"] = purchase, ["signature"] = string.Empty, ["developerPayload"] = payload ?? string.Empty,
                    ["receiptData"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(purchase)),
                });
                return JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["Store"] = "StandIn", ["TransactionID"] = product.transactionID, ["Payload"] = storePayload,
                });
            }
        }
    }
}
