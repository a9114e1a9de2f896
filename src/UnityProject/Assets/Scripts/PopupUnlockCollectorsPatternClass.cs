/*
 * Congratulates the player on a Collector's pattern unlock and shows a fish with the most recently
 * unlocked pattern. SetContext stores where the reward came from. When SetActive shows the popup,
 * a decoration id in that context switches it from a yes/no question to a single continue button,
 * so SetContext needs to run before SetActive(true). Yes rewrites the navigation stack toward the
 * shop's collectors list, and No may rewrite it toward the dragon colours screen. Continue hands
 * off to the pond unlock popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class PopupUnlockCollectorsPatternClass : PopupBaseClass 
{
	#region PROPERTIES
	
	/// <summary>
	/// Forwards each fade value to the fish, so the fish fades with the popup.
	/// </summary>
	public override float alpha
	{
		set
		{
			_fish.alpha = value;
			base.alpha = value;
		}
	}
	
	#endregion PROPERTIES

	#region VARIABLES
	
	[SerializeField] Text _fishNameLabel;
	[SerializeField] Text _nextScreenLabel;
	[SerializeField] Text _yesText;
	[SerializeField] Text _noText;
	[SerializeField] Text _continueText;
	[SerializeField] RipplingButtonClass _yesButton;
	[SerializeField] RipplingButtonClass _noButton;
	[SerializeField] RipplingButtonClass _continueButton;
	[SerializeField] FishAnimationClass _fish;
	
	private int _patternIndex;
	
	#endregion VARIABLES
	
	protected override void Initialise()
	{
		_title.text = lib.locale.Loc.T("Congratulations!", "IDS_REWARDS_POPUP_CONGRATULATIONS");
		_subtitle.text = lib.locale.Loc.T("You have unlocked a Collector's Koi pattern.", "IDS_UNLOCK_COLLECTORS_LABEL");
		
		base.Initialise();
		
		_yesButton.RippleEndEvent   = YesButtonTriggeredHandler;
		_noButton.RippleEndEvent   = NoButtonTriggeredHandler;
		_continueButton.RippleEndEvent = ContinueButtonTriggeredHandler;
		
		_nextScreenLabel.text = lib.locale.Loc.T("Would you like to go to the Koi Shop\nto see the Collector's Koi list now?", "IDS_GO_TO_COLLECTORS_ALERT");
		
		_yesText.text = lib.locale.Loc.T("Yes", "IDS_YES");
		_noText.text = lib.locale.Loc.T("No", "IDS_NO");
		_continueText.text = lib.locale.Loc.T("Continue", "IDS_CONTINUE");
	}
	
	public override void SetActive(bool inActive, Mode inMode)
	{
		base.SetActive(inActive, inMode);
		
		if(inActive == true)
		{
			// A decoration id in the context means a decoration was also unlocked, so only
			// Continue is shown.
			bool showContinue = (_contextUnlockedDecorationTid != null);
			_continueButton.gameObject.SetActive(showContinue);
			_yesButton.gameObject.SetActive(!showContinue);
			_noButton.gameObject.SetActive(!showContinue);
			_nextScreenLabel.gameObject.SetActive(!showContinue);
			
			InitializePatternDetails();
		}
	}	
	
	protected override void OnFadeInComplete()
	{
		base.OnFadeInComplete();
		
		//xp popup is useless now, we can directly access the unlocked patterns screen, let's remove it from the pause stack
		GameController.Obj.screenNavigator.Remove( GameController.Obj.GetPopup<PopupRewardsClass>() );
	}
	
	private void InitializePatternDetails()
	{
		List<int> newlyUnlockedPatterns = GameClass.Obj.GameData.CollectorsPatternIndexRecentlyUnlocked;
		// Uses the last recently unlocked index and then clears the list. An empty list gives
		// index -1, which throws.
		_patternIndex = newlyUnlockedPatterns[newlyUnlockedPatterns.Count - 1];
		GameClass.Obj.GameData.CollectorsPatternIndexRecentlyUnlocked.Clear();
		
		_fishNameLabel.text = FishNamesClass.PatternName(_patternIndex);

		_fish.Initialise(_patternIndex, 0, 3, false, false, true );
	}
	
	private void YesButtonTriggeredHandler()
	{
		// This popup stays last in the rewritten stack, so the collectors pattern screen sits
		// directly below it when StartHide runs.
		GameController.Obj.screenNavigator.RewriteStack(new System.Type[]
		{
			typeof(ScreenMainMenuClass),
			typeof(ScreenShopClass),
			typeof(ScreenShopChooseCollectorsPatternClass),
			typeof(PopupUnlockCollectorsPatternClass)
		});
		
		StartHide();
	}
	
	private void ContinueButtonTriggeredHandler()
	{
		// Nothing happens without a decoration id, which matches Continue being hidden in that
		// case. If the unlock popup cannot be set up, this popup just hides.
		if(_contextUnlockedDecorationTid != null)
		{
			PopupUnlockMyPond popup = GameController.Obj.GetScreen<PopupUnlockMyPond>();
			bool isSetup = popup.TrySetupForUnlockDecoration( (int)_contextUnlockedDecorationTid );
			if(isSetup == true)
			{
				popup.Show();
			}
			else
			{
				StartHide();
			}
		}
	}
	
	int _contextDragonPatternId;
	bool _contextIsRare;
	string _contextRewardType;
	int? _contextUnlockedDecorationTid;
	int _contextDragonBaseColor;
	int _contextDragonSpotColor;
	public void SetContext(int inDragonPatternId, bool inIsRare, string inRewardType, int? inUnlockedDecorationTid, int inDragonBaseColor, int inDragonSpotColor)
	{
		_contextDragonPatternId = inDragonPatternId;
		_contextIsRare = inIsRare;
		_contextRewardType = inRewardType;
		_contextUnlockedDecorationTid = inUnlockedDecorationTid;
		_contextDragonBaseColor = inDragonBaseColor;
		_contextDragonSpotColor = inDragonSpotColor;
	}
	
	private void NoButtonTriggeredHandler()
	{
		// A null reward type is treated as empty, which matches neither case below.
		if(_contextRewardType == null)
		{
			_contextRewardType = string.Empty;
		}
		// IndexOf returning 0 means the type starts with "dragon". Those types and "ascension" set
		// the colours screen context and rebuild the stack under this popup.
		if(_contextRewardType.IndexOf("dragon") == 0 || _contextRewardType == "ascension")
		{
			GameController.Obj.GetScreen<ScreenDragonsColoursClass>().SetContext(_contextDragonPatternId, GameClass.Obj.GameData.DragonCollection[_contextDragonPatternId], _contextIsRare, _contextDragonBaseColor, _contextDragonSpotColor);
			GameController.Obj.screenNavigator.RewriteStack(new System.Type[]
			{
				typeof(ScreenMainMenuClass),
				typeof(ScreenDragonsPatternsClass),
				typeof(ScreenDragonsColoursClass),
				
				typeof(PopupUnlockCollectorsPatternClass)
			});
		}
		
		StartHide();
	}
}
