// Stand-in for Unity IAP (UnityEngine.Purchasing.Security): validated receipt kinds (never produced here, as no receipt validates).
using System;

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string transactionID { get; }

		string productID { get; }

		DateTime purchaseDate { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string transactionID { get; }

		public string productID { get; }

		public DateTime purchaseDate { get; }

		public string packageName { get; }

		public string purchaseToken { get; }

		public int purchaseState { get; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public string transactionID { get; }

		public string productID { get; }

		public DateTime purchaseDate { get; }

		public string originalTransactionIdentifier { get; }

		public DateTime subscriptionExpirationDate { get; }

		public DateTime cancellationDate { get; }

		public int quantity { get; }
	}
}
