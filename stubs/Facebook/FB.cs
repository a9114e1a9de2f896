// Stand-in for the Facebook SDK for Unity (Facebook.Unity): initialises; nobody is signed in, a log-in is cancelled, Graph API calls and app requests fail.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		private const string NOT_SIGNED_IN = "Not signed in to Facebook";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate inOnInitComplete = null, HideUnityDelegate inOnHideUnity = null, string inAuthResponse = null)
		{
			IsInitialized = true;
			inOnInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> inPermissions = null, FacebookDelegate<ILoginResult> inCallback = null)
		{
			inCallback?.Invoke(new FacebookResult(null, true));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string inQuery, HttpMethod inMethod, FacebookDelegate<IGraphResult> inCallback = null, IDictionary<string, string> inFormData = null)
		{
			inCallback?.Invoke(new FacebookResult(NOT_SIGNED_IN, false));
		}

		public static void AppRequest(string inMessage, IEnumerable<string> inTo = null, IEnumerable<object> inFilters = null, IEnumerable<string> inExcludeIds = null, int? inMaxRecipients = null, string inData = "", string inTitle = "", FacebookDelegate<IAppRequestResult> inCallback = null)
		{
			inCallback?.Invoke(new FacebookResult(NOT_SIGNED_IN, false));
		}
	}
}
