// Stand-in for Unity IAP (UnityEngine.Purchasing): the interfaces the game implements or is handed.
using System;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController inController, IExtensionProvider inExtensions);

		void OnInitializeFailed(InitializationFailureReason inError);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs inArgs);

		void OnPurchaseFailed(Product inProduct, PurchaseFailureReason inReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(Product inProduct);

		void ConfirmPendingPurchase(Product inProduct);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> inCallback);
	}

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string inKey);
	}
}
