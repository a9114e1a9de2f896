// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the token of the signed-in account, none when signed out.
using System.Collections.Generic;

namespace Facebook.Unity
{
	/// <summary>
	/// Has no ExpirationTime, unlike the SDK's AccessToken.
	/// </summary>
	public class AccessToken
	{
		internal AccessToken(string inTokenString, string inUserId, IEnumerable<string> inPermissions)
		{
			TokenString = inTokenString;
			UserId = inUserId;
			Permissions = inPermissions;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; }

		public string UserId { get; }

		public IEnumerable<string> Permissions { get; }
	}
}
