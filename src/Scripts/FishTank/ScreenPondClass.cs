/*
 * Screen panel for the pond. On each activation it registers the first instance as the static Obj
 * and then passes the same flags to PondClass.Obj.SetPondActive, which drives the rest of the
 * activation flow. Initialise finds and sets up the circular gauge (leaving it hidden), the info
 * panel controller, the header and a TextRiser. The back button does anything only when the header
 * is interactable and the back button is active in the hierarchy. On an inbound transition the
 * completion callback is replaced, so that PondClass.Obj checks for an egg once the transition
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

using lib.locale;
using lib.utils;


public class ScreenPondClass : ScreenPanelBaseClass
{
	/// <summary>
	/// Assigned by the first SetActive call and never cleared here, so a second instance leaves it
	/// pointing at the first one.
	/// </summary>
	public static ScreenPondClass Obj;
	
	FullScreenCircularGaugeClass _fullScreenCircularGauge;
	InfoPanelControllerClass _infoPanelController;
	
	ScreenPondHeaderClass _header;
	
	TextRiser _textRiser;
	
	
	public ScreenPondClass() : base()
	{	
	}
	
	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		Common.OutputAppendText("ScreenPondClass.cs::SetActive(" + inActive + "):Start", 0x08000000);
		
		if(Obj == null)
		{
			Obj = this;
		}
		
		// The base activation runs before the pond is told, so the panel's own state is already
		// updated when SetPondActive receives the same flags.
		base.SetActive(inActive, inMode);
		
		// We use this to control the SetActive flow
		PondClass.Obj.SetPondActive(inActive, inMode);
		
		Common.OutputAppendText("ScreenPondClass.cs::SetActive(" + inActive + "):End", 0x08000000);
	}
	
	protected override void Initialise()
	{
		Common.OutputAppendText("ScreenPondClass.cs::Initialise:Start", 0x08000000);
		
		base.Initialise();
		
		_fullScreenCircularGauge = GetComponentInChildren<FullScreenCircularGaugeClass>(true);
		_fullScreenCircularGauge.Initialise();
		// The gauge is found with includeInactive true and initialised, then hidden until other
		// code shows it.
		_fullScreenCircularGauge.gameObject.SetActive(false);
		
		_infoPanelController = GetComponentInChildren<InfoPanelControllerClass>(true);
		_infoPanelController.Initialise();
		
		// Unlike the other lookups this one does not include inactive objects, so an inactive
		// header is not found and the next line throws.
		_header = GetComponentInChildren<ScreenPondHeaderClass>();
		_header.Initialise();
		
		// Indexing [0] needs the lookup to return at least one TextRiser. The TextRiser property
		// repeats this lazy lookup for callers that run before Initialise.
		if(_textRiser == null)
			_textRiser = gameObject.GetComponentsInImmediateChildren<TextRiser>(true)[0];
		
		Common.OutputAppendText("ScreenPondClass.cs::Initialise:End", 0x08000000);
	}

	public FullScreenCircularGaugeClass FullScreenCircularGauge
	{
		get
		{
			return _fullScreenCircularGauge;
		}
	}
	
	public InfoPanelControllerClass InfoPanelController
	{
		get
		{
			return _infoPanelController;
		}
	}
	
	public ScreenPondHeaderClass header
	{
		get
		{
			return _header;
		}
	}
	
	public TextRiser TextRiser
	{
		get
		{
		if(_textRiser == null)
				_textRiser = gameObject.GetComponentsInImmediateChildren<TextRiser>(true)[0];
			
			return _textRiser;
		}
	}

	public override void BackButtonTriggeredHandler()
	{
		if (_header.IsInteractable && _backButton.gameObject.activeInHierarchy)
			base.BackButtonTriggeredHandler();
	}

	public override void StartTransition(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode inMode, ref ScreenNavigator.OnTransitionUpdate _updateCallback, ref ScreenNavigator.OnTransitionComplete _completeCallback)
	{
		// The base call runs first. For IN, the completion callback it set is then overwritten, so
		// only the egg check runs on completion.
		base.StartTransition(direction, inMode, ref _updateCallback, ref _completeCallback);

		// Check for an egg once the pond has transitioned in
		if (direction == ScreenNavigator.Direction.IN)
			_completeCallback = PondClass.Obj.CheckForEggAfterTransitionCompletes;
	}
}
