/*
 * Prey that weaves sideways as it swims and periodically teleports away from the player fish. On
 * active prey, UpdateStatus runs the wave steering and a three-phase teleport cycle before the
 * base status logic. After a cooldown, status 1 or 2 starts a charge during which turning is
 * frozen. The prey then vanishes, unstickable and inedible, and after a delay reappears at a
 * random spot away from the fish. Wave and timing settings are static and are read once from the
 * first instance's JSON.
 */
using lib.utils;
using SimpleJSON;
using UnityEngine;

public class PreyTeleportClass : PreyBaseClass
{
    #region animation
    [SerializeField]
    private Animator _animator;
    /// <summary>
    /// Trigger names are hashed once and shared by all instances.
    /// </summary>
    private static int _disappearAnimTrigger = Animator.StringToHash("disappear");
    private static int _appearAnimTrigger = Animator.StringToHash("appear");
    private static int _chargeAnimTrigger = Animator.StringToHash("charge");
    #endregion

    #region particles
    [SerializeField]
    private ParticleSystem teleportTrailParticleSys;
    [SerializeField]
    private ParticleSystem teleportChargingLoopParticleSys;
    [SerializeField]
    private ParticleSystem teleportDisappearanceParticleSys;
    [SerializeField]
    private ParticleSystem teleportReappearanceParticleSys;
    #endregion

    #region teleportation fields
    /// <summary>
    /// Divisors of the fish-to-screen-edge distance: 2 sets how near the fish a teleport may land,
    /// 5 how near the screen edge.
    /// </summary>
    private static readonly float _multiplierForMinDistFromFish= 2f;
    private static readonly float _multiplierForMaxDistFromFish = 5f;
    #endregion

    private float _timerForWaveMotion = 0f;

    #region teleportationBehaviour fields
    private static float _waveMotionFrequency= 1f;
    private static float _waveMotionAmplitude = 0.1f;
    /// <summary>
    /// Wave period in seconds, 2π over the frequency; the wave timer wraps at it, so frequency 2
    /// gives π.
    /// </summary>
    private static float _PITimesTwo;

    private static float _teleportCooldownDuration = 5f;
    private static float _teleportCastDuration = 1f;
    private static float _teleportReappearanceDuration = 0.5f;

    private float _timerForTeleportCooldown = 0f;
    private float _timerForTeleportCharging = 0f;
    private float _timerForTeleportReappearanceDelay = 0f;

    private bool _isTeleporting = false;
    private bool _isChargingTeleport = false;
    #endregion

    /// <summary>
    /// Saved when charging starts and restored on reappearing.
    /// </summary>
    private float _originalTurnRate;

    #region alltimeclass
    /// <summary>
    /// Guards the one-time load of the static settings; later instances' JSON values are ignored
    /// for them.
    /// </summary>
    private static bool isStaticClassMembersInitialised = false;
    #endregion

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);

        scaleX = scaleY = 0.5f;

        _ableToChangeDirectionInDanger = false;

        _timerForWaveMotion = 0;

        // Falls back to an Animator on this object when none was assigned in the inspector.
        if(_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if(!isStaticClassMembersInitialised)
        {
            isStaticClassMembersInitialised = true;

            _waveMotionAmplitude = inData["wave_motion_amplitude"].AsFloat;
            _waveMotionFrequency = inData["wave_motion_frequency"].AsFloat;
            _PITimesTwo = 2 * Mathf.PI / _waveMotionFrequency;

            _teleportCooldownDuration = inData["teleport_cooldown_duration"].AsFloat;
            _teleportCastDuration = inData["teleport_cast_duration"].AsFloat;
            _teleportReappearanceDuration = inData["teleport_reappearance_duration"].AsFloat;
        }
    }

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        InitialBehavior(5.24646f);
    }

    protected override void UpdateStatus(float inElapsedSeconds)
    {        
        // Wave and teleport logic run only on an active object; the base status update runs either
        // way.
        if(gameObject.activeSelf)
        {
            CurveMovementBehaviour(inElapsedSeconds);
            TeleportBehaviour(inElapsedSeconds);
        }
        base.UpdateStatus(inElapsedSeconds);
    }

    /// <summary>
    /// Exactly one phase runs per call: charging, hidden or cooldown. Each timer counts down while
    /// positive, and its phase ends on the first call that finds it at or below zero. So a 1-second
    /// cast at 0.25-second steps switches on the fifth call.
    /// </summary>
    private void TeleportBehaviour(float inElapsedSeconds)
    {
        //the phase after teleportation started but not yet end
        if (_isChargingTeleport)
        {
            if (_timerForTeleportCharging > 0)
            {
                _timerForTeleportCharging -= inElapsedSeconds;
            }
            else
            {
                _isChargingTeleport = false;
                _isTeleporting = true;
                _timerForTeleportReappearanceDelay = _teleportReappearanceDuration;

                SetTeleportBehaviour();
            }
        }
        
        //the phase in which this teleporter is actually not appearing on the stage
        else if (_isTeleporting)
        {
           if(_timerForTeleportReappearanceDelay > 0)
           {
                _timerForTeleportReappearanceDelay -= inElapsedSeconds;
           }
           else
           {
                _isTeleporting = false;
                _isChargingTeleport = false;

                //actual teleportation done here
                Vec2 newLocation = GetTeleportLocation(_multiplierForMinDistFromFish, _multiplierForMaxDistFromFish);
                SetPosition(newLocation.x, newLocation.y);
                
                _timerForTeleportCooldown = _teleportCooldownDuration;

                SetPostTeleportBehaviour();
           }
        }

        //finally, adjust cooldown timer if it's not casting teleporting currently
        else if(!_isChargingTeleport && !_isTeleporting)
        {
            if (_timerForTeleportCooldown > 0)
            {
                _timerForTeleportCooldown -= inElapsedSeconds;
            }
            //once cooldown ended, check the distance again to make sure it's close enough before teleporting
            else if(_status == 2 || _status == 1)
            {
                _isChargingTeleport = true;
                _timerForTeleportCharging = _teleportCastDuration;

                SetChargingTeleportBehaviour();
            }
        }
    }

    /// <summary>
    /// Cross(back, v) is (v.y, -v.x), perpendicular to the velocity and of the same length. Scaled
    /// by the sine and the amplitude and added to v, it becomes the extra turn vector; v (10, 0),
    /// amplitude 0.1 and sine 1 give (10, -1).
    /// </summary>
    private void CurveMovementBehaviour(float inElapsedSeconds)
    {
        _timerForWaveMotion += inElapsedSeconds;

        //make sure the value stays within 0 - 2PI for the sinewave calculation
        _timerForWaveMotion %= _PITimesTwo;
        Vector3 forward = new Vector2(_v.x, _v.y);
        Vector3 multiplier = Mathf.Sin(_timerForWaveMotion * _waveMotionFrequency) * (Vector3.Cross(Vector3.back, forward)) * _waveMotionAmplitude;
        _vectorToTurnAdditional = new Vec2(multiplier.x + _v.x, multiplier.y + _v.y);
    }

    private void SetTeleportBehaviour()
    {
        _animator.SetTrigger(_disappearAnimTrigger);
        teleportChargingLoopParticleSys.Stop();
        teleportDisappearanceParticleSys.Play();
        // While hidden, the prey can be neither stuck onto nor eaten.
        AllowToStickOn = false;
        MakeMeEdible(false);

    }

    private void SetChargingTeleportBehaviour()
    {
        teleportChargingLoopParticleSys.Play();
        teleportTrailParticleSys.Play();
        _originalTurnRate = _attributes.RawAttributes.turn_rate;
        // Zeroing turn_rate on the raw attributes freezes turning during the charge until
        // SetPostTeleportBehaviour restores it.
        _attributes.RawAttributes.turn_rate = 0f;
        _animator.SetTrigger(_chargeAnimTrigger);
    }

    private void SetPostTeleportBehaviour()
    {
        teleportReappearanceParticleSys.Play();
        _animator.SetTrigger(_appearAnimTrigger);
        _attributes.RawAttributes.turn_rate = _originalTurnRate;
        AllowToStickOn = true;
        MakeMeEdible(true);
    }

    /// <summary>
    /// Per axis, picks a point in one of two bands. The low band runs from the camera's min edge,
    /// moved in by a fifth of its distance to the fish, up to the fish minus half that distance.
    /// The high band mirrors it toward the max edge. With x edges 0 and 1000 and the fish at 400,
    /// the result lies in [80, 200] or [700, 880].
    /// </summary>
    private Vec2 GetTeleportLocation(float inMultiplerForMinDistFromFish, float inMultiplierForMaxDistFromFish)
    {
        float excludingInnerRangeMinThresholdDistX = Mathf.Abs(_pond.PondCamera._minX - PreyBaseClass._cachedFishPosition.x) / inMultiplerForMinDistFromFish;
        float excludingInnerRangeMinThresholdDistY = Mathf.Abs(_pond.PondCamera._minY - PreyBaseClass._cachedFishPosition.y) / inMultiplerForMinDistFromFish;
        float excludingInnerRangeMaxThresholdDistX = Mathf.Abs(_pond.PondCamera._minX - PreyBaseClass._cachedFishPosition.x) / inMultiplierForMaxDistFromFish;
        float excludingInnerRangeMaxThresholdDistY = Mathf.Abs(_pond.PondCamera._minY - PreyBaseClass._cachedFishPosition.y) / inMultiplierForMaxDistFromFish;
        float excludingInnerRangeMinThresholdDistUpperX = Mathf.Abs(_pond.PondCamera._maxX - PreyBaseClass._cachedFishPosition.x) / inMultiplerForMinDistFromFish;
        float excludingInnerRangeMinThresholdDistUpperY = Mathf.Abs(_pond.PondCamera._maxY - PreyBaseClass._cachedFishPosition.y) / inMultiplerForMinDistFromFish;
        float excludingInnerRangeMaxThresholdDistUpperX = Mathf.Abs(_pond.PondCamera._maxX - PreyBaseClass._cachedFishPosition.x) / inMultiplierForMaxDistFromFish;
        float excludingInnerRangeMaxThresholdDistUpperY = Mathf.Abs(_pond.PondCamera._maxY - PreyBaseClass._cachedFishPosition.y) / inMultiplierForMaxDistFromFish;

        Vec2 teleportLocation = new Vec2(
            GetRandomValueWithinRangeExcludingInnerRange(_pond.PondCamera._minX + excludingInnerRangeMaxThresholdDistX, _pond.PondCamera._maxX - excludingInnerRangeMaxThresholdDistUpperX, PreyBaseClass._cachedFishPosition.x - excludingInnerRangeMinThresholdDistX, PreyBaseClass._cachedFishPosition.x + excludingInnerRangeMinThresholdDistUpperX),
            GetRandomValueWithinRangeExcludingInnerRange(_pond.PondCamera._minY + excludingInnerRangeMaxThresholdDistY, _pond.PondCamera._maxY - excludingInnerRangeMaxThresholdDistUpperY, PreyBaseClass._cachedFishPosition.y - excludingInnerRangeMinThresholdDistY, PreyBaseClass._cachedFishPosition.y + excludingInnerRangeMinThresholdDistUpperY)
            );
        
        return teleportLocation;
    }

    /// <summary>
    /// Chooses the lower or upper band with equal odds and returns a uniform value inside it.
    /// </summary>
    private float GetRandomValueWithinRangeExcludingInnerRange(float minInclude, float maxInclude, float minExclude, float maxExclude)
    {
        return (Random.value > 0.5f) ? Random.Range(minInclude, minExclude) : Random.Range(maxExclude, maxInclude);
    }
}
