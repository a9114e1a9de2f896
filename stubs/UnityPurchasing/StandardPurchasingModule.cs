// Stand-in for Unity IAP (UnityEngine.Purchasing): the standard module, set for Google Play.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule _instance;

		public static StandardPurchasingModule Instance()
		{
			return _instance ?? (_instance = new StandardPurchasingModule());
		}

		public AndroidStore androidStore { get { return AndroidStore.GooglePlay; } }
	}
}
