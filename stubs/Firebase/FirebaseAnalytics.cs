// Stand-in for the Firebase Unity SDK (Firebase.Analytics): events and user properties are kept in memory in Records.
using System.Collections.Generic;

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public const string EventEarnVirtualCurrency = "earn_virtual_currency";
		public const string EventEcommercePurchase = "ecommerce_purchase";
		public const string EventLevelUp = "level_up";
		public const string EventLogin = "login";
		public const string EventPostScore = "post_score";
		public const string EventShare = "share";
		public const string EventSignUp = "sign_up";
		public const string EventSpendVirtualCurrency = "spend_virtual_currency";
		public const string EventTutorialBegin = "tutorial_begin";
		public const string EventTutorialComplete = "tutorial_complete";
		public const string EventUnlockAchievement = "unlock_achievement";
		public const string ParameterAchievementId = "achievement_id";
		public const string ParameterCharacter = "character";
		public const string ParameterContentType = "content_type";
		public const string ParameterCurrency = "currency";
		public const string ParameterItemId = "item_id";
		public const string ParameterItemName = "item_name";
		public const string ParameterLevel = "level";
		public const string ParameterScore = "score";
		public const string ParameterSignUpMethod = "sign_up_method";
		public const string ParameterValue = "value";
		public const string ParameterVirtualCurrencyName = "virtual_currency_name";

		// Every logged event and every user property set (user id, current screen), in order.
		public static readonly List<AnalyticsRecord> Records = new List<AnalyticsRecord>();

		public static bool CollectionEnabled { get; private set; } = true;

		public static void SetAnalyticsCollectionEnabled(bool inEnabled)
		{
			CollectionEnabled = inEnabled;
		}

		/// <summary>
		/// Events are only appended to Records while CollectionEnabled is set and are never sent
		/// anywhere, while Firebase uploads them to Analytics.
		/// </summary>
		public static void LogEvent(string inName, params Parameter[] inParameters)
		{
			Record(inName, inParameters ?? new Parameter[0], false);
		}

		private static void Record(string inName, Parameter[] inParameters, bool inIsUserProperty)
		{
			if (CollectionEnabled)
			{
				lock (Records)
				{
					Records.Add(new AnalyticsRecord(inName, inParameters, inIsUserProperty));
				}
			}
		}

		public static void LogEvent(string inName, string inParameterName, string inValue)
		{
			LogEvent(inName, new Parameter(inParameterName, inValue));
		}

		public static void LogEvent(string inName, string inParameterName, double inValue)
		{
			LogEvent(inName, new Parameter(inParameterName, inValue));
		}

		public static void SetUserId(string inUserId)
		{
			// Here the user id only goes into Records, as a user-property record.
			Record("user_id", new[] { new Parameter("user_id", inUserId) }, true);
		}

		public static void SetCurrentScreen(string inScreenName, string inScreenClass)
		{
			Record("current_screen", new[] { new Parameter("screen_name", inScreenName), new Parameter("screen_class", inScreenClass) }, true);
		}
	}
}
