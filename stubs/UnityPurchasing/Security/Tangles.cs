// Stand-in for Unity IAP (UnityEngine.Purchasing.Security): the obfuscated store keys Unity generates into a project; none ships here.
namespace UnityEngine.Purchasing.Security
{
	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
