// Stand-in for Unity IAP (UnityEngine.Purchasing.Security): a receipt that does not validate.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string inMessage) : base(inMessage)
		{
		}
	}
}
