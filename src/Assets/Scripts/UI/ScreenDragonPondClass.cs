/*
 * Runs the dragon pond screen. A cutscene call records the dragon's pattern and colour indices,
 * and screen activation hands them to the pond with the add/remove mode and starts the realm
 * music. The back button is hidden on each activation until an essence is collected, and pressing
 * it asks for confirmation while the pond is paused. When the pond's zoom-out finishes, a share
 * popup either captures the constellation layer or continues to the results popup, which gets the
 * dragon's genetics and essence counts.
 */
using UnityEngine;

public class ScreenDragonPondClass : ScreenPanelBaseClass
{
	// ================= //
	// Serialized Fields //
	// ================= //
	[SerializeField] private DragonPondClass         _dragonPond          = null;
	[SerializeField] private ScreenDragonPondHeaderClass _dragonPondHeader = null;
	[SerializeField] private Animator _dragonAwakenAnimation;
	
	private int _patternIndex;
	
	private int _baseColourIndex;
	
	private int _spotColourIndex;
	
	/// <summary>
	/// Text riser class instance.
	/// </summary>
	private TextRiser _textRiser;

	/// <summary>
	/// Must run before the screen is activated, because SetActive passes these three stored indices
	/// to the pond. They stay as they are until the next call.
	/// </summary>
	public void PlayAwakenDragonCutscene(int inPatternIndex, int inBaseColourIndex, int inSpotColorIndex)
	{
		_patternIndex = inPatternIndex;
		_baseColourIndex = inBaseColourIndex;
		_spotColourIndex = inSpotColorIndex;
		_dragonAwakenAnimation.gameObject.SetActive(true);
		GameController.Obj.DisableInput(6);
	}
	
	/// <summary>
	/// Initialises the screen.
	/// </summary>
	protected override void Initialise()
	{
		base.Initialise();
		
		DragonPondClass.OnZoomOutComplete += OnDragonPondZoomOutCompleteHandler;

		// Takes the first TextRiser among the direct children, so the prefab needs at least one
		// there or the index throws.
		_textRiser = MonoBehaviourExtensions.GetComponentsInImmediateChildren<TextRiser>(gameObject, true)[0];
		
		// This anonymous handler on a static event can't be unsubscribed. It brings back the back
		// button that SetActive hides.
		Essence.OnEssenceCollected += delegate
		{
			if (!_backButton.gameObject.activeSelf)
			{
				_backButton.gameObject.SetActive(true);
			}
		};
	}
	
	/// <summary>
	/// Sets the screen active or inactive.
	/// </summary>
	/// <param name="inActive">Active state.</param>
	/// <param name="inMode">Add/remove mode.</param>
	public override void SetActive (bool inActive, Mode inMode)
	{
		base.SetActive (inActive, inMode);
		
		_dragonPond.SetPondActive(inActive, _patternIndex, _baseColourIndex, _spotColourIndex, inMode);
		
		if (inActive)
		{
			_backButton.gameObject.SetActive(false);
			
			// The realm audio fades in only when the screen is added, not when it becomes active
			// again in remove mode.
			if (inMode == Mode.Add)
			{
				AudioClass.FadeIn("Dragon_Realm", 1.0f, int.MaxValue, true);
				AudioClass.MusicPlay((int)MusicEnum.DRAGON_POND);
			}
		}
	}
	
	private void OnDragonPondZoomOutCompleteHandler()
	{
		PopupShareClass popupShare = GameController.Obj.GetPopup<PopupShareClass>();
		popupShare.Show();
		popupShare.ShouldBlockRaycast = false;
		popupShare.FooterAlphaValue = 0.0f;
		
		popupShare.OnShare = delegate
		{
			Camera dragonPondCamera = DragonPondClass.Obj.DragonPondCamera;
			int oldCullingMask = dragonPondCamera.cullingMask;
			// For the capture the camera renders only the Constellation layer, and 1 << index
			// builds the mask (layer 8 gives 256). The previous mask is restored right after the
			// share call.
			dragonPondCamera.cullingMask = 1 << LayerMask.NameToLayer("Constellation");
			ZKNativeShare.Obj.ShareDragonPond(dragonPondCamera);
			dragonPondCamera.cullingMask = oldCullingMask;
		};
		
		popupShare.OnContinue = delegate
		{
			ShowResultsScreen();
		};
	}
	
	public override void BackButtonTriggeredHandler ()
	{
		// Ignored while the header buttons are non-interactable, as the header makes them on
		// zoom-out start, or while the back button isn't shown.
		if (_dragonPondHeader.IsInteractable && _backButton.gameObject.activeInHierarchy)
		{
			DragonPondClass.Paused = true; // wait for user response..
			
			string message = lib.locale.Loc.T("The Awaken Orb has already been deducted. You have not collected all the Essence. Are you sure you want to exit the Dragon Realm?", "IDS_EXIT_DRAGON_REALM_WARNING");
			
			AlertManager.ShowAlertOkCancel(
				message, null, AlertClass.Type.ALERT_WARNING,
				delegate {
					//show the results
					ShowResultsScreen();
				},
				delegate {
					//un pause exit
					DragonPondClass.Paused = false;
				},
				null, false);
		}
	}
	
	/// <summary>
	/// Shows the results popup.
	/// </summary>
	private void ShowResultsScreen()
	{
		AudioClass.MusicPlay((int)MusicEnum.RESULTS_SCREEN);
		AudioClass.FadeOut("Dragon_Realm", 1.0f);
		PopupDragonRealmResults popupResults = GameController.Obj.GetPopup<PopupDragonRealmResults>();
		popupResults.SetupAndConfirmCurrencyChanges(
			DragonPondClass.Obj.PlayerDragon.Genetics,
			DragonPondClass.Obj.NumCollectedEssences,
			DragonPondClass.Obj.NumTotalEssences
			);
		popupResults.Show();
	}
	
	/// <summary>
	/// Used inside the play dragon realm screen prefab to make a custom transition occur while this screen is removed.
	/// </summary>
	public TextRiser TextRiser { get { return _textRiser; } }
}
