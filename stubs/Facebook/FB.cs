// Stand-in for the Facebook SDK for Unity (Facebook.Unity): initialises; a log-in succeeds, with the permissions asked, as
// the one account of FacebookAccount.json beside it, whose profile and friends the Graph API calls answer; log-out signs
// out; an app request is answered cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Facebook.Unity
{
	public static class FB
	{
		private static JsonNode _account;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// The account and its friends on Facebook: { "id", "name", "friends": [ { "id", "name" } ] }.
		private static JsonNode Account
		{
			get { return _account ?? (_account = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(FB).Assembly.Location), "Facebook", "FacebookAccount.json")))); }
		}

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
			string[] permissions = (inPermissions ?? Enumerable.Empty<string>()).ToArray();
			AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), (string)Account["id"], permissions);
			inCallback?.Invoke(new FacebookResult(null, false, new JsonObject
			{
				["user_id"] = AccessToken.CurrentAccessToken.UserId,
				["access_token"] = AccessToken.CurrentAccessToken.TokenString,
				["granted_permissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray())
			}));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		// "me" or the account's id, with the fields asked (id, name, permissions), or its "/friends" (id, name) as a "data" list.
		public static void API(string inQuery, HttpMethod inMethod, FacebookDelegate<IGraphResult> inCallback = null, IDictionary<string, string> inFormData = null)
		{
			string[] parts = inQuery.TrimStart('/').Split('?');
			string[] path = parts[0].Split('/');
			string fields = parts.Length < 2 ? string.Empty : parts[1].Split('&').Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault() ?? string.Empty;
			string[] asked = fields.Split(',').Select(f => f.Split('.', '(')[0]).ToArray();
			if (!IsLoggedIn || (path[0] != "me" && path[0] != AccessToken.CurrentAccessToken.UserId) || path.Length > 2 || (path.Length == 2 && path[1] != "friends"))
			{
				inCallback?.Invoke(new FacebookResult(IsLoggedIn ? "Unknown path: " + parts[0] : "Not signed in to Facebook", false));
			}
			else if (path.Length == 2)
			{
				inCallback?.Invoke(new FacebookResult(null, false, new JsonObject { ["data"] = new JsonArray(Account["friends"].AsArray().Select(f => (JsonNode)Profile(f, asked)).ToArray()) }));
			}
			else
			{
				JsonObject profile = Profile(Account, asked);
				if (asked.Contains("permissions"))
				{
					profile["permissions"] = new JsonObject { ["data"] = new JsonArray(AccessToken.CurrentAccessToken.Permissions.Select(p => (JsonNode)new JsonObject { ["permission"] = p, ["status"] = "granted" }).ToArray()) };
				}
				inCallback?.Invoke(new FacebookResult(null, false, profile));
			}
		}

		public static void AppRequest(string inMessage, IEnumerable<string> inTo = null, IEnumerable<object> inFilters = null, IEnumerable<string> inExcludeIds = null, int? inMaxRecipients = null, string inData = "", string inTitle = "", FacebookDelegate<IAppRequestResult> inCallback = null)
		{
			inCallback?.Invoke(new FacebookResult(null, true));
		}

		private static JsonObject Profile(JsonNode inPerson, string[] inFields)
		{
			JsonObject profile = new JsonObject { ["id"] = (string)inPerson["id"] };
			if (inFields.Contains("name"))
			{
				profile["name"] = (string)inPerson["name"];
			}
			return profile;
		}
	}
}
