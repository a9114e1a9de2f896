using UnityEngine;
using UnityEngine.UI;
using AssetBundles;
using lib;
using lib.utils;

/// <summary>
/// Drives the gem crafting button. Whenever the current fish's genetics raise PREY_EATEN, an energy
/// ball flies from the fish to the button and the button pulses. It also handles the button's
/// visibility and an offline symbol.
/// </summary>
public class GemCraftingButtonControllerClass : MonoBehaviour
{
	private const float GEM_BUTTON_POND_SCREEN_OFFSET_X = 12.0f;
	private const float GEM_BUTTON_POND_SCREEN_OFFSET_Y = 12.0f;
	private const float GEM_BUTTON_WIDTH = 66.0f;
	private const float GEM_BUTTON_HEIGHT = 66.0f;
	
	private PondClass _screenPond;
	private PopupLevelUnlockClass _popupGemCraftingScreen;
	
	private Image _gemButtonImage;
	
	private GeneticsClass _currentFishGenetics;
	
	private Button _gemButton;
	private EasyMonoBehaviour _easyButton;
	
	// Recycle the energyball objects to reduce memory impact
	private Pool<EasyMonoBehaviour> _energyBallPool;
	private Vector3 _zero;
	private Vector3 _temp;
	
	// Button pulse tween data
	private Tween _gemButtonScaleTween;
	
	bool _gameplayVisible;
	bool _uiVisible;
	
	// Gem flags
	private bool _gemsNeedToBeCraftedSoPulsateTheGemButtonContinuously;
	private bool _showingOfflineSymbol;
	private GameObject _offlineSymbol;

	public void Initialise(PondClass inScreenPond)
	{
		_screenPond = inScreenPond;
		// Assigning through the setter is what subscribes GemPreyEaten to this fish's genetics.
		CurrentFish = _screenPond.Fish;
		
		// Initialise all data
		_energyBallPool = new Pool<EasyMonoBehaviour>();
		_zero = new Vector3();
		_gemButton = gameObject.GetComponent<Button>();
		_easyButton = gameObject.GetComponent<EasyMonoBehaviour>();
		
		// Create easybutton if it doesnt exist
		if(_easyButton == null)
		{
			_easyButton = gameObject.AddComponent<EasyMonoBehaviour>();
		}
		
		// Craft screen data handlers
		_popupGemCraftingScreen = GameController.Obj.GetPopup<PopupLevelUnlockClass>();
		
		_gemButtonImage = _gemButton.gameObject.GetComponent<Image>();
		
	}
	
	public FishControlClass CurrentFish
	{
		set
		{
			// Null and the already-held genetics are ignored, so assigning the same fish twice
			// never subscribes the handler twice.
			if(value != null && value.Genetics != _currentFishGenetics)
			{
				if(_currentFishGenetics != null)
				{
					// Remove event handlers
					_currentFishGenetics.Gems.PREY_EATEN -= GemPreyEaten;
					_currentFishGenetics = null;
				}
				
				if(value != null && value.Genetics != null)
				{
					_currentFishGenetics = value.Genetics;
					
					// Add new event handlers
					_currentFishGenetics.Gems.PREY_EATEN += GemPreyEaten;
				}
			}
		}
	}
	
	// Called from button when clicked
	public void GemButtonTriggered()
	{
		// Tell game controller we want to open the gem screen
		PondClass.Obj.GemButtonTriggered();
		
		// Show the window
		_popupGemCraftingScreen.Show();
		
		// Play sound
		AudioClass.Play("Zen_UI_Gem");
		
		// Stop pulsating if we want to
		ResetButtonPulsing();
	}
	
	// Add to bars
	private void GemPreyEaten(System.Object sender, System.EventArgs e)
	{
		PlayGemPreyEatenEffect();
	}
	
	private void PlayGemPreyEatenEffect()
	{
		// Get an energyball from the pool, only create one if all are active
		EasyMonoBehaviour energyBall = _energyBallPool.Get();
		
		// The pool returned nothing, so a new ball is created. After release it is reused rather
		// than rebuilt.
		if(energyBall == null)
		{
			// Create a new simple image that is moved to the next position
			energyBall = new GameObject().AddComponent<EasyMonoBehaviour>();
			energyBall.gameObject.name = "PreyEatenEnergyBall";
			
			Image image = energyBall.gameObject.AddComponent<UnityEngine.UI.Image>();
			image.sprite = AssetBundleManager.LoadSprite("zkassets", "energyBall");
			
			// Adjust scale
			energyBall.transform.SetParent(ScreenPondClass.Obj.transform);
			energyBall.scaleXY = 0.5f;
			
			// Add to new pool
			_energyBallPool.Add(energyBall);
		}
		
		// Enable and set up new energy ball position
		energyBall.gameObject.SetActive(true);
		
		// Temp vector to nest in local space
		_temp = _screenPond.Fish.transform.TransformPoint(_zero);
		
		// Compensate for camera position
		var manBoi = Camera.main.transform;
		// The camera's offset is taken off so the fish's world point matches screen space before
		// it is converted into the screen pond's local space.
		_temp.x -= manBoi.localPosition.x;
		_temp.y -= manBoi.localPosition.y;

		// Nest vector
		_temp = ScreenPondClass.Obj.transform.InverseTransformPoint(_temp);
				
		// Set start position (fish)
		energyBall.SetXY(_temp.x, _temp.y);
		
		// Animate to the button on X
		Tween tween = new Tween(energyBall, 1.0f, Common.Transitions.LINEAR, true);
		// X moves linearly while Y eases in, so the ball follows a curve. Only this tween has
		// OnComplete; both last one second, so it fires as the ball arrives.
		tween.moveX(GemCraftingButton.transform.localPosition.x);
		tween.OnComplete += OnPlayGemPreyEatenEffectComplete;
		tween.Activate();
		
		// Animate to the button on Y, easing in
		Tween tween2 = new Tween(energyBall, 1.0f, Common.Transitions.EASE_IN, true);
		tween2.moveY(GemCraftingButton.transform.localPosition.y);
		tween2.Activate();
	}
	
	/// <summary>
	/// The sender is the X tween and its Target is the ball. Afterwards the button pulses forever
	/// (0) while gems need crafting, otherwise once (1).
	/// </summary>
	private void OnPlayGemPreyEatenEffectComplete(System.Object sender, System.EventArgs e)
	{
		Tween tween = (Tween)sender;
		
		EasyMonoBehaviour energyBall = tween.Target; 
		// The ball is hidden before release so it stays invisible in the pool until Get hands it
		// out again.
		energyBall.gameObject.SetActive(false);
		
		// Release it back into the pool
		_energyBallPool.Release(energyBall);
		
		// Pulsate the button when we collect the gem
		PulsateGemCraftingButton(_gemsNeedToBeCraftedSoPulsateTheGemButtonContinuously? 0 : 1);
	}
	
	/// <summary>
	/// 0 is passed for continuous pulsing while gems need crafting; 1 gives a single bounce.
	/// </summary>
	private void PulsateGemCraftingButton(int inRepeatCount = 1)
	{
		// Tween up and down
		if(_gemButton != null) // _gemButton is destroyed when we go to the config screen etc.
		{
			// Kill any old tweens
			if(_gemButtonScaleTween != null)
			{
				// The previous tween is stopped first so two tweens never drive the button's scale
				// at once.
				_gemButtonScaleTween.Deactivate();
				_gemButtonScaleTween = null;
			}
			
			// Bounce back down over half a second, repeating after a two second delay
			_gemButtonScaleTween = new Tween(_easyButton, 0.5f, Common.Transitions.EASE_OUT_BOUNCE, true);
			_gemButtonScaleTween.repeatDelay = 2.0f;
			
			// The scale jumps to 1.25 and the tween bounces it back to 1.0 over 0.5 s.
			_easyButton.scaleX = 1.25f;
			_easyButton.scaleY = 1.25f;
			_gemButtonScaleTween.scaleTo(1.0f);
			_gemButtonScaleTween.repeatCount = inRepeatCount; // No repeat if repeat count is set to 1
			
			// Start tween
			_gemButtonScaleTween.Activate();
		}
	}

	/// <summary>
	/// A bounce already in progress is allowed to finish with its repeat count set to 1, instead of
	/// snapping. A tween that has not started yet is stopped and the scale restored to 1.0.
	/// </summary>
	public void ResetButtonPulsing()
	{
		// Kill pulsating tweens once we craft a gem
		if(_gemButtonScaleTween != null && !_gemButtonScaleTween.isComplete)
		{
			// If we are already pulsating, just reduce the repeat count to 1
			if(_gemButtonScaleTween.currentTime > 0.0f)
			{
				_gemButtonScaleTween.repeatCount = 1;
			}
			else
			{
				_gemButtonScaleTween.Deactivate();
				_easyButton.scaleXY = 1.0f;
			}
		}
	}
	
	public bool GemsNeedToBeCrafted
	{
		set
		{
			// Only a change acts, so setting true again does not restart the pulse.
			if(value != _gemsNeedToBeCraftedSoPulsateTheGemButtonContinuously)
			{
				_gemsNeedToBeCraftedSoPulsateTheGemButtonContinuously = value;
				if(_gemsNeedToBeCraftedSoPulsateTheGemButtonContinuously)
				{
					PulsateGemCraftingButton(0);
				}
				else
				{
					ResetButtonPulsing();
				}
			}
		}
	}
	
	// Public interface	
	public Button GemCraftingButton
	{
		get
		{
			return _gemButton;
		}
	}

	public bool GameplayVisible
	{
		set 
		{ 
			_gameplayVisible = value;			
			// The image shows only while both the UI and the gameplay are visible.
			_gemButtonImage.enabled = _uiVisible && _gameplayVisible;
			
			// Any change to gameplay visibility hides the offline symbol.
			if (ShowingOfflineSymbol)
			{
				ShowingOfflineSymbol = false;	
			}
		}
	}
	
	public bool UiVisible
	{
		set 
		{ 
			_uiVisible = value;
			_gemButtonImage.enabled = _uiVisible && _gameplayVisible;
		}
	}
	
	public bool ShowingOfflineSymbol
	{
		get { return _showingOfflineSymbol; }
		set
		{
			// This also passes when true is requested but no symbol object exists, so the symbol
			// is built even if the flag already reads true.
			if (_showingOfflineSymbol != value || (_offlineSymbol == null && value == true))
			{
				_showingOfflineSymbol = value;

				if (_showingOfflineSymbol && _offlineSymbol == null)
				{
					_offlineSymbol = new GameObject();
					EasyMonoBehaviour easyOfflineSymbol = _offlineSymbol.AddComponent<EasyMonoBehaviour>();
					// The symbol becomes a sibling of the button at the button's position, so it
					// overlays the button.
					easyOfflineSymbol.transform.SetParent(_easyButton.transform.parent);
					easyOfflineSymbol.SetXY(_easyButton.x, _easyButton.y);
					Image image = _offlineSymbol.AddComponent<Image>();
					image.sprite = AssetBundleManager.LoadSprite("zkassets", "wifi-off");
					
					easyOfflineSymbol.scaleXY = 0.5f;
					easyOfflineSymbol.alpha = 0.3f;
				}
				
				_offlineSymbol.SetActive(_showingOfflineSymbol);
			}
		}
	}
}
