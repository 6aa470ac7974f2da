// Stand-in for Unity IAP (UnityEngine.Purchasing): plain; the store knows only the products the
// host adds, none has a receipt, and every purchase fails at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedTitle)
        {
            this.localizedTitle = localizedTitle;
        }

        public string localizedTitle { get; }
    }

    public class Product
    {
        internal Product(string id, string title)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(title);
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        // Nothing is ever paid for.
        public bool hasReceipt => false;
    }

    public class ProductCollection
    {
        private readonly List<Product> products = new List<Product>();

        public Product[] all => products.ToArray();

        // Null for an id the store does not know.
        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id);
        }

        internal void Add(Product product)
        {
            products.RemoveAll(p => p.definition.id == product.definition.id);
            products.Add(product);
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    public class CodelessIAPStoreListener
    {
        private readonly LocalStoreController controller = new LocalStoreController();

        private CodelessIAPStoreListener()
        {
        }

        public static CodelessIAPStoreListener Instance { get; } = new CodelessIAPStoreListener();

        public IStoreController StoreController => controller;

        // Called with the product and the reason; the product is null for an unknown id.
        public event Action<Product, string> OnPurchaseFailed;

        // The host registers the products the store knows; adding a known id replaces it.
        public void AddProduct(string id, string title)
        {
            controller.products.Add(new Product(id, title));
        }

        public void InitiatePurchase(string productId)
        {
            Product product = controller.products.WithID(productId);
            string reason = product == null ? "ProductUnavailable" : "PurchasingUnavailable";
            Console.WriteLine("[Purchasing] InitiatePurchase " + productId + ": failed, " + reason);
            OnPurchaseFailed?.Invoke(product, reason);
        }

        private class LocalStoreController : IStoreController
        {
            public ProductCollection products { get; } = new ProductCollection();
        }
    }
}
