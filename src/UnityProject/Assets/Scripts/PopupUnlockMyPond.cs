using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using lib.locale;

/// <summary>
/// Shows up to three decoration sprites. The My Pond mode grants the first decoration on close,
/// while the decoration mode only displays it.
/// </summary>
public class PopupUnlockMyPond : PopupBaseClass
{
	#region VARIABLES

	[SerializeField] protected RipplingButtonClass _continueButton;
	[SerializeField] Image[] _decorationImages;

	bool _setupForUnlockMyPond = false;
	int _decorationTid = -1;

	#endregion VARIABLES

	#region OVERRIDE
	protected override void Initialise()
	{
		_title.text = lib.locale.Loc.T("Congratulations!", "IDS_REWARDS_POPUP_CONGRATULATIONS");

		_continueButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Continue", "IDS_CONTINUE");
		_continueButton.RippleEndEvent = CloseButtonHandler;
	
		base.Initialise();
	}

	public bool TrySetupForUnlockMyPond()
	{
		bool didSetup = TrySetup( GameClass.Obj.FirstFreeDecoTid );
		if(didSetup == true)
		{
			_subtitle.text = lib.locale.Loc.T("You have now unlocked 'My Pond'", "IDS_UNLOCKED_MY_POND");
			
			_setupForUnlockMyPond = true;
		}
		return didSetup;
	}
	
	public bool TrySetupForUnlockDecoration(int inTid)
	{
		bool didSetup = TrySetup( inTid );
		if(didSetup == true)
		{
			_subtitle.text = lib.locale.Loc.T("You have unlocked a new decoration.", "IDS_UNLOCKED_NEW_DECORATION");
			_setupForUnlockMyPond = false;
		}
		return didSetup;
	}
	
	/// <summary>
	/// Fails when the zen pond is not accessible, but _decorationTid is assigned either way.
	/// Expects at least three sprites and three images, and null sprites hide their slot.
	/// </summary>
	bool TrySetup(int inTid)
	{
		bool isSetup = false;
		
		_decorationTid = inTid;
		if(GameClass.Obj.IsZenPondAccessible == true)
		{
			Sprite[] sprites = ZenPondDecorationManagerClass.GetSprites(_decorationTid);

			for (int i = 0; i < 3; i++)
			{
				bool showDecoration = sprites[i] != null;
				_decorationImages[i].gameObject.SetActive(showDecoration);
				if (showDecoration)
				{
					_decorationImages[i].sprite = sprites[i];
						
				}
			}

			isSetup = true;
		}
		return isSetup;
	}
	
	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		base.SetActive(inActive, inMode);
	}
	#endregion OVERRIDE
	
	#region BUTTON HANDLING
	#region CLOSE
	protected override void CloseButtonHandler()
	{
		// The grant and its action happen only in My Pond mode.
		if(_setupForUnlockMyPond == true)
		{
			//This is where we confirm that the player has been awarded their first deco
			GameClass.Obj.GameData.CurrentSession.AddAction("CLAIM_FIRST_DECORATION");
			GameClass.Obj.GameData.IncrementDecorationOwned(_decorationTid);
		}
		
		//screen navigator
		ScreenZenPondClass screen = GameController.Obj.GetScreen<ScreenZenPondClass>();
		screen.SetContext(null, _decorationTid );
		
		//our dear customer looks to be a sly one, and might return for a second helping without a whole lot encouragement...
		GameController.Obj.screenNavigator.PushScreen(screen, false);
		GameController.Obj.screenNavigator.RewriteStack(new System.Type[]
		{
			typeof(ScreenMainMenuClass),
			typeof(ScreenShopClass),
			typeof(ScreenShopDecorationClass),
			typeof(ScreenZenPondClass),
		});
		
		// The placement is added before the server data is built from the placements, and the tick
		// then sends it.
		if(_setupForUnlockMyPond == true)
		{
			//actually save the data locally
			screen.AddNewPlacedDecorationToGameData();
			
			//Saving decorations always saves all decorations, and each decorationData has a field indicating if it is owned or not.
			GameClass.Obj.ServerPhp.SaveZenPond( 1, ZenPondDecorationDataClass.MakeServerDataFromZenPondDecorations( GameClass.Obj.GameData.ZenPondDecorationPlacements ) );
			
			GameClass.Obj.CommunicationsTickHandler();
		}
	}
	#endregion CLOSE
	#endregion BUTTON HANDLING
}
