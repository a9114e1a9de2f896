// Stand-in for Unity IAP (UnityEngine.Purchasing): the store's products.
using System;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		internal ProductCollection(Product[] inProducts)
		{
			all = inProducts;
		}

		public Product[] all { get; }

		public Product WithID(string inId)
		{
			return Array.Find(all, p => p.definition.id == inId);
		}
	}
}
