// Stand-in for the Facebook SDK for Unity (Facebook.Unity): nobody signs in here, so there is no current token.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; }

		public string UserId { get; }

		public IEnumerable<string> Permissions { get; }
	}
}
