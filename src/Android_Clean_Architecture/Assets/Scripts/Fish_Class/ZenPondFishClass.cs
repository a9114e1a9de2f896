/*
 * Drives one pond fish that wanders between random target points: inside the camera view normally,
 * and beyond the view edges while the touch handler is in edit mode, when speed and turn-rate
 * effects are added. Initialise subscribes to the touch handler's edit start and cancel events,
 * and DestroySelf removes those subscriptions. Refresh respawns the fish outside view and chooses
 * a mode. RemoteFrameUpdate then moves it each frame, retargets it and snaps it back when it
 * strays. Shared state is _targetPoint and _fishWanderInView. Every reposition pauses boost
 * particle emission until a later frame.
 */
using UnityEngine;
using lib.utils;
public class ZenPondFishClass : FishControlClass
{
	public const float Z_SPACING = 0.3f ;
	const float SNAP_TIME_INTERVAL = 1.0f ;
	const float OUT_OF_RANGE_DISTANCE = 100.0f ;
	const float SNAP_DISTANCE_OFFSET = 60.0f ;
	const float DISTANCE_BEFORE_CHANGING_TARGET = 15.0f ;
	const int FRAME_COUNT_TO_EMIT_PARTICLES = 1 ;
	/// <summary>
	/// Selects which point generator RemoteFrameUpdate uses whenever it picks a new target.
	/// </summary>
	private bool _fishWanderInView = true ;
	/// <summary>
	/// Time budget before the current target is abandoned. Each new target resets it to distance /
	/// (0.7 × speed); for example, 140 units at speed 20 gives 140 / 14 = 10 seconds.
	/// </summary>
	private float _timeToNextPoint = 10.0f ;

	private PreyRawAttributesClass _speedEffect ;
	private PreyRawAttributesClass _agilityEffect ;

	private Vec2 _targetPoint ;
	private bool _hasInit ;
	private float _timeTakenToGetToPoint ;
	private float _lastTimeSnapTriggered ;
	private ParticleSystem.MainModule _speedParticleModule ;
	private ParticleSystem.MainModule _speedGlowModule ;
	private ParticleSystem.MainModule _agilityParticleModule ;
	private ParticleSystem.MainModule _agilityParticleModule2 ;
	private ParticleSystem.ShapeModule _speedParticleShape ;
	private ParticleSystem.ShapeModule _agilityParticleShape ;
	private ParticleSystem.ShapeModule _agilityParticleShape2 ;
	private ParticleSystem.EmissionModule _speedParticleEmission ;
	private ParticleSystem.EmissionModule _speedGlowEmission ;
	private ParticleSystem.EmissionModule _agilityParticleEmission ;
	private ParticleSystem.EmissionModule _agilityParticleEmission2 ;
	private float _initialSpeedGlowSize ;
	private float _initialSpeedParticleSize ;
	private float _initialSpeedParticleEmitterRadius ;
	private float _initialAgilityParticleSize ;
	private float _initialAgilityParticleEmitterRadius ;
	/// <summary>
	/// Frame on which boost emission is switched back on; null when nothing is pending.
	/// </summary>
	private int? _frameToEmitParticles ;
	public void SetInvisible()
	{
		this.alpha = 0.0f ;
	}
	public void DestroySelf()
	{
		ZenPondTouchHandlerClass.OnStartEditEvent -= ToggleFishToWanderOutsideView ;
        ZenPondTouchHandlerClass.OnCancelEditEvent -= EditModeStoppedHandler ;
		GameObject.Destroy( this.gameObject ) ;
	}
	public override void Initialise( GeneticsClass inGenetics , float inX , float inY , float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0.0f )
	{
		// Guards the event subscriptions and effect creation so repeated Initialise calls don't
		// add duplicate handlers; base.Initialise still runs on every call.
		if( !_hasInit )
		{
			_hasInit = true ;
			_targetPoint = new Vec2( 0.0f , 0.0f ) ;
			_animation = this.gameObject.GetComponent<FishAnimationClass>() ;
			var T1 = _animation.speedParticle.GetComponent<ParticleSystem>() ;
			_speedParticleModule = T1.main ;
			_speedParticleShape = T1.shape ;
			_speedParticleEmission = T1.emission ;
			_initialSpeedParticleSize = _speedParticleModule.startSizeMultiplier ;
			_initialSpeedParticleEmitterRadius = _speedParticleShape.radius ;
			var T2 = _animation.speedGlow.GetComponent<ParticleSystem>() ;
			_speedGlowModule = T2.main ;
			_speedGlowEmission = T2.emission ;
			_initialSpeedGlowSize = _speedGlowModule.startSizeMultiplier ;
			var T3 = _animation.agilityParticle.GetComponent<ParticleSystem>() ;
			_agilityParticleModule = T3.main ;
			_agilityParticleShape = T3.shape ;
			_agilityParticleEmission = T3.emission ;
			var T4 = _animation.agilityParticle2.GetComponent<ParticleSystem>() ;
			_agilityParticleModule2 = T4.main ;
			_agilityParticleShape2 = T4.shape ;
			_agilityParticleEmission2 = T4.emission ;
			_initialAgilityParticleSize = _agilityParticleModule.startSizeMultiplier ;
			_initialAgilityParticleEmitterRadius = _agilityParticleShape.radius ;
			// One random value in the 20–40 range feeds both effects, so the speed and turn-rate
			// additions are always equal for a fish.
			float rand = Random.Range( 20.0f , 40.0f ) ;
			// These two instances are built once and reused, and AddBoost and RemoveBoost always
			// pass these same objects.
			_speedEffect = new PreyRawAttributesClass() ;
			_speedEffect.speed_normal_add = rand ;
			_speedEffect.expiry = 0 ;
			_speedEffect.unique_id = 1 ;
			_agilityEffect = new PreyRawAttributesClass() ;
			_agilityEffect.turn_rate_add = rand ;
			_agilityEffect.expiry = 0 ;
			_agilityEffect.unique_id = 2 ;
            ZenPondTouchHandlerClass.OnStartEditEvent += this.ToggleFishToWanderOutsideView ;
            ZenPondTouchHandlerClass.OnCancelEditEvent += this.EditModeStoppedHandler ;
		}
		base.Initialise( inGenetics , inX , inY ) ;
	}
	private void SetStartingPositionAngleAndMakeVisible()
	{
		Vec2 T1 = GetNewPointOutsideView() ;
		// Faces the fish from its spawn point toward the world origin, not toward the camera.
		AngleInRadians = Mathf.Atan2( - T1.y , - T1.x ) ;
		RepositionFishTo( T1 ) ;
		this.alpha = 1.0f ;
	}
	protected override void Refresh()
	{
		base.Refresh() ;
		var hasSpeedBoost = _genetics.GetBoostSeconds( 1 ) != 0 ;
		// Acts only when the active state changes, so the speed particle sizes are rescaled by
		// _levelScale each time they switch on.
		if( _animation.speedParticle.activeSelf != hasSpeedBoost )
		{
			_animation.speedParticle.SetActive( hasSpeedBoost ) ;
			_animation.speedGlow.SetActive( hasSpeedBoost ) ;
			if( hasSpeedBoost )
			{
				_speedParticleModule.startSizeMultiplier = _levelScale * _initialSpeedParticleSize ;
				_speedParticleShape.radius = _levelScale * _initialSpeedParticleEmitterRadius ;
				_speedGlowModule.startSizeMultiplier = _levelScale * _initialSpeedGlowSize ;
			}
		}
		if( _genetics.GetBoostSeconds( 0 ) > 0 )
		{
			_agilityParticleModule.startSize = _levelScale * _initialAgilityParticleSize ;
			_agilityParticleModule2.startSize = _levelScale * _initialAgilityParticleSize ;
			_agilityParticleShape.radius = _levelScale * _initialAgilityParticleEmitterRadius ;
			_agilityParticleShape2.radius = _levelScale * _initialAgilityParticleEmitterRadius ;
		}
		// Every Refresh respawns the fish outside the view before the current editing state
		// decides whether it swims in or stays out.
		SetStartingPositionAngleAndMakeVisible() ;
		if( ZenPondTouchHandlerClass.IsEditing )
		{
			ToggleFishToWanderOutsideView() ;
		}
		else
		{
			ToggleFishToWanderInView() ;
		}
	}
    private void EditModeStoppedHandler()
    {
		ToggleFishToWanderInView() ;
		// Alpha is not 1 after the fish was hidden for leaving the screen in edit mode, so it is
		// respawned outside the view and swims back in.
		if( this.alpha != 1.0f )
		{
			SetStartingPositionAngleAndMakeVisible() ;
		}
    }
    private void ToggleFishToWanderInView()
    {
		RemoveBoost() ;
        _fishWanderInView = true ;
        _targetPoint = GetNewPointWithinView() ;
    }
    private void ToggleFishToWanderOutsideView()
    {
		AddBoost() ;
        _fishWanderInView = false ;
        _targetPoint = GetNewPointOutsideView() ;
    }
    public override void RemoteFrameUpdate( float inElapsedSeconds , int inCurrentUpdateTick , Vec2 inControlTarget = null , bool inForceFlowMode = false , float inTargetSpeed = - 1.0f )
    {
        // A hidden fish (alpha 0) skips all movement, steering and animation until Refresh or the
        // edit-cancel handler makes it visible again.
        if( this.isActiveAndEnabled && this.alpha != 0.0f )
        {
			// Ends the emission pause set by RepositionFishTo.
			if( _frameToEmitParticles.HasValue && Time.frameCount >= _frameToEmitParticles )
			{
				_frameToEmitParticles = null ;
				SetBoostEmissionTo( true ) ;
			}
            // A negative target speed, including the default of -1, means the fish moves at
            // EffectiveMaxSpeed.
            if( inTargetSpeed < 0.0f )
            {
                inTargetSpeed = this.EffectiveMaxSpeed ;
            }
            _speed = inTargetSpeed ;
            _timeTakenToGetToPoint += inElapsedSeconds ;
            // A new target is chosen once the fish is within 15 units of it or has exceeded its
            // time budget.
            if( Vec2.Distance( Position , _targetPoint ) < DISTANCE_BEFORE_CHANGING_TARGET || _timeTakenToGetToPoint > _timeToNextPoint )
            {
                _timeTakenToGetToPoint = 0.0f ;
                if( _fishWanderInView )
                {
                    _targetPoint = GetNewPointWithinView() ;
                }
                else
                {
                    _targetPoint = GetNewPointOutsideView() ;
                }
                _timeToNextPoint = Vec2.Distance( Position , _targetPoint ) / ( _speed * 0.7f ) ;
            }
            if( _fishWanderInView )
            {
                // The off-screen check runs at most about once per second, not every frame.
                _lastTimeSnapTriggered += inElapsedSeconds ;
                if( _lastTimeSnapTriggered > SNAP_TIME_INTERVAL )
                {
                    _lastTimeSnapTriggered = 0.0f ;
                    Vector2 screenSize = DeviceDetailsClass.Obj.ScreenSizeInWorldUnits ;
                    Vector2 cameraPos = Camera.main.transform.position ;
                    float xDifference = this.x - cameraPos.x ;
                    float yDifference = this.y - cameraPos.y ;
                    // Snaps a fish that strayed more than screen size + 100 units away back to
                    // screen size + 60 on the same side. For example, with screen width 200,
                    // camera x 0 and fish x -350, |-350| > 300 gives a new x of -260, and y is
                    // random on the fish's current vertical side.
                    if( Mathf.Abs( xDifference ) > screenSize.x + OUT_OF_RANGE_DISTANCE )
                    {
                        RepositionFishTo( ( xDifference > 0 ? 1 : - 1 ) * ( screenSize.x + SNAP_DISTANCE_OFFSET ) + cameraPos.x , ( yDifference > 0 ? 1 : - 1 ) * Random.Range( 0.0f , screenSize.y + SNAP_DISTANCE_OFFSET ) + cameraPos.y ) ;
                        _targetPoint = GetNewPointWithinView() ;
                    }
                    else if( Mathf.Abs( yDifference ) > screenSize.y + OUT_OF_RANGE_DISTANCE )
                    {
                        RepositionFishTo( ( xDifference > 0 ? 1 : - 1 ) * Random.Range( 0.0f , screenSize.x + SNAP_DISTANCE_OFFSET ) + cameraPos.x , ( yDifference > 0 ? 1 : - 1 ) * ( screenSize.y + SNAP_DISTANCE_OFFSET ) + cameraPos.y ) ;
                        _targetPoint = GetNewPointWithinView() ;
                    }
                }
            }
            else if( !_meshRenderer.isVisible )
            {
                this.alpha = 0.0f ;
				SetBoostEmissionTo( false ) ;
            }
            // Moves along the normalised steer vector at _speed before ControlUpdate steers toward
            // the current target.
            _v.Set( this.SteerVector.x , this.SteerVector.y ).Normalize() ;
            _v.Set( _v.x * _speed , _v.y * _speed ) ;
            this.x += _v.x * inElapsedSeconds ;
            this.y += _v.y * inElapsedSeconds ;
            ControlUpdate( inElapsedSeconds , false , _targetPoint ) ;
            _animation.UpdateAnimation( inElapsedSeconds , inCurrentUpdateTick , this._speed , _steerAngle ) ;
        }
    }
	private void RepositionFishTo( Vec2 inVector )
	{
		RepositionFishTo( inVector.x , inVector.y ) ;
	}
	private void RepositionFishTo( float inX , float inY )
	{
		// Note that LevelScale is handled a LOCAL scale (on this Transform)'s x,y,z, so it doesn't need handling
		x = inX ;
		y = inY ;
		// Stop emitting until the next frame so particles don't trail from the old position
		SetBoostEmissionTo( false ) ;
		// With a count of 1, emission resumes on the next frame.
		_frameToEmitParticles = Time.frameCount + FRAME_COUNT_TO_EMIT_PARTICLES ;
	}
	private void SetBoostEmissionTo( bool inAllowed )
	{
		_agilityParticleEmission.enabled = inAllowed ;
		_agilityParticleEmission2.enabled = inAllowed ;
		_speedGlowEmission.enabled = inAllowed ;
		_speedParticleEmission.enabled = inAllowed ;
	}
	private void AddBoost()
	{
		// Adds the pair only when the effect list is empty, so calling it twice never stacks them.
		// Any other effect already present also blocks the add.
		if( _effects.Empty )
		{
			_effects.AddEffect( _speedEffect ) ;
			_effects.AddEffect( _agilityEffect ) ;
		}
	}
	private void RemoveBoost()
	{
		// Runs whenever any effect is present, not only when these two were added.
		if( !_effects.Empty )
		{
			_effects.RemoveEffect( _speedEffect ) ;
			_effects.RemoveEffect( _agilityEffect ) ;
		}
	}
    private Vec2 GetNewPointOutsideView()
    {
        Vector2 size = DeviceDetailsClass.Obj.ScreenSizeInWorldUnits ;
        float xLimit = OUT_OF_RANGE_DISTANCE + size.x ;
        float yLimit = OUT_OF_RANGE_DISTANCE + size.y ;
        // index is 0–3. Indexes 0 and 3 get sign -1, and 1 and 2 get +1. Even indexes pin x to the
        // left (0) or right (2) limit with a random y. Odd indexes pin y to the top (1) or bottom
        // (3) limit with a random x.
        int index = Random.Range( 0 , 100 ) % 4 ;
        int sign = index % 3 == 0 ? - 1 : 1 ;
        Vec2 v = new Vec2( 0.0f , 0.0f ) ;
        // Limits are screen size + 100 from the camera, so the point lies just past the
        // out-of-range distance used by the snap check.
        v.x = index % 2 == 0 ? sign * xLimit : Random.Range( - xLimit , xLimit ) ;
        v.y = index % 2 != 0 ? sign * yLimit : Random.Range( - yLimit , yLimit ) ;
        Vector2 pos = Camera.main.transform.position ;
        v.x += pos.x ;
        v.y += pos.y ;
        return v ;
    }
    private Vec2 GetNewPointWithinView()
    {
        Vector2 size = DeviceDetailsClass.Obj.ScreenSizeInWorldUnits ;
        // Keeps targets within 90% of the screen size from the camera.
        size.x *= 0.9f ;
        size.y *= 0.9f ;
        Vec2 v = new Vec2( 0.0f , 0.0f ) ;
        Vector2 pos = Camera.main.transform.position ;
        float l = - size.y ;
        float u = size.y ;
        // Chooses the vertical half opposite the current target. A target above the camera yields
        // y in [-size.y, -50], otherwise in [50, size.y], so the fish crosses the view.
        if( _targetPoint.y - pos.y > 0 )
        {
            u = -50.0f ;
        }
        else
        {
            l = 50.0f ;
        }
        // Up to 10 tries for a point inside the pond radius. The radius is tested from the world
        // origin, not the camera. After the first miss, the y band widens to the full height.
        int tryCount = 10 ;
        int i = 0 ;
        for( i = 0 ; i < tryCount ; i++ )
        {
            v.x = Random.Range( - size.x , size.x ) + pos.x ;
            v.y = Random.Range( l , u ) + pos.y ;
            if( v.lengthSquared < ZenPondClass.CurrentWorldRadiusSquared )
            {
                break ;
            }
            if( i == 0 )
            {
                l = - size.y ;
                u = size.y ;
            }
        }
        // When all tries fail, the camera position itself becomes the target.
        if( i >= tryCount )
        {
            v.x = pos.x ;
            v.y = pos.y ;
        }
        return v ;
    }
}
