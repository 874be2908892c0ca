// Stand-in for Unity IAP (UnityEngine.Purchasing) over a store that takes no payment: UnityPurchasing.Initialize
// loads a Product for each configured id (an offline store's placeholder title and price) and calls
// OnInitialized on a later frame; every purchase then answers OnPurchaseFailed (PaymentDeclined), unless a test
// has set StandardPurchasingModule.TestPaysNextPurchase, in which case that one purchase is paid (ProcessPurchase).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Takes the first store id given, or the product id when none is; Unity IAP takes the id
	/// listed for the store in use.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RegisterPurchaseDeferredListener(Action<Product> callback); }
	public interface ISamsungAppsExtensions : IStoreExtension { }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
	public interface IPurchasingModule { }

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
		public string localizedTitle;
		public string localizedDescription;
		public string isoCurrencyCode;
		public decimal localizedPrice;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
		public string transactionID;
		public string receipt;
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	/// <summary>Store ids per store: { id, storeName } entries.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly List<KeyValuePair<string, string>> _ids = new List<KeyValuePair<string, string>>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
				_ids.Add(new KeyValuePair<string, string>(store, id));
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		/// <summary>Only a test sets this: the next purchase is paid, once.</summary>
		public static bool TestPaysNextPurchase;

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition { id = id, storeSpecificId = storeIDs.Select(s => s.Value).FirstOrDefault() ?? id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new StoreController(listener, builder.products.Select(d => new Product
			{
				definition = d,
				availableToPurchase = true,
				metadata = new ProductMetadata { localizedTitle = "Fake title for " + d.id, localizedDescription = "Fake description", isoCurrencyCode = "USD", localizedPrice = 0.01m, localizedPriceString = "$0.01" }
			}).ToArray());
			StoreController.later(() =>
			{
				if (controller.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(controller, controller);
			});
		}
	}

	class StoreController : IStoreController, IExtensionProvider, IAppleExtensions, ISamsungAppsExtensions
	{
		static PurchasingHost _host;
		readonly IStoreListener _listener;
		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, Product[] all)
		{
			_listener = listener;
			products = new ProductCollection { all = all };
		}

		public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }

		/// <summary>
		/// The callback is kept nowhere and never called, while Unity's Apple extension calls it
		/// for a purchase deferred for approval.
		/// </summary>
		public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

		public void InitiatePurchase(Product product, string payload)
		{
			// The test flag is read and cleared when the purchase starts, so of two purchases
			// begun before the next frame only the first is paid.
			bool paid = StandardPurchasingModule.TestPaysNextPurchase;
			StandardPurchasingModule.TestPaysNextPurchase = false;
			later(() =>
			{
				if (!paid)
				{
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString();
				// Unlike a Google Play receipt, the payload carries an empty signature and the
				// Store is named fake.
				string json = JsonConvert.SerializeObject(new Dictionary<string, string> { { "orderId", product.transactionID }, { "productId", product.definition.id }, { "developerPayload", payload } });
				product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "fake" }, { "TransactionID", product.transactionID },
					{ "Payload", JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", json }, { "signature", "" } }) } });
				// The returned result is ignored, so Pending has no effect here; Unity holds a
				// pending purchase until it is confirmed.
				_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			});
		}

		internal static void later(Action action)
		{
			if (_host == null)
			{
				var go = new GameObject("UnityPurchasing");
				Object.DontDestroyOnLoad(go);
				_host = go.AddComponent<PurchasingHost>();
			}
			_host.StartCoroutine(run(action));
		}

		static IEnumerator run(Action action)
		{
			yield return null;
			action();
		}
	}

	/// <summary>Hidden object whose coroutines bring the store's answers on a later frame.</summary>
	class PurchasingHost : MonoBehaviour { }
}
