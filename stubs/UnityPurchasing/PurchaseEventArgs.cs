// Stand-in for Unity IAP (UnityEngine.Purchasing): the product a purchase delivered.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product inProduct)
		{
			purchasedProduct = inProduct;
		}

		public Product purchasedProduct { get; }
	}
}
