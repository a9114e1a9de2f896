// Stand-in for Unity IAP (UnityEngine.Purchasing): the store. Every purchase the game starts answers unpaid (payment declined);
// only a test's own call to DeliverPurchase hands a purchase to the game.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private readonly IStoreListener _listener;

		internal StoreController(IStoreListener inListener, List<ProductDefinition> inDefinitions)
		{
			_listener = inListener;
			products = new ProductCollection(inDefinitions.ConvertAll(d => new Product(d, new ProductMetadata("$0.01", "USD", 0.01m))).ToArray());
			Current = this;
		}

		// The store most recently initialised.
		public static StoreController Current { get; private set; }

		public ProductCollection products { get; }

		// Purchases handed to the game and not yet confirmed by it.
		public List<Product> PendingPurchases { get; } = new List<Product>();

		public void InitiatePurchase(Product inProduct)
		{
			bool known = inProduct != null && products.WithID(inProduct.definition.id) == inProduct;
			_listener.OnPurchaseFailed(inProduct, known ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.ProductUnavailable);
		}

		public void ConfirmPendingPurchase(Product inProduct)
		{
			PendingPurchases.Remove(inProduct);
		}

		// For tests only: hands the game a purchase of the product with this receipt, as the store would after payment.
		public static PurchaseProcessingResult DeliverPurchase(string inProductId, string inReceipt)
		{
			Product product = Current.products.WithID(inProductId);
			product.receipt = inReceipt;
			PurchaseProcessingResult result = Current._listener.ProcessPurchase(new PurchaseEventArgs(product));
			if (result == PurchaseProcessingResult.Pending)
			{
				Current.PendingPurchases.Add(product);
			}
			return result;
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T extension ? extension : default(T);
		}

		// Nothing was ever bought, so restoring finds nothing to hand over.
		public void RestoreTransactions(Action<bool> inCallback)
		{
			inCallback?.Invoke(true);
		}
	}
}
