// Stand-in for Unity IAP (UnityEngine.Purchasing.Security): the local receipt validator. No store key ships here, so no receipt validates.
namespace UnityEngine.Purchasing.Security
{
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] inGooglePublicKey, byte[] inAppleRootCert, string inAppBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string inReceipt)
		{
			throw new IAPSecurityException("Receipt signature cannot be verified: no store key");
		}
	}
}
