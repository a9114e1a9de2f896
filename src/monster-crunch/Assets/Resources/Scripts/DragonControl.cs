using System;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

/// <summary>
/// Player dragon movement. It steers towards a target, a tap or its own velocity, with the turn
/// rate limited by agility and speed. Forward speed comes from genetics scaled by the combined
/// effects.
/// </summary>
public class DragonControlClass : MovingObject
{
	protected GeneticsClass _genetics;	
    Vec2 _controlVector;
    Vec2 _steerVector;
    float _scalarAcceleration; // Negative to slow down
    float _currentAngle = 4.712389f;
    float _targetAngle = 4.712389f;
    float _maxAcceleration = 50;
    float _drag = 1.2f;

	public const float MIN_SPEED = 3;
	public const float PLANT_RADIUS = 140.5f; 

	protected bool _remoteControl;
	protected bool _dragging;
    protected float _levelScale = 1.0f;

	protected DragonAnimationClass _animation;
	protected bool _eyesForcedClosed;

	Vec2 _vectorToPrey;

	public DragonControlClass() : base(){}

	/// <summary>
	/// Orientation is in radians, anticlockwise from 3 o'clock. C# % keeps the sign, so a negative
	/// orientation leaves _steerAngle in (-2π, 0].
	/// </summary>
	public virtual void Initialise(GeneticsClass inGenetics, float inX, float inY, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0)
	{
		Transform dragonParent = DragonPondClass.Obj.GetHolder(DragonPondClass.eHolder.PlayerDragon).transform;
		if(transform.parent == null)
		{
			transform.parent = dragonParent;
		}
		else if(transform.parent != dragonParent)
		{
			transform.parent = dragonParent;
		}

		base.z = 0;

		_genetics = inGenetics;
		// A null is replaced so that Refresh and the stat getters below always have genetics to
		// read.
		if(_genetics == null)
		{
			_genetics = GeneticsClass.MakeFake();
		}

		// _animation must be set before Refresh, which initialises it.
		_animation = gameObject.GetComponent<DragonAnimationClass>();

		base.Initialise();

		_controlVector = new Vec2(1,0);
		_controlVector.rotate(inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
		_steerAngle = inInitialOrientationInRadiansAnticlockwiseFrom3oClock % (float)(Math.PI*2);
		_steerVector = new Vec2(Mathf.Cos(_steerAngle),Mathf.Sin(_steerAngle));


        _vectorToPrey = new Vec2(0, 0);

		SetXY(inX,inY);

		Refresh();
	}

    protected virtual void Refresh()
    {
        // The scale grows with level up to 4 and is flat after that. Level 0 gives 0.44, level 2
        // gives 0.72, and level 4 or more gives 1.0.
        uint d = (uint)(_genetics != null ? _genetics.Level : 11);
        float f = 0.44f + Mathf.Min(d, 4) * 0.14f;
        _levelScale = f;
		_animation.Initialise(_genetics.SkinPatternIndex, _genetics.ColourBaseIndex, _genetics.ColourSpotIndex, _p, _steerAngle);
		_animation.UpdateAnimation(0.01f, DragonPondClass.Obj.GetCurrentTime(), 0, Position, _steerAngle);
    }
	
	/// <summary>
	/// The aim comes from inTarget first, then inTap, and otherwise the current velocity, which
	/// keeps the heading. Zero elapsed time returns before any state changes.
	/// </summary>
	protected void ControlUpdate(float inElapsedSeconds, Vec2 inTap, Vec2 inTarget = null)
	{
		if(inElapsedSeconds == 0)
		{
			// cannot control anything if no time has elapsed
			return;
		}
		
		if(inTarget != null)
		{
			_controlVector.Set(inTarget.x - _p.x, inTarget.y - _p.y);
		}
		else if(inTap != null)
		{
			TempObjectsPool._vector2.Set(inTap.x, inTap.y);
			_controlVector.Set(TempObjectsPool._vector2.x - _p.x, TempObjectsPool._vector2.y - _p.y);
		}
		else
		{
			_controlVector.Copy(_v);
		}
		// What we're aiming for is _controlVector and the dragon is currently steer to SteerVector,
		// we should steer towards the target in the quickest way possible
		_currentAngle = _steerAngle;
		_targetAngle = _controlVector.AngleInRadians;

		// Normalise
		while(_targetAngle < _currentAngle - (float)Math.PI)
		{
			_targetAngle += (float)(2*Math.PI);
		}
		while(_targetAngle > _currentAngle + (float)Math.PI)
		{
			_targetAngle -= (float)(2*Math.PI);
		}
		
		// After the normalising loops the target lies within π of the current angle, so this sign
		// picks the shorter turn. For example, current 0.1 and target 6.2 becomes about -0.08,
		// which is a clockwise turn.
		float direction = _targetAngle < _currentAngle ? -1 : 1;
		float turnRate = EffectiveMaxTurnSpeed;

        // t is speed over 155, capped at 1, and the double Lerp gives turnRate * t². At speed
        // 77.5, t is 0.5 and the rate is a quarter of turnRate.
        float t = Mathf.Min(1, _v.length / 155);
        float rateUsed = Mathf.Lerp(0, Mathf.Lerp(0, turnRate, t), t);

        // Prefer to turn far faster
        rateUsed = Mathf.Max(rateUsed, 0.3f + 0.8f * t);

		float dTheta = direction * rateUsed;
		float dThetaThisFrame = dTheta * inElapsedSeconds;

		// A step that would reach or pass the target is skipped, not clamped. The angle then stays
		// within one frame's step of the target.
		bool directionUnchanged = Mathf.Abs(dThetaThisFrame) < Mathf.Abs(_steerAngle - _targetAngle);
		
		if(directionUnchanged)
		{
			_steerAngle += dThetaThisFrame;
		}

		_steerVector.Set(Mathf.Cos(_steerAngle),Mathf.Sin(_steerAngle));
	}
	
	/// <summary>
	/// The speed is set directly, with no acceleration. A negative inTargetSpeed means 0.8 ×
	/// SpeedStat.
	/// </summary>
	public virtual void RemoteFrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inControlTarget, bool inForceFlowMode, float inTargetSpeed = -1)
	{
		MovingFrameUpdate(inCurrentUpdateTick);
		_remoteControl = true;
		
		// Kind of doing the same thing here as a normal update (make the dragon point in the right direction)
		ControlUpdate(inElapsedSeconds, null, inControlTarget);
		
		// Now simply update like the normal method does
		if(inTargetSpeed < 0)
		{
			inTargetSpeed = _genetics.SpeedStat * 0.8f;
		}

        _speed = inTargetSpeed;

		// Velocity is rebuilt from the steer vector every frame, so movement always follows
		// _steerAngle.
		_v.Set(_steerVector.x,_steerVector.y).Normalize();
		_v.Set(_v.x * _speed,_v.y * _speed);
		
		_p.x += _v.x*inElapsedSeconds;
		_p.y += _v.y*inElapsedSeconds;
		
		Position = _p;
		_animation.UpdateAnimation(inElapsedSeconds, inCurrentUpdateTick, _speed, Position, _steerAngle);
	}

	public void ResetTarget()
	{
		_targetAngle = _steerAngle;
		_controlVector.Set(Mathf.Cos(_targetAngle),Mathf.Sin(_targetAngle));
	}

	/// <summary>
	/// Eating only caps speed at EffectiveMaxSpeed and stops acceleration. The heading is kept.
	/// </summary>
	public virtual void Eat(PreyBaseClass inPrey)
    {
        float range = EffectiveMaxSpeed;
        if(_speed > range) {
            _scalarAcceleration = 0;
            _speed = range;
			// Do not change steering anglle
            _v.Set(_steerVector.x, _steerVector.y).Normalize().Scale(_speed);
        }
    }
	
	/// <summary>
	/// The speed rules depend on input. With no tap, drag decays speed towards MIN_SPEED. When
	/// dragging, drag applies with floors. A lunge accelerates up to 300. Otherwise speed
	/// accelerates up to EffectiveMaxSpeed.
	/// </summary>
	public virtual void FrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inTap, PreyBaseClass inPreyTouched)
	{
		MovingFrameUpdate(inCurrentUpdateTick);
		_remoteControl = false;

		ControlUpdate(inElapsedSeconds, inTap, null);

		// Calculate forward speed
		float range = EffectiveMaxSpeed;

		if(inTap == null)
		{
			// When not tapping keep a minimum speed and let drag slow us down
			if(_speed < MIN_SPEED)
			{
				_speed = MIN_SPEED;
				_v.Set(_steerVector.x, _steerVector.y).Normalize().Scale(_speed);
			}
			else if(_speed > MIN_SPEED)
			{
				_scalarAcceleration = 0;
				// The clamp keeps the multiplier from going negative on long frames. For example,
				// drag 1.2 at 0.016 s keeps 0.9808 of the velocity. Speed may dip below MIN_SPEED
				// here and is raised on the next untapped frame.
				float t = _drag * inElapsedSeconds;
				if(t > 1)
				{
					t = 1;
				}
                float integralMul = 1 - t;
                _v.Scale(integralMul);
				_speed = _v.length;
			}
		}
		else if(_dragging)
		{
			_scalarAcceleration = 0;
			float t = _drag * inElapsedSeconds;
			if(t > 1)
			{
				t = 1;
			}
			float integralMul = 1 - t;
			// A single frame loses at most half the speed, however long it was.
			if(integralMul < 0.5)
			{
				integralMul = 0.5f;
			}
			_speed = _v.length * integralMul;
            // For example, a max speed of 192.5 gives a floor of 77.
            if(_speed < range * 0.4) {
                // Ensure that we go at a decent clip, otherwise it's the same speed as not dragging anyway!
                _speed = range * 0.4f;
            }
			_v.Set(_steerVector.x, _steerVector.y).Normalize().Scale(_speed);
		}
		else if(IsLunging(inTap, inPreyTouched))
		{
			_scalarAcceleration = EffectiveLungeAcceleration; // Making up a new concept for now. We may want to redesign the dynamics of lunging here.
			_speed += _scalarAcceleration * inElapsedSeconds;
			// The 300 cap ignores EffectiveMaxSpeed, so a lunge can exceed it. The next plain
			// accelerating frame clamps speed back to range.
			if(_speed > 300)
			{
				_speed = 300;
			}
			if(_speed < MIN_SPEED)
			{
				_speed = MIN_SPEED;
			}
			_v.Set(_steerVector.x,_steerVector.y).Normalize().Scale(_speed);
		}
		else
		{
			// Accelerate up to the maximum speed.
			_scalarAcceleration = _maxAcceleration;
			_speed += _scalarAcceleration * inElapsedSeconds;
			if(_speed > range)
			{
				_speed = range;
			}
			if(_speed < MIN_SPEED)
			{
				_speed = MIN_SPEED;
			}
			_v.Set(_steerVector.x,_steerVector.y).Normalize().Scale(_speed);
		}
		
		_p.x += _v.x * inElapsedSeconds;
		_p.y += _v.y * inElapsedSeconds;
		
		Position = _p;

		_animation.UpdateAnimation(inElapsedSeconds, inCurrentUpdateTick, _speed, Position, _steerAngle, _eyesForcedClosed);		
	}

	/// <summary>
	/// A lunge needs live, edible prey under the tap, within EffectiveLungeRange and within π/5
	/// (36°) of the heading. This also overwrites _vectorToPrey.
	/// </summary>
	public bool IsLunging(Vec2 inTap, PreyBaseClass inPreyTouched)
	{
		_vectorToPrey.Set(inTap.x - _p.x, inTap.y - _p.y);
		if(inPreyTouched != null && inTap != null && !inPreyTouched.IsDead && inPreyTouched.Edible &&
			_vectorToPrey.length < EffectiveLungeRange && Mathf.Abs(_steerVector.RangedAngleBetween(_vectorToPrey)) < (float)(Math.PI/5))
		{
			return true;
		}

		return false;
	}

	public float EffectiveMaxSpeed
	{
		get
		{
			if(Genetics == null)
			{
				return 0;
			}

			Attribute speedAttribute = Genetics.SpeedAttribute;
			float value = _effects.CombinedEffect.speed_normal * speedAttribute.Value + _effects.CombinedEffect.speed_normal_add;
            // With unit effects and an attribute value of 10, this gives 1.5 × 1 × 75 + 80 =
            // 192.5. A value of 0 gives 80, and there is no upper clamp.
            return 1.5f * (value / 10) * 75 + 80;
		}
	}
	
	public float EffectiveMaxTurnSpeed
	{
		get
		{
			if(Genetics == null)
			{
				return 0;
			}

			Attribute turnSpeedAttribute = Genetics.AgilityAttribute;
			if(turnSpeedAttribute == null)
			{
				return 0;
			}

			float value = _effects.CombinedEffect.turn_rate * turnSpeedAttribute.Value + _effects.CombinedEffect.turn_rate_add;
			// Clamped at 10, so the rate is at most 4.8 rad/s. A value of 0 gives 0.7.
			if(value > 10)
			{
				value = 10;
			}

			return value/10 * 4.1000004f + 0.7f;
		}
	}
	
	public float EffectiveLungeRange
	{
		get
		{
			if(Genetics == null)
			{
				return 0;
			}
			
			Attribute turnSpeedAttribute = Genetics.AgilityAttribute;

			float value = _effects.CombinedEffect.turn_rate * turnSpeedAttribute.Value + _effects.CombinedEffect.turn_rate_add;

			// 50 at value 0 and 100 at value 10, with no clamp. This is driven by agility, not
			// speed.
			return value/10 * 50 + 50;
		}
	}
	
	public float EffectiveLungeAcceleration
	{
		get
		{
			if(Genetics == null)
			{
				return 0;
			}
			
			Attribute turnSpeedAttribute = Genetics.AgilityAttribute;

			float value = _effects.CombinedEffect.turn_rate * turnSpeedAttribute.Value + _effects.CombinedEffect.turn_rate_add;

			// 250 at value 0 and 800 at value 10.
			return value/10 * 550 + 250;
		}
	}

	//Getter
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

	public GeneticsClass Genetics{
		get{
			return _genetics;
		}
	}

	protected Vec2 SteerVector
	{
		get
		{
			return _steerVector;
		}
	}

	protected float DragonHeadRotation
	{
		get
		{
			// localEulerAngles are in degrees, so the 90 offset is a quarter turn.
			return _animation.GetBones()[(int)DragonAnimationClass.eSpine.Head].localEulerAngles.z + 90;
		}
	}

	/// <summary>
	/// The getter reads 0 and the setter is ignored until Initialise has found the animation.
	/// </summary>
	public override float alpha
	{
		set
		{
			if(_animation != null)
			{
				_animation.alpha = value;
			}
		}
		get
		{
			if(_animation != null)
			{
				return _animation.alpha;
			}
			else
			{
				return 0;
			}
		}
	}

	public override Vec2 GetStickablePosition(int inSpineId, Vec2 inResult = null)
	{
		//Get a position of a spine inside the dragon as a Vec2 in POND coordinates
		//This is a stickable position, because objects can be stick on it.
		Transform[] bones = _animation.GetBones();
		// inSpineId indexes the bone array directly and is not range-checked here.
		Transform t = bones[inSpineId];
		//Local Position
		Vector3 p = t.position;
		//Note! need 'point' instead of 'three' because we are going to transform into root space that only need x and y
		Vector2 point = TempObjectsPool._point;
		point.Set(p.x, p.y);

		//Translation
		point = _pond.Environment.transform.InverseTransformPoint(point);

		// Callers can pass a reusable inResult to avoid allocating.
		if(inResult == null)
		{
			inResult = new Vec2(0, 0);
		}

		//The result will be X & Y in POND coordinate
		inResult.Set(point.x, point.y);

		return inResult;
	}
	
    // Return desired angle of travel avoiding all object in the object list as 'swoosh'
    // p is the location of the dragon in the environment
    // steerAngle is the desired angle of travel (in radians)
    // Still in development, not necessarily working well...
    public static float AvoidObstacles(float inX, float inY, float inSteerAngle, List<DecorationClass> inObstacleList, int inDomainRadius = 0)
    {
        float outputAngle = float.MaxValue;
        List<float> angles = new List<float>();
        List<float> thetas = new List<float>();

		// Squared distances avoid a square root.
		if(inDomainRadius > 0 && inX * inX + inY * inY > inDomainRadius * inDomainRadius)
		{
			inSteerAngle = Mathf.Atan2(inY, inX) + (float)Math.PI;
			return inSteerAngle;		
		}

        float theta = 0;

        foreach (DecorationClass decoration in inObstacleList)
        {
            float radius = DragonControlClass.PLANT_RADIUS;
			TempObjectsPool._vector2.Set(decoration.transform.position.x - inX, decoration.transform.position.y - inY);
            float distance = TempObjectsPool._vector2.length;
            if (distance < 380)
            {
                float angle = TempObjectsPool._vector2.AngleInRadians;
                theta = Mathf.Atan2(radius, distance);
                if(theta < 0) {
                    GameClass.HandleError("negative theta value. theta=" + theta, true);
                }
                angles.Add(angle);
                thetas.Add(theta);
            }
        }

        if (angles.Count == 0)
        {
            return outputAngle;
        }

        // Merge overlapping obstacles
        for (int i = angles.Count - 1; i > 0; --i)
        {
            for (int j = i - 1; j >= 0; --j)
            {

                float angleI = angles[i];
                float angleJ = angles[j];
                float thetaI = thetas[i];
                float thetaJ = thetas[j];

                // Overlapping arcs are replaced by their union at j and i is removed. Because i
                // counts down, the indices below it stay valid.
                if (Mathf.Abs(angleI - angleJ) < thetaI + thetaJ)
                {
                    // Exceedingly basic right now, assumes that two objects separately blocking the avenue of escape
                    // would actually merge into one long "hill" behing which is a valid escape route.
                    // Obviously if we had three separate mountains in a row you could still end up cornered like a fool
                    float a = Mathf.Min(angleI - thetaI, angleJ - thetaJ);
                    float b = Mathf.Max(angleI + thetaI, angleJ + thetaJ);
                    angles[j] = (a + b) / 2;
                    thetas[j] = (b - a) / 2;
                    angles.RemoveAt(i);
                    thetas.RemoveAt(i);
                    break;
                }
            }
        }

        // Next determine on which side of the object we will be travelling (standard is that we try to pass the nearest end of the close hills).
        float steerAngle = inSteerAngle;
        // C# % keeps the sign, so negatives are shifted into [0, 2π).
        steerAngle = steerAngle % (float)(Math.PI * 2);
        if (steerAngle < 0)
        {
            steerAngle += (float)(Math.PI * 2);
        }
        float diffToClosestObstacle = (float)(2 * Math.PI);
        float closestObstacleAngle = float.MaxValue;
        float closestAngleDefaultDestination = steerAngle;
		float directionOfSaftey = 0;

		float nextObstacleAngle, nextObstacleTheta;
        // Picks the obstacle edge nearest the steer angle. -1 means passing by the lower-angle
        // edge and +1 by the higher-angle edge.
        for (int i = angles.Count - 1; i >= 0; --i)
        {
            nextObstacleAngle = angles[i];
            nextObstacleTheta = thetas[i];

            //clockwise
            if (Mathf.Abs(steerAngle - (nextObstacleAngle - nextObstacleTheta)) < diffToClosestObstacle)
            {
                diffToClosestObstacle = Mathf.Abs(steerAngle - (nextObstacleAngle - nextObstacleTheta));
                closestAngleDefaultDestination = nextObstacleAngle - nextObstacleTheta;
                closestObstacleAngle = nextObstacleAngle;
                directionOfSaftey = -1;
            }
            //counterclockwise
            if (Mathf.Abs(steerAngle - (nextObstacleAngle + nextObstacleTheta)) < diffToClosestObstacle)
            {
                diffToClosestObstacle = Mathf.Abs(steerAngle - (nextObstacleAngle + nextObstacleTheta));
                closestAngleDefaultDestination = nextObstacleAngle + nextObstacleTheta;
                closestObstacleAngle = nextObstacleAngle;
                directionOfSaftey = 1;
            }
        }
		if(directionOfSaftey == 0)
		{
			GameClass.HandleError("directionOfSaftey = 0, " + theta, true);
		}

        // Now determine the next obstacle we'd hit in that direction - or if there is not one then head that way
        float nextAngleAfterClosest = float.MaxValue;
        float thetaOfNextAngle = float.MaxValue;
        
        if (angles.Count <= 1)
        {
            // With one arc, the steer angle is kept if it is already past the chosen edge on the
            // safe side. Otherwise the heading goes 0.3π (54°) beyond that edge.
            if(((steerAngle - closestAngleDefaultDestination) * directionOfSaftey) > 0) {
                outputAngle = steerAngle;
            }
            else {
                outputAngle = closestAngleDefaultDestination + (float)(0.3 * Math.PI) * directionOfSaftey;
            }
        }
        else
        {
            diffToClosestObstacle = (float)(2 * Math.PI);
            for (int i = angles.Count - 1; i >= 0; --i)
            {
                nextObstacleAngle = angles[i];
                nextObstacleTheta = thetas[i];

                // Finds the nearest obstacle beyond the closest one in the safe direction.
                // thetaOfNextAngle holds that obstacle's near edge angle, not a half-width.
                if (((nextObstacleAngle - closestObstacleAngle) * directionOfSaftey) > 0)
                {
                    if (Mathf.Abs(nextObstacleAngle - closestObstacleAngle) < diffToClosestObstacle)
                    {
                        diffToClosestObstacle = Mathf.Abs(nextObstacleAngle - closestObstacleAngle);
                        nextAngleAfterClosest = nextObstacleAngle;
                        thetaOfNextAngle = nextObstacleAngle - directionOfSaftey * nextObstacleTheta;
                    }
                }
            }

            // If there is no obstacle next to the closest obstacle in the direction or orbit, meaning there is no
            // blocked segment of total circumference, we need to consider what happens if we orbit the other way!
            if (nextAngleAfterClosest == float.MaxValue)
            {
                if (directionOfSaftey > 0)
                {
                    // Shifting by 2π against the safe direction lets arcs across the 0/2π wrap
                    // count as lying beyond.
                    closestObstacleAngle -= (float)(2 * Math.PI);
                    closestAngleDefaultDestination -= (float)(2 * Math.PI);
                }
                else
                {
                    closestObstacleAngle += (float)(2 * Math.PI);
                    closestAngleDefaultDestination += (float)(2 * Math.PI);
                }
                diffToClosestObstacle = (float)(2 * Math.PI);

                for (int i = angles.Count - 1; i >= 0; --i)
                {
                    nextObstacleAngle = angles[i];
                    nextObstacleTheta = thetas[i];

                    if (((nextObstacleAngle - closestObstacleAngle) * directionOfSaftey) > 0)
                    {
                        if (Mathf.Abs(nextObstacleAngle - closestObstacleAngle) < diffToClosestObstacle)
                        {
                            diffToClosestObstacle = Mathf.Abs(nextObstacleAngle - closestObstacleAngle);
                            nextAngleAfterClosest = nextObstacleAngle;
                            thetaOfNextAngle = nextObstacleAngle - directionOfSaftey * nextObstacleTheta;
                        }
                    }
                }
                if (nextAngleAfterClosest == float.MaxValue)
                {
					//This is an exception!!
					//Before crash the game, we KNOW its a special exception cause by repeated thetas.
					//So if the repeated thetas is detected, just use them and keep going
					if(angles.Count != 2 || angles[0] != angles[1])
					{
						GameClass.HandleError("nextObstacleAngle not found. problemAngles=" + JsonUtility.ToJson(angles), true); // FYI this is a very rare crash that has not been entirely figured out yet.
					}
                }
            }
        }
        if (outputAngle == float.MaxValue)
        {
            // Head halfway between these two angles, unless already heading between them
            if (((steerAngle - closestAngleDefaultDestination) * directionOfSaftey) <= 0 ||
                ((thetaOfNextAngle - steerAngle) * directionOfSaftey) <= 0)
            {
                // Midpoint of the gap between the two edges. For example, edges at 1.0 and 2.0
                // give 1.5.
                outputAngle = (closestAngleDefaultDestination + thetaOfNextAngle) * .5f;
            }
        }
        return outputAngle;
    }
}
