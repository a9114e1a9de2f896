/*
 * Steers and moves a fish on a 2D plane, either from local input or from a remotely supplied
 * target and speed. Each frame, FrameUpdate or RemoteFrameUpdate calls MovingFrameUpdate and then
 * ControlUpdate. ControlUpdate turns _steerAngle toward the wanted direction at a rate averaged
 * over a six-slot ring buffer. The caller then sets the speed along the new steer vector and moves
 * the position. Speed caps, turn rate and lunge values come from the genetics attributes combined
 * with the active effects. Initialise must run before any update, because it creates the vectors,
 * the buffer and the animation and mesh references. AvoidObstacles is a separate static helper
 * that picks a heading around nearby decorations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

public class FishControlClass : MovingObject {
    /// <summary>
    /// When null is passed to Initialise, this is replaced by GeneticsClass.MakeFake(), so it is
    /// non-null afterwards.
    /// </summary>
    protected GeneticsClass _genetics;
    /// <summary>
    /// Body length divided evenly by NUMBER_OF_VERTEBRAE. It is recomputed in Refresh from
    /// _levelScale.
    /// </summary>
    private float _vertebraeSpacing;

    /// <summary>
    /// The wanted direction, not necessarily unit length. ControlUpdate rebuilds it each frame from
    /// the target, the tap or the current velocity.
    /// </summary>
    private Vec2 _controlVector;
    /// <summary>
    /// Unit vector of _steerAngle. All velocity set by this class, except the coasting case in
    /// FrameUpdate, points along it.
    /// </summary>
    private Vec2 _steerVector;
    private float _turnRate;

    /// <summary>
    /// Recent turn rates, averaged in ControlUpdate so that a change of turn direction builds up
    /// over several frames instead of at once.
    /// </summary>
    protected float[] _turnRateAccumulator;
    /// <summary>
    /// Slot that ControlUpdate writes next. It wraps modulo the buffer length.
    /// </summary>
    private int _turnRateAccumulatorNextIndex;

    private float _scalarAcceleration;

    /// <summary>
    /// Angles are measured anticlockwise from +x, so 1.5π faces straight down, toward negative y.
    /// </summary>
    private float _currentAngle = Mathf.PI * 1.5f;
    private float _targetAngle = Mathf.PI * 1.5f;

    /// <summary>
    /// Body length at a _levelScale of 1.0.
    /// </summary>
    private const float MAX_FISH_LENGTH = 100.0f;
    private const int NUMBER_OF_VERTEBRAE = 12;

    public const float MIN_SPEED = 3.0f;

    /// <summary>
    /// Speed gained per second in the normal chase branch of FrameUpdate.
    /// </summary>
    private float _maxAcceleration = 50.0f;

    /// <summary>
    /// Fraction of speed lost per second while coasting or dragging. For example, at 1.2 and 0.1 s
    /// the fish keeps 88% of its speed.
    /// </summary>
    private float _drag = 1.2f;

    /// <summary>
    /// Clearance radius given to every obstacle in AvoidObstacles.
    /// </summary>
    public const float PLANT_RADIUS = 140.5f;

    protected bool _remoteControl;
    protected bool _dragging;
    protected FishAnimationClass _animation;
    protected bool _eyesForcedClosed;

    protected SkinnedMeshRenderer _meshRenderer;

    /// <summary>
    /// Set in Refresh, ranging from 0.44 to 1.0.
    /// </summary>
    protected float _levelScale = 1.0f;

    /// <summary>
    /// Reused by IsLunging for the offset from the fish to the tap point.
    /// </summary>
    private Vec2 _vectorToPrey;

    /// <summary>
    /// A fish that already has a parent keeps it; only unparented fish are put under the
    /// player-fish holder. _animation is fetched before base.Initialise and Refresh, which both
    /// rely on it being set.
    /// </summary>
    public virtual void Initialise(GeneticsClass inGenetics, float inX, float inY, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0.0f) 
	{
        if(transform.parent == null)
        {
            transform.parent = PondClass.Obj.GetHolder(PondClass.eHolder.PlayerFish).transform;
        }
		
        z = 0.0f;
        _genetics = inGenetics;

        if(_genetics == null)
        {
            _genetics = GeneticsClass.MakeFake();
        }

        _animation = gameObject.GetComponent<FishAnimationClass>();

        base.Initialise();
		
        _controlVector = new Vec2(1.0f, 0);
        _controlVector.rotate(inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
        
        // C# % keeps the sign of the dividend, so a negative orientation stays negative here
        // rather than wrapping into 0..2π.
        _steerAngle = inInitialOrientationInRadiansAnticlockwiseFrom3oClock % (Mathf.PI * 2.0f);
        _steerVector = new Vec2(Mathf.Cos(_steerAngle), Mathf.Sin(_steerAngle));
        
        _turnRate = 0;

        _vectorToPrey = new Vec2(0,0);

        // Six slots: after a change of turn direction, the averaged rate takes several updates to
        // reach the new sign, unless the near-target clamp in ControlUpdate overwrites the whole
        // buffer.
        _turnRateAccumulator = new float[6];
        _turnRateAccumulatorNextIndex = 0;

        if(_meshRenderer == null)
        {
            _meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
        }

        // Refresh comes last, because it needs _meshRenderer, _animation and _steerAngle to be
        // set.
        SetXY(inX, inY);
        Refresh();
    }
    
    protected virtual void Refresh()
    {
        // With no genetics, level 11 is used; the Min with 4 below makes that the largest scale.
        uint level = (uint)(Genetics != null ? Genetics.Level : 11);

        // Scale grows by 0.14 per level up to level 4. Level 0 gives 0.44, level 2 gives 0.72, and
        // level 4 or above gives 1.0.
        float levelScale = 0.44f + (Mathf.Min(level,4)*0.14f);
        _levelScale = levelScale;

        // At a scale of 1.0 this is 100 / 12 ≈ 8.33 units between vertebrae.
        _vertebraeSpacing = (MAX_FISH_LENGTH*_levelScale)/NUMBER_OF_VERTEBRAE;

        // scale bones relative to fish groups transform 
        Transform bone0 = _meshRenderer.bones[0];
        // The parent of the first bone holds the whole spine, so scaling it scales every bone
        // together.
        Transform spineStructure = bone0.parent;
        Vector3 localScale = spineStructure.localScale;
        localScale.x = localScale.y = localScale.z = 1276.0f * _levelScale;
        spineStructure.localScale = localScale;

        // The two boost flags are true when the genetics report non-zero boost seconds for slots 0
        // and 1.
        _animation.Initialise(_genetics.SkinPatternIndex, _genetics.ColourBaseIndex, _genetics.ColourSpotIndex, _genetics.GetBoostSeconds(0) != 0, _genetics.GetBoostSeconds(1) != 0, false, _steerAngle);
        // A tiny time step at zero speed poses the model at the current steer angle without moving
        // it.
        _animation.UpdateAnimation(.01f, PondClass.Obj.GetCurrentTime(), 0, _steerAngle, false);
    }
    
    /// <summary>
    /// The target has priority over the tap, and the tap over the current velocity. With neither,
    /// the fish steers along its own velocity, which keeps its heading. A zero time step returns
    /// before the buffer or angle change, so paused frames have no effect.
    /// </summary>
    protected void ControlUpdate(float inElapsedSeconds, bool inMouseButtonState, Vec2 inTap, Vec2 inTarget = null)
    {
        if(inElapsedSeconds == 0.0f)
        {
            return;
        }

        if(inTarget != null)
        {
            _controlVector.Set(inTarget.x - _p.x, inTarget.y - _p.y);
        }
        else if(inTap != null)
        {
            // The tap is copied into the shared pooled vector before the position is subtracted;
            // that vector is also used by AvoidObstacles.
            TempObjectsPool._vector2.Set(inTap.x, inTap.y);
            _controlVector.Set(TempObjectsPool._vector2.x-_p.x, TempObjectsPool._vector2.y-_p.y);
        }
        else
        {
            _controlVector.Copy(_v);
        }
        
        _currentAngle = _steerAngle;
        // The raw target angle may differ from the current angle by more than π. The two loops
        // below bring it within π of the current angle, so the turn takes the shorter way round.
        _targetAngle = _controlVector.AngleInRadians;
                    
        // Match the angle ranges of the current and target angle values;
        while (_targetAngle < _currentAngle - Mathf.PI)
        {
            // Example: current 0.1, target 6.2. The second loop gives 6.2 − 2π ≈ −0.08, so the
            // fish turns clockwise by about 0.18 instead of the long way.
            _targetAngle += (Mathf.PI * 2.0f);
        }

        while (_targetAngle > _currentAngle + Mathf.PI)
        {
            _targetAngle -= (Mathf.PI * 2.0f);
        }
        
        // Equal angles count as a positive turn. The near-target clamp below then drives the rate
        // toward zero.
        float directionOfTurn = (_targetAngle < _currentAngle) ? -1.0f : 1.0f;

        float baseRate = EffectiveMaxTurnSpeed;
        // Full turn rate is reached only at speed 155 or more. Because the ratio is squared, at
        // speed 77.5 the rate is a quarter of the maximum.
        float speedRatio = Mathf.Min(1.0f, _v.length / 155.0f);

        baseRate *= speedRatio * speedRatio;

        float turnRateAchievedWithNoAccumulatorDueToDecoratorsSuchAsRocks = (directionOfTurn * baseRate);
        
        // The raw rate goes into the current slot, all slots are averaged, and the average then
        // replaces the raw value in that slot. The buffer therefore holds smoothed history, not
        // raw input.
        _turnRateAccumulator[_turnRateAccumulatorNextIndex] = turnRateAchievedWithNoAccumulatorDueToDecoratorsSuchAsRocks;
        
        float total = 0;

        for(int i=0; i < _turnRateAccumulator.Length; ++i)
        {
            total += _turnRateAccumulator[i];
        }

        _turnRate = total/_turnRateAccumulator.Length;

        _turnRateAccumulator[_turnRateAccumulatorNextIndex] = _turnRate;

        // turnTime < 1 means |rate| is below 1.1 rad/s. The rate is then set to sqrt(2·1.1·Δ), the
        // speed from which a steady deceleration of 1.1 rad/s² would stop exactly at the target.
        // For example, Δ = 0.2 gives sqrt(0.44) ≈ 0.66 rad/s.
        if(Mathf.Abs(_turnRate) > 0.0f)
        {
            float turnRateAbs = Mathf.Abs(_turnRate);
            float deltaAngle = Mathf.Abs(_targetAngle - _currentAngle);
            float reverseTurnAcceleration = 1.1f;
            float turnTime = turnRateAbs / reverseTurnAcceleration;

            if(turnTime < 1.0)
            {
                float maxRateThatDoesNotHitTargetAngle = Mathf.Sqrt(2.0f * reverseTurnAcceleration * deltaAngle);
                _turnRate = directionOfTurn * maxRateThatDoesNotHitTargetAngle;

                // Filling every slot makes the next frame's average start from the clamped rate
                // instead of the older history.
                for(int i=0; i < _turnRateAccumulator.Length; ++i)
                {
                    _turnRateAccumulator[i] = _turnRate;
                }
            }
        }

        _turnRateAccumulatorNextIndex = (_turnRateAccumulatorNextIndex+1) % _turnRateAccumulator.Length;

        // Explicit Euler step of the heading: radians per second times seconds.
        _steerAngle += _turnRate * inElapsedSeconds;

        _steerVector.Set(Mathf.Cos (_steerAngle), Mathf.Sin (_steerAngle));
    }
    
    /// <summary>
    /// Unlike FrameUpdate, speed is set directly, with no acceleration, drag or max-speed cap. A
    /// negative target speed means 80% of the genetics speed stat.
    /// </summary>
    public virtual void RemoteFrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inControlTarget, bool inForceFlowMode, float inTargetSpeed = -1.0f)
    {
        MovingFrameUpdate(inCurrentUpdateTick);

        _remoteControl = true;

        ControlUpdate(inElapsedSeconds, false, null, inControlTarget);

        if(inTargetSpeed < 0.0f)
        {
            inTargetSpeed = _genetics.SpeedStat * 0.8f;
        }

        _speed = inTargetSpeed;

        // Normalising the steer vector, which is already unit length, and scaling it gives a
        // velocity of exactly _speed along the heading.
        _v.Set(_steerVector.x, _steerVector.y);
        _v.Normalize();
        _v.Set(_v.x * _speed, _v.y * _speed);

        _p.x += _v.x * inElapsedSeconds;
        _p.y += _v.y * inElapsedSeconds;
        Position = _p;

        _animation.UpdateAnimation(inElapsedSeconds, inCurrentUpdateTick, _speed, _steerAngle, false);
    }

    /// <summary>
    /// Makes the wanted direction equal the current heading. The control vector becomes a unit
    /// vector along it.
    /// </summary>
    public void ResetTarget()
    {
        _targetAngle = _steerAngle;
        _controlVector.Set(Mathf.Cos(_targetAngle), Mathf.Sin(_targetAngle));
    }
	
    /// <summary>
    /// Only reduces speed: anything above EffectiveMaxSpeed, such as a lunge up to 300, is cut to
    /// the cap and realigned with the heading. Slower speeds are left alone.
    /// </summary>
    public virtual void Eat(PreyBaseClass inPrey)
    {
        float fishMaxSpeed = EffectiveMaxSpeed;
        if (_speed > fishMaxSpeed)
        {
            _scalarAcceleration = 0;
            _speed = fishMaxSpeed;
            _v.Set(_steerVector.x, _steerVector.y);
            _v.Normalize();
            _v.Scale(_speed);
        }
    }
    
    /// <summary>
    /// After steering, exactly one speed branch runs: no tap (coast), dragging, lunging at touched
    /// prey, or normal chase toward the tap. The position then advances by velocity times elapsed
    /// time.
    /// </summary>
    public virtual void FrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, bool inMouseButtonState, Vec2 inTap, PreyBaseClass inPreyTouched)
    {
        MovingFrameUpdate(inCurrentUpdateTick);

        _remoteControl = false;

        ControlUpdate(inElapsedSeconds, inMouseButtonState, inTap, null);

        float fishMaxSpeed = EffectiveMaxSpeed;

        if (inTap == null)
        {
            // A speed exactly equal to MIN_SPEED matches neither test, so velocity is left
            // unchanged.
            if(_speed < MIN_SPEED)
            {
                _speed = MIN_SPEED;
                _v.Set(_steerVector.x, _steerVector.y);
                _v.Normalize();
                _v.Scale(_speed);
            }
            else if (_speed > MIN_SPEED)
            {
                // Coasting scales the existing velocity, so its direction is kept as it was rather
                // than snapped to the steer vector. The speed is then re-read from its length.
                _scalarAcceleration = 0;
                float drag = _drag * inElapsedSeconds; //.. The factor to scale the fish by due to drag.
                if (drag > 1.0)
                {
                    drag = 1.0f; // Don't allow drag to accelerate the fish backwards.
                }
                float scale = 1 - drag;  // Multiply the normalised input vector with this to slow it down.
                _v.Scale(scale);
                _speed = _v.length;
            }
        }
        else if (_dragging)
        {
            _scalarAcceleration = 0;

            float drag = _drag * inElapsedSeconds; //.. The factor to scale the fish by due to drag.
            if (drag > 1.0)
            {
                drag = 1; // Don't allow drag to accelerate the fish backwards.
            }
            float scale = 1 - drag;  // Multiply the normalised input vector with this to slow it down.

            // While dragging, at most half the speed is lost per frame. The floor below keeps the
            // fish at 40% or more of its max speed. For example, at max 155 the floor is 62.
            if(scale < 0.5)
            {
                scale = 0.5f;
            }

            _speed = _v.length * scale;

            if(_speed < (fishMaxSpeed * .4f))
            {
                _speed = (fishMaxSpeed * .4f);
            }

            _v.Set(_steerVector.x, _steerVector.y);
            _v.Normalize();
            _v.Scale(_speed);
        }

        else if (IsLunging(inTap, inPreyTouched))
        {
            // A lunge uses the agility-based acceleration and its own cap of 300, which can exceed
            // EffectiveMaxSpeed. Eat later brings the speed back under the cap.
            _scalarAcceleration = EffectiveLungeAcceleration;
            _speed += _scalarAcceleration*inElapsedSeconds;

            if (_speed > 300.0f)
            {
                _speed = 300.0f;
            }

            if (_speed < MIN_SPEED)
            {
                _speed = MIN_SPEED;
            }
            
            _v.Set(_steerVector.x, _steerVector.y);
            _v.Normalize();
            _v.Scale(_speed);
        }
        else
        {
            // Normal chase: speed grows by 50 per second up to EffectiveMaxSpeed, with MIN_SPEED
            // as the floor.
            _scalarAcceleration = _maxAcceleration;
            _speed += _scalarAcceleration*inElapsedSeconds;

            // Limit fish to max speed.
            if (_speed > fishMaxSpeed)
            {
                _speed = fishMaxSpeed;
            }

            // Make fish swim at least as fast as min speed.
            if (_speed < MIN_SPEED)
            {
                _speed = MIN_SPEED;
            }
            
            _v.Set(_steerVector.x, _steerVector.y);
            _v.Normalize();
            _v.Scale(_speed);
        }
        
        _p.x += _v.x * inElapsedSeconds;
        _p.y += _v.y * inElapsedSeconds;
        Position = _p;

        _animation.UpdateAnimation(inElapsedSeconds, inCurrentUpdateTick, _speed, _steerAngle, _eyesForcedClosed);
    }

    /// <summary>
    /// Returns true when the touched prey is alive, edible and nearer than EffectiveLungeRange, and
    /// the heading points within π/5 (36°) of it.
    /// </summary>
    public bool IsLunging(Vec2 inTap, PreyBaseClass inPreyTouched)
    {
        _vectorToPrey.Set(inTap.x - _p.x, inTap.y - _p.y);

        if ((inPreyTouched != null) && (inTap != null) && !inPreyTouched.IsDead && inPreyTouched.Edible)
        {
            if(_vectorToPrey.length < EffectiveLungeRange)
            {
                // The absolute angle between the heading and the prey offset is what is compared
                // against the cone.
                float angle = Mathf.Abs(_steerVector.RangedAngleBetween(_vectorToPrey));

                if(angle < (Mathf.PI/5.0f))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// The speed attribute is scaled and offset by the combined effects, then mapped to 80 + 7.5 ·
    /// value. A value of 10 with multiplier 1 and offset 0 gives 155, the speed at which
    /// ControlUpdate reaches its full turn rate.
    /// </summary>
    public float EffectiveMaxSpeed
    {
        get
        {
            if(Genetics == null)
            {
                return 0.0f;
            }

            Attribute speed = Genetics.SpeedAttribute;
            
            float speedValue = (_effects.CombinedEffect.speed_normal * speed.Value) + _effects.CombinedEffect.speed_normal_add;
            return ((speedValue/10.0f)*75.0f) + 80.0f;
        }
    }

    /// <summary>
    /// The agility value, after effects, is capped at 10 and mapped to 0.7 + 0.41 · value rad/s. So
    /// 0 gives 0.7 and 10 or above gives 4.8.
    /// </summary>
    public float EffectiveMaxTurnSpeed
    {
        get
        {
            if(Genetics == null)
            {
                return 0.0f;
            }

            Attribute agility = Genetics.AgilityAttribute;

            if(agility == null)
            {
                return 0.0f;
            }

            float turnRate = (_effects.CombinedEffect.turn_rate * agility.Value) + _effects.CombinedEffect.turn_rate_add;

            if(turnRate > 10.0f)
            {
                turnRate = 10.0f;
            }

            return ((turnRate/10.0f) * 4.1000004f) + 0.7f;
        }
    }
    
    /// <summary>
    /// Uses the same agility value as the turn rate, but without the cap at 10. The range is 50 + 5
    /// · value, so 10 gives 100.
    /// </summary>
    public float EffectiveLungeRange
    {
        get
        {
            if(Genetics == null)
            {
                return 0.0f;
            }

            Attribute agility = Genetics.AgilityAttribute;
            float lungeValue = (_effects.CombinedEffect.turn_rate * agility.Value) + _effects.CombinedEffect.turn_rate_add;
            return ((lungeValue/10.0f)*50.0f) + 50.0f;
        }
    }
    
    /// <summary>
    /// Acceleration is 250 + 55 · value on the uncapped agility value, so 10 gives 800 per second.
    /// </summary>
    public float EffectiveLungeAcceleration
    {
        get
        {
            if(Genetics == null)
            {
                return 0.0f;
            }

            Attribute agility = Genetics.AgilityAttribute;
            float lungeValue = (_effects.CombinedEffect.turn_rate * agility.Value) + _effects.CombinedEffect.turn_rate_add;
            return ((lungeValue/10.0f)*550.0f) + 250.0f;
        }
    }

    public int Level
    {
        get
        {
            if(Genetics == null)
            {
                return 0;
            }

            return _genetics.Level;
        }
    }

	public string DisplayName
    {
        get
        {
            if(Genetics == null)
            {
                return string.Empty;
            }

            return _genetics.DisplayName;
        }
    }

    public GeneticsClass Genetics
    {
        get
        {
            return _genetics;
        }
    }
    
    public float VertebraeSpacing
    {
        get
        {
            return _vertebraeSpacing;
        }
    }
    
    public float TurnRate
    {
        get
        {
            return _turnRate;
        }
    }
    
    protected Vec2 SteerVector
    {
        get
        {
            return _steerVector;
        }
    }
    
    /// <summary>
    /// The control vector is rotated by value relative to its current direction. The steer angle,
    /// by contrast, is set to value itself reduced modulo 2π. The animation is then re-posed at
    /// zero speed.
    /// </summary>
    public float AngleInRadians
    {
        set
        {
            _controlVector.rotate(value);
            _steerAngle = value % (Mathf.PI * 2.0f);
            _steerVector = new Vec2(Mathf.Cos(_steerAngle), Mathf.Sin(_steerAngle));

            _animation.UpdateAnimation(.01f, PondClass.Obj.GetCurrentTime(), 0, _steerAngle, false);
        }
    }

    /// <summary>
    /// Writes the world-space offset from the first bone to the last into the two ref arguments.
    /// The z component is dropped.
    /// </summary>
    public void TailPositionWithRespectToHead(ref float inX, ref float inY)
    {
        Transform[] bones = _animation.GetBones();

        // Forget about vertebrae spacing and just calculate how far away the head and tail are now based on whatever they should be at the start of frame.
        Vector3 relativePosition = bones[bones.Length-1].position - bones[0].position;

        inX = relativePosition.x;
        inY = relativePosition.y;
    }

    /// <summary>
    /// Delegates to the animation component. Without one it reads as 0, and writes are ignored.
    /// </summary>
    public override float alpha
    {
        get
        {
            if(_animation != null)
            {
                return _animation.alpha;
            }
            return 0.0f;
        }
        set
        {
            if(_animation != null)
            {
                _animation.alpha = value;
            }
        }
    }

    // Returns a coordinate relative to the Environment class
    public override Vec2 GetStickablePosition(int inSpineId, Vec2 inResult = null)
    {
        Transform[] bones = _animation.GetBones();

        Transform node = bones[inSpineId];

        Vector3 t = node.position;

        Vector2 tv = TempObjectsPool._point;
        tv.Set(t.x, t.y);

        tv = _pond.Environment.transform.InverseTransformPoint(tv);
        
        if(inResult == null)
        {
            inResult = new Vec2(0.0f, 0.0f);
        }
        inResult.Set(tv.x, tv.y);

        return inResult;
    }

    /// <summary>
    /// Returns float.MaxValue when no change of heading is needed, and otherwise a new steer angle.
    /// With a positive domain radius, a point outside that circle around the origin gets the angle
    /// pointing straight back to the origin. Each obstacle closer than 380 contributes an angular
    /// interval centred on its bearing, with half-width atan2(140.5, dist). For example, at dist
    /// 140.5 the half-width is π/4, and at 380 it is about 0.35 rad.
    /// </summary>
    public static float AvoidObstacles(float inX, float inY, float inSteerAngle, List<DecorationClass> inObstacleList, int inDomainRadius = 0)
    {
        float result = float.MaxValue;
        List<float> problemAngles = new List<float>(); 
        List<float> problemThetas = new List<float>();

        if(inDomainRadius > 0)
        {
            if((inX*inX) + (inY*inY) > (inDomainRadius*inDomainRadius))
            {
                inSteerAngle = Mathf.Atan2(inY, inX) + Mathf.PI;
                return inSteerAngle;
            }
        }

        float theta = 0.0f;

        foreach(DecorationClass plant in inObstacleList)
        {
            float plantRadius = PLANT_RADIUS;

            TempObjectsPool._vector2.Set(plant.transform.position.x - inX, plant.transform.position.y - inY);

            float dist = TempObjectsPool._vector2.length;

            if(dist < 380.0f)
            {
                float problemAngle = TempObjectsPool._vector2.AngleInRadians;
                theta = Mathf.Atan2(plantRadius, dist);

                if(theta < 0.0f)
                {
                    GameClass.HandleError("negative theta value. theta=" + theta, true);
                }

                problemAngles.Add(problemAngle);
                problemThetas.Add(theta);
            }
        }

        if(problemAngles.Count == 0)
        {
            return result;
        }

        // Intervals that overlap, meaning their centres are closer than the sum of their
        // half-widths, are merged into j as their union: the midpoint and half the span. Entry i
        // is removed, and the inner loop stops for that i.
        for(int i=problemAngles.Count-1; i > 0; i--)
        {
            for(int j=i-1; j >= 0; j--)
            {
                float ia = problemAngles[i];
                float ja = problemAngles[j];
                float it = problemThetas[i];
                float jt = problemThetas[j];

                if(Mathf.Abs(ia-ja) < (it+jt))
                {
                    float jMin = Mathf.Min(ia-it, ja-jt);
                    float jMax = Mathf.Max(ia+it, ja+jt);

                    problemAngles[j] = (jMin+jMax)/2.0f;
                    problemThetas[j] = (jMax-jMin)/2.0f;

                    problemAngles.RemoveAt(i);
                    problemThetas.RemoveAt(i);
                    break;
                }
            }
        }

        // The heading is brought into [0, 2π) before it is compared with the interval edges.
        float directedSteerAngle = inSteerAngle;
        
        directedSteerAngle %= Mathf.PI*2.0f;

        if(directedSteerAngle < 0)
        {
            directedSteerAngle += Mathf.PI*2.0f;
        }

        float closestangle = Mathf.PI*2.0f;        
        float angleOfClosestDangerousDirection = float.MaxValue;

        float desirableAngle = directedSteerAngle;

        float directionOfSaftey = 0;

        // Finds the interval edge closest to the heading. desirableAngle becomes that edge and
        // angleOfClosestDangerousDirection its interval's centre. The safety direction is −1 for a
        // lower edge and +1 for an upper edge.
        for(int i= problemAngles.Count-1 ; i >= 0 ; i--)
        {
            float problemAngle = problemAngles[i];
            float problemTheta = problemThetas[i];
            
            if(Mathf.Abs(directedSteerAngle - (problemAngle - problemTheta)) < closestangle)
            {
                closestangle = Mathf.Abs(directedSteerAngle - (problemAngle - problemTheta));
                desirableAngle = problemAngle - problemTheta;
                angleOfClosestDangerousDirection = problemAngle;
                directionOfSaftey = -1.0f;
            }
            if(Mathf.Abs(directedSteerAngle - (problemAngle + problemTheta)) < closestangle)
            {
                closestangle = Mathf.Abs(directedSteerAngle - (problemAngle + problemTheta));
                desirableAngle = problemAngle + problemTheta;
                angleOfClosestDangerousDirection = problemAngle;
                directionOfSaftey = 1.0f;
            }
        }

        if(directionOfSaftey == 0)
        {
            GameClass.HandleError("directionOfSaftey = 0, " + theta, true);
        }

        float turningAroundAngleRange = Mathf.PI*0.3f;

        float parallelWithFirstPlantAngle = float.MaxValue;
        float nextClosestAngle = float.MaxValue;

        // With one interval, a heading already past the chosen edge is kept. Otherwise the result
        // is that edge plus a further 0.3π (54°). Example: centre 1.0, half-width 0.3, heading
        // 1.1. The upper edge 1.3 is closer, so the direction is +1, and the result is 1.3 + 0.94
        // ≈ 2.24.
        if (problemAngles.Count == 1)
        {
            if ((((directedSteerAngle - desirableAngle) * directionOfSaftey) > 0)) // Steering away not TO the obstacle.
            {
                result = directedSteerAngle;
            }
            else
            {
                result = desirableAngle + (turningAroundAngleRange * directionOfSaftey);
            }
        } 
        else
        { 
                closestangle = (Mathf.PI * 2.0f);

                // With several intervals, this looks for the nearest other centre on the safe side
                // of the closest one. parallelWithFirstPlantAngle is that neighbour's edge that
                // faces the gap.
                for (int i = problemAngles.Count - 1; i >= 0; i--)
                {
                    float problemAngle = problemAngles[i];
                    float problemTheta = problemThetas[i];

                    if (((problemAngle - angleOfClosestDangerousDirection) * directionOfSaftey > 0) && (Mathf.Abs(problemAngle - angleOfClosestDangerousDirection) < closestangle))
                    {
                        closestangle = Mathf.Abs(problemAngle - angleOfClosestDangerousDirection);
                        nextClosestAngle = problemAngle;
                        parallelWithFirstPlantAngle = problemAngle - (directionOfSaftey * problemTheta);
                    }
                }

                // If no neighbour lies on the safe side, the closest centre and edge are moved by
                // 2π against the safety direction, so that neighbours on the far side of the wrap
                // can be found, and the search is repeated.
                if (nextClosestAngle == float.MaxValue)
                {
                    if (directionOfSaftey > 0.0f)
                    {
                        angleOfClosestDangerousDirection -= (Mathf.PI * 2.0f);
                        desirableAngle -= (Mathf.PI * 2.0f);
                    }
                    else
                    {
                        angleOfClosestDangerousDirection += (Mathf.PI * 2.0f);
                        desirableAngle += (Mathf.PI * 2.0f);
                    }

                    closestangle = (Mathf.PI * 2.0f);
                    nextClosestAngle = float.MaxValue;
                    parallelWithFirstPlantAngle = float.MaxValue;
                    
                    for (int i = problemAngles.Count - 1; i >= 0; i--)
                    {
                        float problemAngle = problemAngles[i];
                        float problemTheta = problemThetas[i];

                        if (((problemAngle - angleOfClosestDangerousDirection) * directionOfSaftey > 0) && (Mathf.Abs(problemAngle - angleOfClosestDangerousDirection) < closestangle)) 
                        {
                            closestangle = Mathf.Abs(problemAngle - angleOfClosestDangerousDirection);
                            nextClosestAngle = problemAngle;
                            parallelWithFirstPlantAngle = problemAngle - (directionOfSaftey * problemTheta);
                        }
                    }

                    if (nextClosestAngle == float.MaxValue)
                    {
                        if (!(problemAngles.Count == 2 && problemAngles[0] == problemAngles[1]))
                        {
                            GameClass.HandleError("nextObstacleAngle not found. problemAngles=" + JsonUtility.ToJson(problemAngles), true);
                        }
                    }
                }

        }

        if(result == float.MaxValue)
        {
            // When the heading already lies strictly inside the gap between the chosen edge and
            // the neighbour's facing edge, result stays float.MaxValue. Otherwise it is the middle
            // of that gap.
            if (!((((directedSteerAngle - desirableAngle) * directionOfSaftey) > 0) && (((parallelWithFirstPlantAngle - directedSteerAngle) * directionOfSaftey) > 0)))
            {
                result = (desirableAngle + parallelWithFirstPlantAngle) * 0.5f;
            }
        }

        return result;
    }
}
