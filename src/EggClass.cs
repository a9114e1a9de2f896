using UnityEngine;
using AssetBundles;
using lib.utils;
using UnityEngine.Events;
using lib.locale;
using System.Collections;
using System;

/// <summary>
/// A pond egg. A child blob gently wobbles in scale and position, and the centre sprite changes as
/// incubation or the hatching sequence progresses.
/// </summary>
public class EggClass : EasyMonoBehaviour
{
	public const float IN_POND_EGG_SCALE = 0.58f;

	public enum EggMode
	{
		UI = 0,
		GAME_INTRO_SEQUENCE,		// Only shows when starting the game for the first time on a device, and pond intro animations are turned on.
		HATCH_TO_FISH,				// Showing the Rings Gauge and Egg to Fish sequence (different from the GAME_INTRO_SEQUENCE)
		INCUBATING					// In INCUBATING mode the Rings Gauge is not used and instead we show a real time centrall dark patch in the centre
	}

	// Egg centers are swapped for different progressing states.
	private const int EGG_CENTER_STATUS_NORMAL = 1;
	private const int EGG_CENTER_STATUS_GLOW   = 2;
	private const int EGG_CENTER_STATUS_HATCH  = 3;

	// References
	public	 GameObject				Blob;	// inspector definitions stay as game objects
	private	 EasyMonoBehaviour		_blob;

	// Data variables
	private	 EggMode				_eggMode;

	// HatchNow variables
	GeneticsClass					_pendingHatchlingsGenetics	= null; // non-null when server reponds to Hatch now request
	EggDataClass					_eggData;
	bool							_hatchRequestPrepared		= false;// true once we have been commanded to hatch
	bool							_requestingRetry			= false;// true once we have shown the retry prompt
	float							_eggToFishAnimationTime		= 0;

	// Egg center
	static Sprite					_eggCenterNormal;
	static Sprite					_eggCenterGlow;
	static Sprite					_eggCenterHatch;
	Sprite							_lastCenter					= null;

	// Blob variables
	float							_targetX;
	float							_targetY;
	float							_sourceX;
	float							_sourceY;
	float							_elapsed;
	float							_duration;
	
	float							_pTargetX;
	float							_pTargetY;
	float							_pSourceX;
	float							_pSourceY;
	float							_pElapsed;
	float							_pDuration;

	/* The no-transform scale of this object (the egg) */
	float							_baseScaleX;
	float							_baseScaleY;

	int								_eggCollectionEventType;

	/// <summary>
	/// The centre sprites are static, so they load once for all eggs. The egg starts fully
	/// transparent.
	/// </summary>
	public void	Initialise( EggDataClass inEggData = null, EggMode inEggMode = EggMode.INCUBATING ) {

		// Cache graphics
		if( _eggCenterNormal == null )
		{
			_eggCenterNormal	= AssetBundleManager.LoadSprite("zkpond", "SymbolEggCenterNormal0000" );
		}
    
		if( _eggCenterGlow == null )
		{
			_eggCenterGlow = AssetBundleManager.LoadSprite("zkpond", "SymbolEggCenterGlow0000");
		}
    
		if( _eggCenterHatch == null )
		{
			_eggCenterHatch = AssetBundleManager.LoadSprite("zkpond", "SymbolEggCenterHatch0000");
		}

		_eggData	= inEggData;
		_eggMode	= inEggMode;
    
		// Set and cache base scale
		_baseScaleX	= scaleX;
		_baseScaleY	= scaleY;
		scaleX		= _baseScaleX;
		scaleY		= _baseScaleY;

		// Setup deformation
		UpdateEggCenterStatus( 0.0f );
		_targetX	= 1.0f;
		_targetY	= 1.0f;
		_sourceX	= 1.0f;
		_sourceY	= 1.0f;
		_elapsed	= 0;
		// A zero duration makes the first frame pick a random target straight away.
		_duration	= 0.0f;

		_pTargetX	= 0.0f;
		_pTargetY	= 0.0f;
		_pSourceX	= 0.0f;
		_pSourceY	= 0.0f;
		_pElapsed	= 0.0f;
		_pDuration	= 0.0f;

		// Setup blob object,
		// we will use transition to create the deformation of the shape as a whole
		// instead of deforming the sprite itself through a mesh
		_blob		=  Blob.AddComponent<EasyMonoBehaviour>();
		// Random starting rotation between 0 and 90 degrees.
		_blob.rotationRadians	= UnityEngine.Random.Range( 0.0f, (float)Math.PI / 2.0f );

		// Setup no alpha
		alpha		= 0.0f;
	}
    
    private void EggBlobEnterFrameHandler() {
        // The step is capped at Time.maximumDeltaTime so a long frame does not jump through the
        // morph.
        float elapsedTime = Mathf.Min(Time.maximumDeltaTime, Time.deltaTime);
        // Horizontal transition
        _elapsed += elapsedTime;
        if (_elapsed >= _duration) {
            _blob.scaleX = _targetX;
            _blob.scaleY = _targetY;
            _sourceX = _blob.scaleX;
            _sourceY = _blob.scaleY;
            _targetX = UnityEngine.Random.Range(0.89f, 1.11f);
            // Y mirrors X around 1: an X of 1.05 gives a Y of 0.95.
            _targetY = 2.0f - _targetX;
            _elapsed = 0;
            _duration = ( UnityEngine.Random.value * 2.0f ) + 2.0f; // Time for morph (2 ~ 4seconds, 2seconds offset)
        }
        else {
            _blob.scaleX = Common.Transition(_elapsed, _sourceX, _targetX, _duration, Common.Transitions.EASE_IN_OUT);
            _blob.scaleY = Common.Transition(_elapsed, _sourceY, _targetY, _duration, Common.Transitions.EASE_IN_OUT);
        }
        
        // Position transition
        _pElapsed += elapsedTime;
        if (_pElapsed >= _pDuration) {
            // Past our target/duration - just get as close to target as possible and flip other way
            _blob.x = _pTargetX;
            _blob.y = _pTargetY;
            _pSourceX = _blob.x;
            _pSourceY = _blob.y;

            // Small drift target within plus or minus 0.03 of the origin.
            _pTargetX = UnityEngine.Random.Range(-0.03f, 0.03f);
            _pTargetY = UnityEngine.Random.Range(-0.03f, 0.03f);
            _pElapsed = 0.0f;
            _pDuration = (UnityEngine.Random.value * 2.0f) + 2.0f; // Time for morph (2 ~ 4seconds, 2seconds offset)
        }
        else {
            _blob.x = Common.Transition(_pElapsed, _pSourceX, _pTargetX, _pDuration, Common.Transitions.EASE_IN_OUT);
            _blob.y = Common.Transition(_pElapsed, _pSourceY, _pTargetY, _pDuration, Common.Transitions.EASE_IN_OUT);
        }
    }

	/* Start a new running instance of this egg. */
	public void LaunchNewEgg( PondClass inPond, FishControlClass inParent1 = null, FishControlClass inParent2 = null ) {
		transform.SetParent( PondClass.Obj.GetHolder( PondClass.eHolder.OtherFish ).transform ) ;
		z	= 1.0f;

		inPond.Egg	= this;
		x			= inPond.PondCameraTarget.x;
		y			= inPond.PondCameraTarget.y;

		if ((inParent1 == null) || (inParent2 == null)) {
			// Move up in the pond to fit in when displaying the starter-egg & auto-egg
			y	-= 20;
		}

		if( _eggMode == EggClass.EggMode.GAME_INTRO_SEQUENCE || _eggMode == EggMode.HATCH_TO_FISH )
		{
			// Hide the HatchingAnimationCompleteFactor gauge if no animation is to be played
			PondClass.Obj.RingGauge.Value	= 0;
			PondClass.Obj.RingGauge.Show( FullScreenCircularGaugeClass.GaugeType.HATCHING );

			// Move the gauge to the egg position
			PondClass.Obj.RingGauge.FollowCamera	= false;
			PondClass.Obj.RingGauge.x				= x;
			PondClass.Obj.RingGauge.y				= y;
		}
	    
		StartCoroutine( FadeIn_internal() );
	}

	public GeneticsClass Genetics
	{
		get
		{
			return _pendingHatchlingsGenetics;
		}
	}

	public void FrameUpdate()
	{
		if( isActiveAndEnabled == false )
		{
			return;
		}

		EggBlobEnterFrameHandler();
		switch( _eggMode )
		{
			case EggMode.GAME_INTRO_SEQUENCE:
			case EggMode.HATCH_TO_FISH:
			{
				// Taking the smaller of unscaled and scaled delta means the sequence never runs
				// faster than real time, but still slows down with the time scale.
				EggToFishModeFrameUpdate( Mathf.Min( Time.unscaledDeltaTime, Time.deltaTime ) );
			}
			break;
			case EggMode.INCUBATING:
			{
				// INCUBATING reads _eggData, which Initialise allows to be null.
				UpdateEggCenterStatus( _eggData.PercentageOfIncubationComplete );
			}
			break;
		}
	}

	void EggToFishModeFrameUpdate( float inElapsedSeconds )
	{
		if( !PondClass.Paused )
		{
			// Time stops while the pond is paused, which includes while the retry alert is
			// showing.
			_eggToFishAnimationTime += inElapsedSeconds;
		}
		float		completionFactor	= HatchingAnimationCompleteFactor;
		UpdateEggCenterStatus( completionFactor );

		if( completionFactor >= 1.0f )
		{
			// The intro sequence finishes without server genetics. Otherwise finishing needs
			// genetics from Hatch, and happens only once.
			if( ( _hatchRequestPrepared == false && _pendingHatchlingsGenetics != null ) || _eggMode == EggMode.GAME_INTRO_SEQUENCE )
			{
				_hatchRequestPrepared = true;

				PondClass.Obj.CompleteEggToFishSequence();
			}
			else if ( _hatchRequestPrepared == false && _pendingHatchlingsGenetics == null && _requestingRetry == false )
			{
				/* The egg to fish sequence is complete. But we have not yet received the server's response.
				 * The Egg is resting in the pond in CENTERGLOW animation.  If we stay like this too long, tell the user that.
				 * Give him an option to retry (the server may not have recognized our connection.  */
				PondClass.Paused	= true;
				_requestingRetry	= true;

				ButtonSpecifier[] buttons	= new ButtonSpecifier[] { new ButtonSpecifier( Loc.T( "Retry", "IDS_RETRY" ), RetryEggHatchHandler, false ) };

				AlertManager.ShowAlert( Loc.T( "Cannot connect to game server. Please check your internet connection and retry.", "IDS_CONNECTION_RETRY" ),
											   Loc.T( "Connection failed", "IDS_CONNECTION_FAILED" ), AlertClass.Type.ALERT_INFO, buttons, null, false );
			}
		}
	}

	void RetryEggHatchHandler()
	{
		PondClass.Paused			= false;
		// Resetting the time to 0 replays the whole sequence, giving the server another chance to
		// answer.
		_eggToFishAnimationTime		= 0;
		_requestingRetry			= false;
	}
    
	void UpdateEggCenterStatus( float inCompletionFactor )
	{
		Sprite		eggCenterSprite		= null;

		// Normal
		if( inCompletionFactor < 0.75f )
		{
			eggCenterSprite		= _eggCenterNormal;
		}
		// Gloss
		else if( inCompletionFactor < 0.95f )
		{
			eggCenterSprite		= _eggCenterGlow;
		}
		// Hatch
		else
		{
			eggCenterSprite		= _eggCenterHatch;
		}
		// The sprite is only reassigned when the stage actually changes.
		if( eggCenterSprite == _lastCenter )
		{
			return;
		}

		// Set the sprite only if there is a material change
		_lastCenter				= eggCenterSprite;
		SourceSprite			= eggCenterSprite;
	}

	public void Hatch( GeneticsClass inGenetics )
	{
		_pendingHatchlingsGenetics	= inGenetics;
	}

	public float HatchingAnimationCompleteFactor
	{
		get
		{
			// Toggle between showing an animation in the pond (with PondFishControl replacement), or just showing the Egg is still hatching on screen
			return _eggToFishAnimationTime / ( (PondClass.Obj.Fish == null) ? 10 : 8 );
		}
	}

	public int Id
	{
		get
		{
			return _eggData.Egid;
		}
	}

	public EggDataClass Data
	{
		get
		{
			return _eggData;
		}
	}

	public EggMode Mode
	{
		get
		{
			return _eggMode;
		}
	}

	public int EggCollectionEventType
	{
		get
		{
			return _eggCollectionEventType;
		}
		set
		{
			_eggCollectionEventType		= value;
		}
	}

	public	void	FadeToDestroy() {
		StartCoroutine( FadeToDestroy_internal() );
	}

	public override float alpha
	{
		get
		{
			return base.alpha;
		}

		// The blob fades together with the egg.
		set
		{
			base.alpha					= value;
			_blob.alpha					= value;
		}
	}

	private IEnumerator FadeToDestroy_internal() {
		float start	= Time.time;
		float now	= start;
		float duration = 0.5f;
		// Half-second fade driven by Time.time, so it follows the scaled game time.
		while( now - start < duration ) {
			yield return 0;
			now		= Time.time;
			float t = ( now - start ) / duration;
			alpha = 1 - t;
		}
		// This will just throw the particle effect out of the pond holder and the destroy timer will clear it.
		transform.SetParent( null );
	}

	private IEnumerator FadeIn_internal() {
		float start	= Time.time;
		float now	= start;
		float duration = 0.5f;
		while( now - start < duration ) {
			yield return 0;
			now		= Time.time;
			float t = ( now - start ) / duration;
			alpha = t;
		}
	}
}
