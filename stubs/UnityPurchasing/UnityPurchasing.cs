// Stand-in for Unity IAP (UnityEngine.Purchasing): initialises the store with the products the game configured.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener inListener, ConfigurationBuilder inBuilder)
		{
			if (inBuilder.Products.Count == 0)
			{
				inListener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreController controller = new StoreController(inListener, inBuilder.Products);
			inListener.OnInitialized(controller, controller);
		}
	}
}
