// Stand-in for Unity IAP (UnityEngine.Purchasing): its enums.
namespace UnityEngine.Purchasing
{
	public enum AndroidStore
	{
		GooglePlay,
		AmazonAppStore,
		CloudMoolah,
		SamsungApps
	}

	public enum ProductType
	{
		Consumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}
}
