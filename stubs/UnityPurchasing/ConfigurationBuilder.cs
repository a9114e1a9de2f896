// Stand-in for Unity IAP (UnityEngine.Purchasing): collects the products and store settings the game configures.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		private readonly GooglePlayConfiguration _googlePlay = new GooglePlayConfiguration();

		private ConfigurationBuilder()
		{
		}

		internal List<ProductDefinition> Products { get; } = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule inFirst, params IPurchasingModule[] inRest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string inId, ProductType inType)
		{
			Products.RemoveAll(p => p.id == inId);
			Products.Add(new ProductDefinition(inId, inType));
			return this;
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			return _googlePlay is T configuration ? configuration : default(T);
		}

		private class GooglePlayConfiguration : IGooglePlayConfiguration
		{
			public string PublicKey { get; private set; }

			public void SetPublicKey(string inKey)
			{
				PublicKey = inKey;
			}
		}
	}
}
