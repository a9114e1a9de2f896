// Stand-in for Unity IAP (UnityEngine.Purchasing): one product of the store.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition inDefinition, ProductMetadata inMetadata)
		{
			definition = inDefinition;
			metadata = inMetadata;
		}

		public ProductDefinition definition { get; }

		public ProductMetadata metadata { get; }

		public bool availableToPurchase { get { return true; } }

		public string receipt { get; internal set; }
	}
}
