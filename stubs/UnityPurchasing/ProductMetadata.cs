// Stand-in for Unity IAP (UnityEngine.Purchasing): a product's store price, as Unity's own test store gives it.
namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public ProductMetadata(string inPriceString, string inCurrencyCode, decimal inPrice)
		{
			localizedPriceString = inPriceString;
			isoCurrencyCode = inCurrencyCode;
			localizedPrice = inPrice;
		}

		public string localizedPriceString { get; }

		public string isoCurrencyCode { get; }

		public decimal localizedPrice { get; }
	}
}
