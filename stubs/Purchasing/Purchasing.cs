// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service: it initializes with the
// products that were added and lists them, but it answers UNPAID - every purchase ends in
// OnPurchaseFailed. Only a test's own call (StoreStandIn.PayNext = true) lets one purchase through.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only Consumable exists in this stub; Unity IAP also has NonConsumable and Subscription.
    /// </summary>
    public enum ProductType { Consumable }

    /// <summary>
    /// Only Complete exists here, unlike Unity IAP, which also has Pending for purchases that are
    /// confirmed later.
    /// </summary>
    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined }

    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    /// <summary>
    /// Only products and InitiatePurchase exist in this stub; Unity IAP's controller also has
    /// ConfirmPendingPurchase and FetchAdditionalProducts.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    /// <summary>The test switch and the record of the billing stand-in.</summary>
    public static class StoreStandIn
    {
        /// <summary>Set by a test: the next purchase is paid; it falls back to false when used.</summary>
        public static bool PayNext;

        /// <summary>Every receipt the stand-in has issued (the server stand-in accepts only these).</summary>
        public static readonly HashSet<string> IssuedReceipts = new HashSet<string>();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored in this stub, unlike Unity IAP, which builds its store from
        /// them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.Find(d => d.id == id) == null) definitions.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public abstract class UnityPurchasing
    {
        // Store prices of the listed products, by the order in which they were added.
        static readonly decimal[] prices = { 0.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };

        /// <summary>The store answers on a later frame: OnInitialized with the added products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (ProductDefinition d in builder.definitions)
            {
                decimal price = prices[Math.Min(products.Count, prices.Length - 1)];
                products.Add(new Product { definition = d, metadata = new ProductMetadata {
                    localizedPrice = price, isoCurrencyCode = "USD", localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture) } });
            }
            Player.Schedule(() =>
            {
                if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(new Controller(listener, products.ToArray()), new Extensions());
            });
        }

        class Extensions : IExtensionProvider { }

        class Controller : IStoreController
        {
            const float AnswerTime = 0.1f;

            readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public Controller(IStoreListener listener, Product[] all)
            {
                this.listener = listener;
                products = new ProductCollection { all = all };
            }

            /// <summary>Ends in OnPurchaseFailed after the store's answer time, unless StoreStandIn.PayNext was set.</summary>
            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                bool pay = product != null && StoreStandIn.PayNext;
                if (pay) StoreStandIn.PayNext = false;
                Player.Schedule(() =>
                {
                    if (!pay)
                    {
                        listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    string transaction = "standin." + Guid.NewGuid().ToString("N");
                    product.transactionID = transaction;
                    // This receipt has a ProductID field in place of the Payload field that a
                    // Unity IAP unified receipt carries alongside Store and TransactionID.
                    product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transaction + "\",\"ProductID\":\"" + product.definition.id + "\"}";
                    StoreStandIn.IssuedReceipts.Add(product.receipt);
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }, AnswerTime);
            }
        }
    }
}
