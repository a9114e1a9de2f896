using System.Collections.Generic;
using System;
using lib.utils;
using Firebase;
using Firebase.Analytics;
using System.Text.RegularExpressions;

using System.Diagnostics;

/// <summary>
/// Static wrapper around Firebase Analytics. Every Log method does nothing until Initialized is
/// true, so events sent before setup finishes are dropped, not queued.
/// </summary>
public static class FirebaseAnalyticsClass
{
	private const uint DEBUG_LEVEL_ANALYTICS = 536870912u;

	private static readonly Regex _regexForEventNameValidation = new Regex(@"^[a-zA-Z0-9_]*$");

	public static bool Initialized {get; private set;}

	private static Firebase.DependencyStatus _dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

	public static void Initialise(string inUserId)
	{
		_dependencyStatus = FirebaseApp.CheckDependencies();
		// When dependencies are not ready, setup runs later in the continuation of the fix task.
		// If they are still unavailable then, Initialized stays false and all logging stays off
		// for the session.
		if(_dependencyStatus != Firebase.DependencyStatus.Available)
		{
			FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
			{
				// Another attempt to resolve dependencies for Firebase.
				_dependencyStatus = FirebaseApp.CheckDependencies();
				if(_dependencyStatus == Firebase.DependencyStatus.Available)
				{
					SetUpFirebase(inUserId);
				}
				else
				{
					// Firebase Unity SDK is not safe to use here.
				}
			});
		}
		else
		{
			SetUpFirebase(inUserId);
		}
	}

	private static void SetUpFirebase(string inUserId)
	{
		// Any exception here leaves Initialized false, which silently turns every Log call into a
		// no-op.
		try
		{
			Common.OutputAppendText("Enabling data collection.", DEBUG_LEVEL_ANALYTICS);

			FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

			//Now Specify login
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);

			Common.OutputAppendText("Set user properties.", DEBUG_LEVEL_ANALYTICS);
			// Set the user ID.
			FirebaseAnalytics.SetUserId(inUserId);
			// Set only after every earlier call has succeeded, so a throw part way through never
			// leaves logging half enabled.
			Initialized = true;
		}
		catch(Exception)
		{
			Initialized = false;
		}
	}

	//Log that a user has spent in-game currency on purchasing an item
	public static void LogInGamePurchases(string inCurrencyType, string inId, double inPriceValue)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging In-Game Purchases.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, 
				new Parameter(FirebaseAnalytics.ParameterItemName,
					inId),
				new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName,
					inCurrencyType),
				new Parameter(FirebaseAnalytics.ParameterValue,
					inPriceValue));
		}
	}

	//Log that a user has earned currency in-game
	public static void LogEarnInGameCurrency(string inVirtualCurrencyName, int inValue)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging Earn In-Game Currency.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, 
				new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName,
					inVirtualCurrencyName),
				new Parameter(FirebaseAnalytics.ParameterValue,
					(long)inValue));
		}
	}

	//Set current screen
	[Conditional("ZK_LIVE")]
	public static void LogScreen(string inScreenName, string inScreenClass = null)
	{
		if(Initialized && !string.IsNullOrEmpty(inScreenName))
		{
			Common.OutputAppendText("Logging screen transition to " + inScreenName, DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.SetCurrentScreen(inScreenName, inScreenClass);
		}
	}

	/// <summary>
	/// Cuts the name to 32 characters, then accepts it only if it contains nothing but letters,
	/// digits and underscores. For example, "level-1" returns empty. Callers treat an empty result
	/// as "do not log".
	/// </summary>
	static string CustomEventNameCheck(string inEventName)
	{
		string retVal = inEventName;
		if(retVal.Length > 32)
		{
			retVal = Common.SafeSubstring(retVal, 0, 32);
		}

		// The pattern uses *, so an empty name also matches and comes back empty. Callers then
		// skip it.
		if(_regexForEventNameValidation.IsMatch(retVal))
		{
			return retVal;
		}

		return string.Empty; //Non match is invalid so the event is not logged
	}

	//Log an ftue event with the time that it took from game start
	public static void LogCustomFTUE(string inEvent, float inTimeTaken)
	{
		if(Initialized)
		{
			inEvent = CustomEventNameCheck(inEvent);

			// A name rejected by CustomEventNameCheck drops the whole event.
			if(!string.IsNullOrEmpty(inEvent))
			{
				Common.OutputAppendText("Logging FTUE event.", DEBUG_LEVEL_ANALYTICS);
				FirebaseAnalytics.LogEvent (inEvent, "time_taken_since_game_start", inTimeTaken);
			}
		}
	}

	//Log a key-value param pair using Firebase's default custom event logging system. Call this in place of Firebase Event logging for custom events.
	public static void LogCustomEventWithTextParam(string inCustomEventName, string inParameter = "", string inValue = "")
	{
		if(Initialized)
		{
			inCustomEventName = CustomEventNameCheck(inCustomEventName);

			if(!string.IsNullOrEmpty(inCustomEventName))
			{
				
				// Custom event dimension must have a valid value associated with it otherwise edge case crash of logevent itself exists. 
				if(string.IsNullOrEmpty(inParameter))
				{
					Common.OutputAppendText("Logging single custom event.", DEBUG_LEVEL_ANALYTICS);
					FirebaseAnalytics.LogEvent(inCustomEventName);
				}
				else
				{
					Common.OutputAppendText("Logging custom event.", DEBUG_LEVEL_ANALYTICS);
					// inValue may still be empty here; only the parameter name is checked.
					FirebaseAnalytics.LogEvent(inCustomEventName, inParameter, inValue);
				}
			}
		}
	}

	//Log a custom event with a list of key-int parameters
	public static void LogCustomEvent(string inCustomEventName, params string[] value)
	{
		if(Initialized)
		{
			//Assuming a data parameter pair so must be even so use custom log method. else use default behaviour.
			if(value.Length % 2 == 1)
			{
				FirebaseAnalytics.LogEvent(inCustomEventName);
			}
			else if(value.Length > 0)
			{
				Common.OutputAppendText("Logging custom event.", DEBUG_LEVEL_ANALYTICS);
				//Go Through Args. String will be data key for Firebase. 
				var parms = new List<Parameter>();
				for(int i = 0; i < value.Length; i += 2)
				{
					// A pair with a null or empty key is skipped, and its value is discarded with
					// it.
					if(!string.IsNullOrEmpty(value[i]))
					{
						string s = value[i + 1];
						int val = 0;
						Parameter p;
						// Values that parse as Int32 are sent as numbers. Anything else goes as
						// text, including out-of-range numbers such as "3000000000".
						if(Int32.TryParse(s, out val))
						{
							p = new Parameter(value[i], (long)val);						
						}
						else
						{
							p = new Parameter(value[i], s);
						}
						parms.Add(p);
					}
				}
				// Log the custom event.
				FirebaseAnalytics.LogEvent(inCustomEventName, parms.ToArray());
			}
			else
			{
				Common.OutputAppendText("Logging single custom event.", DEBUG_LEVEL_ANALYTICS);
				FirebaseAnalytics.LogEvent(inCustomEventName);
			}
		}
	}
		
	//Log an In App Purchase
	public static void LogInAppPurchaseTransaction(string inCurrency, double inPrice, string inItemId)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging In-App-Purchases.", DEBUG_LEVEL_ANALYTICS);
			// Value is the whole purchase price, not a unit price.
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase, 
				new Parameter(FirebaseAnalytics.ParameterCurrency, 
					inCurrency),
				//usually 'value' should be the total conversion value, 
				//so in our case Quantity * Unit price as we want to track the actual purchase rather than the items in it. 
				new Parameter(FirebaseAnalytics.ParameterValue, 
					inPrice), 
				new Parameter(FirebaseAnalytics.ParameterItemId, 
					inItemId));              
		}
	}

	//Log an exception. 
	public static void LogException(string inErrorMessage, bool inIsSilent, int inId = 0)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging Exception.", DEBUG_LEVEL_ANALYTICS);
			if(inIsSilent)
			{
				// Always passes four values, so both pairs reach Firebase. The id goes through
				// TryParse and arrives as a number.
				LogCustomEvent("exception_silent", "error_message", inErrorMessage, "id", inId.ToString());
			}
			else
			{
				LogCustomEvent("exception_hard", "error_message", inErrorMessage, "id", inId.ToString());
			}

		}
	}

	public static void LogAchievement(string inAchievementId)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging Achievement.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventUnlockAchievement, FirebaseAnalytics.ParameterAchievementId, inAchievementId);
		}
	}

	public static void LogShareEvent(string inContentType, string inItemId)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging share event.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventShare, new Parameter(FirebaseAnalytics.ParameterContentType
					,inContentType), new Parameter(FirebaseAnalytics.ParameterItemId, inItemId));
		}
	}

	public static void LogLevelUpEvent(int inLevel, string inCharacter)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging level up event.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp, new Parameter(FirebaseAnalytics.ParameterLevel
					,(long)inLevel), new Parameter(FirebaseAnalytics.ParameterCharacter, inCharacter));
		}
	}

	public static void LogPostScoreEvent(int inScore, int inLevel, string inCharacter)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging score post event.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPostScore, new Parameter(FirebaseAnalytics.ParameterScore
					,(long)inScore), new Parameter(FirebaseAnalytics.ParameterLevel, (long)inLevel), new Parameter(FirebaseAnalytics.ParameterCharacter, inCharacter));
		}
	}

	//Log a sign up transition in conjunction with something like a popup or new screen
	public static void LogSignUpEvent(string inSignUpMethod)
	{
		if(Initialized)
		{
			Common.OutputAppendText("Logging sign up event.", DEBUG_LEVEL_ANALYTICS);
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSignUp, new Parameter(FirebaseAnalytics.ParameterSignUpMethod, inSignUpMethod));
		}
	}

	//Log a tutorial start or finish
	public static void LogTutorial(bool inBegin)
	{
		if(Initialized)
		{
			if(inBegin)
			{
				Common.OutputAppendText("Logging begin tutorial event.", DEBUG_LEVEL_ANALYTICS);
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
			}
			else
			{
				Common.OutputAppendText("Logging ending tutorial event.", DEBUG_LEVEL_ANALYTICS);
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
			}
		}
	}
}
