// Stand-in for Unity IAP (UnityEngine.Purchasing): a product's id and type.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string inId, ProductType inType)
		{
			id = inId;
			storeSpecificId = inId;
		}

		public string id { get; }

		public string storeSpecificId { get; }
	}
}
