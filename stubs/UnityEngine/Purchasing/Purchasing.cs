// Stand-in for Unity IAP, a billing service (not Unity IAP): products come from the builder, and a
// purchase never completes by itself; it answers PaymentDeclined. No store and no key are involved.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP's Subscription product type is not declared.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
    }

    /// <summary>
    /// Only four of Unity IAP's purchase failure reasons are declared.
    /// </summary>
    public enum PurchaseFailureReason
    {
        ProductUnavailable = 2,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable = 1,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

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
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IPurchasingModule
    {
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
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

        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; set; }
        public string transactionID { get; set; }
        public string receipt { get; set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }
    }

    /// <summary>
    /// Only all is offered, whereas Unity IAP's collection also finds products by id with WithID.
    /// </summary>
    public class ProductCollection
    {
        private readonly Product[] products;

        internal ProductCollection(Product[] products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products; }
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public abstract class AbstractPurchasingModule : IPurchasingModule
    {
        // The store configurations this module offers to ConfigurationBuilder.Configure<T>.
        internal readonly List<IStoreConfiguration> configurations = new List<IStoreConfiguration>();
    }

    public class StandardPurchasingModule : AbstractPurchasingModule
    {
        private static StandardPurchasingModule instance;

        private StandardPurchasingModule()
        {
            // Only a Google Play configuration is bound, so Configure<T> for any other store's
            // configuration throws ArgumentException. Unity IAP's standard module also binds
            // configurations for its other stores.
            configurations.Add(new GooglePlayConfiguration());
        }

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }

        private class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            // No signature is ever checked here, so the key is not kept.
            public void SetPublicKey(string key)
            {
            }
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<IPurchasingModule> modules;

        private ConfigurationBuilder(List<IPurchasingModule> modules)
        {
            this.modules = modules;
            products = new HashSet<ProductDefinition>();
        }

        public HashSet<ProductDefinition> products { get; private set; }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            List<IPurchasingModule> modules = new List<IPurchasingModule> { first };
            modules.AddRange(rest);
            return new ConfigurationBuilder(modules);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            foreach (AbstractPurchasingModule module in modules.OfType<AbstractPurchasingModule>())
            {
                foreach (IStoreConfiguration configuration in module.configurations)
                {
                    if (configuration is T)
                    {
                        return (T)configuration;
                    }
                }
            }
            throw new ArgumentException("No binding for configuration type " + typeof(T));
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers at once: the listener gets a controller holding the builder's products, all
        /// available, with plain metadata (the id as title, no price); no products means
        /// NoProductsAvailable.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Product[] products = builder.products.Select(d => new Product(d,
                new ProductMetadata("", d.id, "", "", 0m))
            {
                availableToPurchase = true,
            }).ToArray();
            StoreController controller = new StoreController(listener, new ProductCollection(products));
            listener.OnInitialized(controller, controller);
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>
            /// No payment is ever taken: the listener hears PaymentDeclined (ProductUnavailable for
            /// a product that cannot be bought).
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            // No transaction is ever left open by this stand-in, so there is nothing to finish.
            public void ConfirmPendingPurchase(Product product)
            {
            }
        }
    }
}
