// Stand-in for Unity IAP (UnityEngine.Purchasing): no real store, so every purchase is declined.
// Test-facing switch: FakeStore.NextPurchaseSucceeds. A test that sets it makes the next
// InitiatePurchase succeed (ProcessPurchase is called); the purchase clears it. Like the real store,
// answers come on a later frame: initialization and purchase results arrive in the next frame's Update.
// Prices are the editor fake store's placeholder ("$0.01"), since no store supplies real ones.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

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
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(System.Action<bool> callback); }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    // Store-specific ids of a product: id -> store names.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _ids = new List<KeyValuePair<string, string>>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) { _ids.Add(new KeyValuePair<string, string>(s, id)); } }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();
        /// <summary>
        /// The module argument is ignored here and each call gives an empty builder, whereas
        /// Unity's builder takes its store setup from the module.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        // A second product with the same id is ignored, as Unity keeps them by id.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // The storeIDs argument is ignored, so storeSpecificId always equals the generic id
            // here, whereas Unity uses the id listed for the running store.
            if (!_products.Exists(p => p.id == id)) { _products.Add(new ProductDefinition(id, type)); }
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get { return id; } }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get { return "$0.01"; } }
        public decimal localizedPrice { get { return 0.01m; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true in this stub, while in Unity it is false for products the store did not
        /// return.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductCollection
    {
        private readonly List<Product> _all;
        internal ProductCollection(List<Product> all) { _all = all; }
        public Product WithID(string id) { return _all.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Initialization always succeeds here, even with no products, where Unity would call
            // OnInitializeFailed with NoProductsAvailable; this stub never calls
            // OnInitializeFailed.
            var store = new FakeStore(listener, builder._products.ConvertAll(d => new Product(d)));
            FakeStore.Later(() => listener.OnInitialized(store, store));
        }
    }

    public class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public static bool NextPurchaseSucceeds { get; set; }

        private static StoreFrames s_frames;
        private readonly IStoreListener _listener;

        internal FakeStore(IStoreListener listener, List<Product> products) { _listener = listener; this.products = new ProductCollection(products); }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            bool paid = NextPurchaseSucceeds;
            NextPurchaseSucceeds = false;
            // The PurchaseProcessingResult that ProcessPurchase returns is discarded, so Pending
            // acts like Complete here, whereas Unity keeps a Pending purchase open until it is
            // confirmed.
            if (paid) { Later(() => _listener.ProcessPurchase(new PurchaseEventArgs(product))); }
            else { Later(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined)); }
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        // Nothing was bought from a real store, so there is nothing to restore.
        public void RestoreTransactions(System.Action<bool> callback) { Later(() => callback?.Invoke(false)); }

        internal static void Later(System.Action action)
        {
            if (s_frames == null)
            {
                var go = new GameObject("FakeStore");
                Object.DontDestroyOnLoad(go);
                s_frames = go.AddComponent<StoreFrames>();
            }
            s_frames.Pending.Enqueue(action);
        }
    }

    // Runs the store's answers in the next frame's Update.
    internal class StoreFrames : MonoBehaviour
    {
        internal readonly Queue<System.Action> Pending = new Queue<System.Action>();

        private void Update()
        {
            for (int n = Pending.Count; n > 0; n--) { Pending.Dequeue()(); }
        }
    }
}
