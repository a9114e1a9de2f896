/*
 * Prey that latches onto the player fish or onto another moving prey and slows that target while
 * attached. With no target it wanders and periodically searches for the nearest stickable mover.
 * UpdateStatus then tracks the stick point on that target and sets the chase status by distance,
 * attaching once within 10 units and past the detach cooldown. While attached, the prey copies the
 * target's rotation and position plus a fixed offset. The AttachedToTarget setter adds or removes
 * the slow-down effect and toggles edibility, and a shared static flag lets only one sticky prey
 * search per frame.
 */
using UnityEngine;
using SimpleJSON;
using lib.utils;
using System.Collections.Generic;

public class PreyStickyClass : PreyBaseClass
{
    /// <summary>
    /// Vector from this prey to the current stick point, refreshed by FindTarget and on every
    /// UpdateStatus.
    /// </summary>
    private Vec2 _vDistFromTarget = new Vec2(0, 0);
    private MovingObject _target;
    /// <summary>
    /// PondClass time in milliseconds of the last detach or reset; the attach cooldown and the
    /// chase delay both measure from it.
    /// </summary>
    private int _last_detach_time;
    private int _cool_down_time_in_second = 2;
    /// <summary>
    /// Set on detaching from the player fish; cleared once the prey is more than 80 units from it.
    /// </summary>
    private bool _justDetachFromFish;

    #region Attributes
    private bool _attachOnTarget;
    /// <summary>
    /// Offset from the stick point to the prey, taken at attach time; adding it to later stick
    /// points keeps the prey on the same spot of the target.
    /// </summary>
    private float _attachPositionX;
    private float _attachPositionY;
    private float _attachRotationDegrees;

    private Vec2 _targetStickPosition = new Vec2(0, 0);
    /// <summary>
    /// Pushed onto the target while attached; every speed field holds the JSON rate_fish_slow_down
    /// value.
    /// </summary>
    private PreyRawAttributesClass _effectOfSticking;
    /// <summary>
    /// Stick point used on the player fish, picked at reset from 3 to 6; prey targets always use 0.
    /// </summary>
    private int _targetFishSpineId = -1;
    #endregion

    #region Parameters
    private float _minTargetSpeedToTarget = 50f;
    private float _minTargetSpeedToChase = 20f;
    private float _minTargetSpeedToStick = 3f;

    private static string _defaultAnimationName = "PlanktonAnimation";
    protected virtual string defaultAnimationName { get { return _defaultAnimationName; } }
    private static float _minTimeAfterDetachToChaseTarget = 0.5f;
    protected virtual float minTimeAfterDetachToChaseTarget { get { return _minTimeAfterDetachToChaseTarget; } }
    #endregion

    #region  Performance to avoid finding target every frame.
    /// <summary>
    /// Shared by all sticky prey: while it is set, no instance calls FindTarget.
    /// </summary>
    public static bool HasTriedFindingTargetThisFrame;
    private float _lastFindTargetTime;
    private const float FIND_TARGET_INTERVAL = 0.5f;
    #endregion

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        float rate_fish_slow_down = inData["rate_fish_slow_down"].AsFloat;

        _effectOfSticking = new PreyRawAttributesClass();
        _effectOfSticking.speed_normal = rate_fish_slow_down;
        _effectOfSticking.speed_fast = rate_fish_slow_down;
        _effectOfSticking.speed_fastest = rate_fish_slow_down;
        _effectOfSticking.expiry = 0;

        _effectOfSticking.unique_id = 0;

        base.Initialise(inPond, inType, inData);
        // FindTarget only picks prey whose AllowToStickOn is true, so this marks the prey as not a
        // target.
        AllowToStickOn = false;

        scaleX = scaleY = 0.8f;
    }

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        InitialBehavior(5.24646f);

        // Each of spine points 3, 4, 5 and 6 has 25% odds.
        float value = Random.value;
        int targetFishSpineId;
        if(value < 0.25f){
            targetFishSpineId = 3;
        }else if(value < 0.5f){
            targetFishSpineId = 4;
        }else if(value < 0.75f){
            targetFishSpineId = 5;
        }
        else{
            targetFishSpineId = 6;
        }
        _targetFishSpineId = targetFishSpineId;

        _target = null;

        _attachOnTarget = false;
        _justDetachFromFish = false;
        // Starting the detach clock at reset makes a fresh prey wait out the cooldowns before
        // chasing or attaching.
        _last_detach_time = PondClass.Obj.GetCurrentTime();
    }

    bool AttachedToTarget
    {
        get{
            return _attachOnTarget;
        }

        // Attaching dereferences _target for its steer angle and effects, so it needs a non-null
        // target. Detaching records the time and removes the effect only from a target that is
        // still alive.
        set{
            var fish = _target as FishControlClass;
            bool isFish = fish != null;

            if(isFish){
                // Attached to the player fish the prey cannot be eaten; detaching makes it edible
                // again and flags it as just detached.
                if(value){                    
                    MakeMeEdible(false);
                    _justDetachFromFish = false;
                }else{
                    MakeMeEdible(true);
                    _justDetachFromFish = true;
                }
            }
            
            if(!value){
                _last_detach_time = PondClass.Obj.GetCurrentTime();
            }

            _attachOnTarget = value;
            if(_attachOnTarget){
                // Negating the prey-to-stick-point vector gives the stick-point-to-prey offset; a
                // stick point 10 units right of the prey stores -10 on x.
                _attachPositionX = -_vDistFromTarget.x;
                _attachPositionY = -_vDistFromTarget.y;
                // Rotation is kept relative to the target's heading, with SteerAngle converted
                // from radians to degrees.
                _attachRotationDegrees = rotationDegrees - _target.SteerAngle * Mathf.Rad2Deg;

                _target.Effects.AddEffect(_effectOfSticking);
            }
            else
            {
                if(_target != null && !_target.IsDead){
                    _target.Effects.RemoveEffect(_effectOfSticking);
                }
            }
        }
    }

    /// <summary>
    /// Picks the closest candidate within distance_detect. The player fish qualifies only if it
    /// moves faster than 50. Any live, stickable, moving prey that is nearer replaces it. The fish
    /// uses the chosen spine point and prey use point 0. The winner's stick point and the vector to
    /// it are stored for UpdateStatus.
    /// </summary>
    MovingObject FindTarget()
    {
        MovingObject targetObj = null;
        int spineId = -1;
        float dist = float.MaxValue;

        if(_vFromFishToPrey.length <= _attributes.distance_detect && _pond.Fish.Speed > _minTargetSpeedToTarget){
            targetObj = _pond.Fish;
            dist = _vFromFishToPrey.length;
            spineId = _targetFishSpineId;
        }
        
        List<PreyBaseClass> inUsePreys = PreyManagerClass.Obj.InUsePreys;
        for(int i = 0; i < inUsePreys.Count; ++ i){
            if(!inUsePreys[i].IsDead && inUsePreys[i].AllowToStickOn && inUsePreys[i].Speed > 0){
                // Measures the distance to the candidate in the pooled scratch vector.
                TempObjectsPool._vector2.Set(-_p.x + inUsePreys[i].x , -_p.y + inUsePreys[i].y);

                float disToTarget = TempObjectsPool._vector2.length;
                if(disToTarget < dist && disToTarget <= _attributes.distance_detect){
                    targetObj = inUsePreys[i];
                    dist = disToTarget;

                    spineId = 0;
                }
            }
        }

        if(targetObj != null)
        {
            targetObj.GetStickablePosition(spineId, _targetStickPosition);
            _vDistFromTarget.Set(-_p.x + _targetStickPosition.x, -_p.y + _targetStickPosition.y);
        }

        HasTriedFindingTargetThisFrame = true;

        return targetObj;
    }

    protected override void UpdateStatus(float inElapsedSeconds)
    {
        var fish = _target as FishControlClass;

        //if the target is dead or target is false to stick on
        if (_target == null || _target.IsDead || false == _target.AllowToStickOn || (fish != null && fish.Speed < 5 && AttachedToTarget))
        {
            if(AttachedToTarget){
                AttachedToTarget = false;
            }

            _target = null;

            if(_status != 0){
                _status = 0;
            }
        }
        else
        {
            int spineId = fish != null ? _targetFishSpineId : 0;
            // The stick point moves with the target, so it and the vector to it are refreshed on
            // every update.
            _target.GetStickablePosition(spineId, _targetStickPosition);
            _vDistFromTarget.Set(-_p.x + _targetStickPosition.x, -_p.y + _targetStickPosition.y);

            if(_justDetachFromFish && _vFromFishToPrey.length>80)
            {
                _justDetachFromFish = false;                
            }

            if(!AttachedToTarget){
                //if distance is too close
                if (_vDistFromTarget.length < 10f)
                {
                    _status = 0;

                    // Example: detached at 10000 ms, now 12500 ms, gives 2.5 s, which is over the
                    // 2-second cooldown, so the prey attaches; until then it waits at status 0.
                    if((PondClass.Obj.GetCurrentTime() - _last_detach_time)/1000f > _cool_down_time_in_second){
                        AttachedToTarget = true;
                    }
                }
                //if distance is not too close
                else
                {
                    float distance = _vDistFromTarget.length;
                
                    // Status 2 within distance_fatal and 1 within distance_detect. Between
                    // distance_detect and 1.1 times it the status is kept, and the target is
                    // dropped only beyond that; with distance_detect 200 the target survives up to
                    // 220.
                    if(distance <= _attributes.distance_fatal)
                    {
                        if(_status != 2){
                            _status = 2;
                        }
                    
                    }
                    else if(distance <= _attributes.distance_detect)
                    {
                        if(_status != 1){
                            _status = 1;
                        }
                    }
                    else if(distance > 1.1 * _attributes.distance_detect)
                    {
                        _target = null;
                    }
                }
            }
        }
    }

    protected override void UpdateVelocity(float inElapsedSeconds, int inCurrentTick)
    {
        if(!AttachedToTarget)
        {
            //if there is no target then find target
            if (_target == null)
            {
                base.UpdateVelocity(inElapsedSeconds, inCurrentTick);

                // Searches at most every 0.5 seconds per prey, and only when no sticky prey has
                // searched this frame.
                if(!HasTriedFindingTargetThisFrame && Time.time - _lastFindTargetTime > FIND_TARGET_INTERVAL)
                {
                    _target = FindTarget();
                    _lastFindTargetTime = Time.time;
                }
            }
            //if there is target
            else
            {
                // Drops a target slower than 20. It also drops any target while the virtual detach
                // delay runs, which is 0.5 s here and 2 s for snowflakes.
                if(_target.Speed < _minTargetSpeedToChase || (PondClass.Obj.GetCurrentTime() - _last_detach_time)/1000f < minTimeAfterDetachToChaseTarget){
                    _target = null;
                }else{
                    UpdateVelocityWhenHaveTarget(inElapsedSeconds, inCurrentTick);
                }
            }
        }
        else
        {
            // Attached: own velocity is zeroed and the prey is positioned from its target instead.
            _v.x = 0;
            _v.y = 0;
            _speed = 0;

            if(_target != null)
            {
                if(_target.Speed <= _minTargetSpeedToStick){
                    // While the target is at or below speed 3, each update has a 0.5% chance to
                    // detach.
                    if(Random.value < 0.005f){
                        Detach();
                        _target = null;
                    }
                }

                if(_target != null)
                {
                    rotationDegrees = _target.rotationDegrees + _attachRotationDegrees;
                    SetPosition(_targetStickPosition.x + _attachPositionX, _targetStickPosition.y + _attachPositionY);
                }
            }
        }

        // UpdateVelocityWhenHaveTarget compares against this value to detect a status change.
        _lastStatus = _status;
    }

    /// <summary>
    /// On a status change it aims acceleration at the stick point and sets the turn counter to
    /// TurnCooldown, so the next update's increment pushes it past the limit. Otherwise, every
    /// TurnCooldown seconds it sets a per-turn angle of turn_rate times elapsed time, capped at the
    /// remaining angle; turn_rate 3, 0.02 s and angle -0.5 give -0.06. With TurnCooldown 0,
    /// PerformTurn is never called.
    /// </summary>
    protected void UpdateVelocityWhenHaveTarget(float inElapsedSeconds, int inCurrentTick)
    {
        _targetAngle = _v.AngleBetween(_vDistFromTarget);

        if (_targetAngle != 0)
        {
            _isTurning = true;
        }

        if (_lastStatus != _status)
        {
            if (_attributes.acceleration != 0)
            {
                SetAcceleration(_attributes.acceleration, _vDistFromTarget);
            }

            _time_count_to_turn = TurnCooldown;
        }
        else
        {
            if (TurnCooldown > 0)
            {
                _time_count_to_turn += inElapsedSeconds;
                if (_time_count_to_turn > TurnCooldown)
                {
                    if (_attributes.turn_rate != 0)
                    {
                        _eachTurnAngle = (_targetAngle < 0 ? -1 : 1) * Mathf.Min(_attributes.turn_rate * inElapsedSeconds, Mathf.Abs(_targetAngle));
                    }
                    else
                    {
                        _eachTurnAngle = 0;
                    }
                    _accumulateTurnAngle = 0;
                    _isTurning = true;

                    _time_count_to_turn = 0;
                }

                PerformTurn(inElapsedSeconds);
            }
        }

        PerformMove(inElapsedSeconds, inCurrentTick);
    }

    public bool IsAttachedTo(MovingObject inTarget)
    {
        return AttachedToTarget && _target == inTarget;
    }

    /// <summary>
    /// Goes through the setter, so edibility, detach time and the target's slow-down effect are all
    /// updated.
    /// </summary>
    public void Detach()
    {
        AttachedToTarget = false;
    }

    override public void FrameRender()
    {
        if (_animation != null)
        {
            if (_status == 0)
            {
                // The clip name is virtual, so subclasses reuse this status-to-speed mapping with
                // their own clip.
                _animation[defaultAnimationName].speed = 1.0f;
            }
            else if (_status == 1)
            {
                _animation[defaultAnimationName].speed = _attributes.speed_fast / _attributes.speed_normal;
            }
            else
            {
                _animation[defaultAnimationName].speed = _attributes.speed_fastest / _attributes.speed_normal;
            }
        }

        base.FrameRender();
    }
}
