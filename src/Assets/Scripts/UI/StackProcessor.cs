using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns a string of two-character codes into a screen history. Each code maps to a type, and any
/// code containing an uppercase letter names a popup.
/// </summary>
public static class StackProcessor
{
	private static string _screenStack;
	
	private static Dictionary<string, Type> _acronymsToTypes;
	
	private const float DELAY_TIMEOUT = 20.0f;
	
	/// <summary>
	/// Key for main menu.
	/// </summary>
	private const string MAIN_MENU_KEY = "mm";
	
	static StackProcessor()
	{
		// Map acronyms to types.
		_acronymsToTypes = new Dictionary<string, Type>
		{
			{ MAIN_MENU_KEY, typeof(ScreenMainMenuClass) },
			{ "po", typeof(ScreenPondClass) },
			{ "ab", typeof(ScreenZalviVoClass) },
			{ "ck", typeof(ScreenCollectionPatternsClass) },
			{ "cr", typeof(ScreenCreditsClass) },
			{ "el", typeof(ScreenEggsClass) },
			{ "kl", typeof(ScreenFishSlotsClass) },
			{ "in", typeof(ScreenInboxClass) },
			{ "sb", typeof(ScreenShopBoostsClass) },
			{ "sa", typeof(ScreenShopAgilityBoostClass) },
			{ "ss", typeof(ScreenShopSpeedBoostClass) },
			{ "sc", typeof(ScreenShopChooseCollectorsPatternClass) },
			{ "sn", typeof(ScreenShopChooseNormalPatternClass) },
			{ "sh", typeof(ScreenShopClass) },
			{ "sp", typeof(ScreenShopGetPearlsClass) },
			{ "PP", typeof(PopupGetPearlsClass) },
			{ "PD", typeof(PopupDailyRewardsClass) },
			{ "PS", typeof(PopupSupportClass) }
		};
	}

	/// <summary>
	/// Runs if the screen stack is defined. Sets the screens defined in the stack active, or shows the popup it names.
	/// </summary>
	public static void TryProcessScreenStack()
	{
		if (!string.IsNullOrEmpty(_screenStack))
		{
			ScreenNavigator screenNavigator = (GameController.Obj == null ? null : GameController.Obj.screenNavigator);
			if (screenNavigator != null)
			{
				PopupBaseClass popupToShow = null;
				// A trailing odd character is ignored. For example, "mmshsp" gives three entries:
				// main menu, shop, then pearls.
				int numScreens = _screenStack.Length / 2;
				List<Type> stack = new List<Type>();

				for (int i = 0; i < numScreens; i++)
				{
					string currPair = _screenStack.Substring(i * 2, 2);
					if (currPair.Any(char.IsUpper))
					{
						// if this string contains uppercase characters, it corresponds with a popup.
						popupToShow = screenNavigator.GetPopup(_acronymsToTypes[currPair]);
					}
					// A code missing from the table throws KeyNotFoundException.
					stack.Add(_acronymsToTypes[currPair]);
				}

				if (GameController.Obj.screenNavigator.NumActivePopups > 0)
					GameController.Obj.screenNavigator.CloseAllPopupsImmediate();

				if (!stack.Contains(null))
				{
					if (popupToShow == null)
					{
						// The last code is the top screen. It is pushed only if it is not already
						// active.
						Type lastScreenInStack = stack[stack.Count - 1];
						if (screenNavigator.activeScreen != screenNavigator.GetScreen(lastScreenInStack))
						{
							screenNavigator.PushImmediate(lastScreenInStack);
						}
					}
					else
					{
						popupToShow.Show();
					}

					// The navigator's history is replaced by every decoded entry, including the
					// popup.
					screenNavigator.RewriteStack(stack.ToArray());
				}
			}

			// The stack is cleared even when no navigator was available, so it is processed at
			// most once.
			_screenStack = null;
		}
	}

	/// <summary>
	/// Used to set the screen to start the app in.
	/// </summary>
	public static string ScreenStack
	{
		set
		{
			// Only set when no stack is waiting to be processed
			if (_screenStack == null)
			{
				_screenStack = value;
			}
		}
	}
}
