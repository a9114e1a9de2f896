/*
 * Pond screen header that finds its level gauge, prey hint and dragon points box among its
 * children and mostly forwards prey hint calls to the hint component. Initialise needs player data
 * to be ready: it passes the pond fish's genetics to the level gauge and stores y in
 * _extendedPosition. Hide and Show switch the header buttons and the pond's info panel and gem
 * crafting button visibility together, then slide the header with easing.
 */
using UnityEngine;
using UnityEngine.UI;

using lib.utils;


public class ScreenPondHeaderClass : ScreenHeaderBaseClass
{
	private LevelGaugeClass _levelGauge;
	private HeaderPreyHintClass _preyHint;
	private HeaderDragonPointsClass _dragonPointsBox;
	
	public void Initialise()
	{
		_levelGauge = GetComponentInChildren<LevelGaugeClass>();
		_preyHint = GetComponentInChildren<HeaderPreyHintClass>();
		_dragonPointsBox = GetComponentInChildren<HeaderDragonPointsClass>();
		
		//Sorts the slot changed on fish overflow at pond change
		_preyHint.Initialise();

		InitialiseGauges();		// requires some start up data from player to be initted before setting data
		
		_extendedPosition = y;
	}
	
	/// <summary>
	/// Does nothing when there is no level gauge or no pond fish yet. It can be called again later
	/// to attach the genetics once the fish exists.
	/// </summary>
	public void InitialiseGauges()
	{
		// Get relevant genetics details and pass to LevelGauge
		if (_levelGauge != null && PondClass.Obj.Fish != null)
			_levelGauge.genetics = PondClass.Obj.Fish.Genetics;
	}
	
	public LevelGaugeClass LevelGauge
	{
		get
		{
			return _levelGauge;
		}
	}
	
	public void DelayedChoosePreyHint(float inDelaySeconds = 1)
	{
		_preyHint.DelayedChoosePreyHint(inDelaySeconds);
	}
	
	public void ChoosePreyHint()
	{
		_preyHint.ChoosePreyHint();
	}

	public override void Hide(bool inInstant = false)
	{
		SetHeaderButtonsInteractable(false);
		// The tooltip is closed as the header hides, along with the buttons being made
		// non-interactable.
		_dragonPointsBox.HideToolTip();

		if(PondClass.Obj.InfoPanelController != null)
			PondClass.Obj.InfoPanelController.UiVisible = false;

		if (PondClass.Obj.GemCraftingButtonController != null)
			PondClass.Obj.GemCraftingButtonController.UiVisible = false;

		// When the header is not active in the hierarchy the move is forced to be instant. For
		// example, Hide(false) on an inactive header still moves instantly.
		Move(gameObject.activeInHierarchy ? inInstant : true, false, Common.Transitions.EASE_IN);
	}

	public override void Show(bool inInstant = false)
	{
		SetHeaderButtonsInteractable(true);

		if (PondClass.Obj.InfoPanelController != null)
			PondClass.Obj.InfoPanelController.UiVisible = true;

		if (PondClass.Obj.GemCraftingButtonController != null)
			PondClass.Obj.GemCraftingButtonController.UiVisible = true;

		Move(inInstant, true, Common.Transitions.EASE_OUT);
	}
	
	public void UpdatePreyHint(int inPreyId, int inAccumulated, int inRowIndex, bool inFirst, bool inVisible = true)
	{
		_preyHint.UpdatePreyHint(inPreyId, inAccumulated, inRowIndex, inFirst, inVisible);
	}
	
	public void ShowGameName()
	{
		_preyHint.ShowGameName();
	}
	
	/// <summary>
	/// SetContext is called before PushScreen, so the details screen holds the current pond fish's
	/// genetics when it is pushed.
	/// </summary>
	private void LevelGaugeTriggeredHandler()
	{
		ScreenFishDetailsClass screenFishDetails = GameController.Obj.GetScreen<ScreenFishDetailsClass>();
		
		screenFishDetails.SetContext(PondClass.Obj.Fish.Genetics);
		
		GameController.Obj.screenNavigator.PushScreen(screenFishDetails, false);
	}
}
