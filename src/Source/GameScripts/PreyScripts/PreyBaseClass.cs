/*
 * Runs one prey creature in the pond, and the same object is reset and reused for each life.
 * Initialise reads the prey's JSON data once. AddToPond calls RunTimeReset, which re-randomises
 * the attributes, and then picks a start position. Subclasses call InitialBehavior to set up the
 * field of view, starting velocity and acceleration. Each frame, FrameUpdate refreshes the shared
 * fish position and runs UpdateStatus, which moves the prey between NORMAL, PREDATOR_DETECTED and
 * FATAL by its distance from the fish; then UpdateVelocity turns it in steps towards a weighted
 * mix of pulls, caps its speed and shows it only near the camera view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;
using SimpleJSON;



[RequireComponent(typeof(AnimationAddOn))]
public abstract class PreyBaseClass : MovingObject
{
	protected string _debugText = string.Empty;
	/// <summary>
	/// Status values kept in _status, ordered from calm to most danger; UpdateStatus picks one by
	/// comparing the fish distance with distance_detect and distance_fatal.
	/// </summary>
	public const int NORMAL = 0;
	public const int PREDATOR_DETECTED = 1;
	public const int FATAL = 2;
	private const int TICKS_IN_ONE_SECOND = 1000;

	// raw data
	protected Animation _animation;
	protected PreyAttributesClass _attributes;
	/// <summary>
	/// Raised by Die with this prey as the sender, after the object has been deactivated.
	/// </summary>
	public System.EventHandler PreyDiedEvent;


	// controlling per frame
	float _targetingFish;
	/// <summary>
	/// Weights from the prey data that scale the fish, hiding-plant and stinging-plant pulls in
	/// AboutToTurnSoGetNewTargetAngle; a weight of zero switches that pull off.
	/// </summary>
	float _targetingHidingPlant;
	float _targetingStingingPlant;
	// save vector for less new and release
	protected Vec2 _vFromFishToPrey = new Vec2(0, 0);
	protected Vec2 _unit = new Vec2(0,0);
	protected Vec2 _tmp = new Vec2(0,0);
	// cached vectors for calculation
	protected Vec2 _vectorToTurnAdditional;
	Vec2 _vectorToFish;
	Vec2 _vectorToHidingPlant;
	Vec2 _vectorToStingingPlant;
	Vec2 _vectorToPondCentre;

	// can configure these parameters for different prey:
	protected float _lastDistanceFromPlayer;
	protected bool _ableToChangeDirectionInDanger;
	protected float _sightDistance = 100;  // units
	protected float _sightSector = (float)Math.PI / 3;  // radians
	protected bool _needToChangeDirectionNow;

	protected PreyRawAttributesClass _effectOfInedible;
	int _id;
	protected int _xpPoint;
	protected int _preyType;

	protected bool _inTarget;
	protected bool _lastInTarget;

	/// <summary>
	/// Static, so every prey shares one fish position; FrameUpdate refills it each frame, and each
	/// Initialise replaces it with a fresh zero vector.
	/// </summary>
	protected static Vec2 _cachedFishPosition;
	protected int _status;
	protected int _lastStatus;
	/// <summary>
	/// Turn state: _eachTurnAngle is the rotation applied per frame, _accumulateTurnAngle is the
	/// total applied so far, and _targetAngle is the signed relative turn in [-π, π].
	/// </summary>
	protected float _eachTurnAngle;
	protected float _accumulateTurnAngle;
	protected float _targetAngle;
	protected bool _isTurning;   // if it is turning; as opposed to when it is finishing of the turning

	/// <summary>
	/// Seconds since the last turn; UpdateVelocity starts a new turn once this reaches
	/// TurnCooldown.
	/// </summary>
	protected float _time_count_to_turn;

	protected DecorationClass _hidingPlace;
	protected DecorationClass _stingingPlace;

	protected FieldOfViewClass _fOV;
	protected static PreyManagerClass _preyManager;

	protected bool _initialised;

	float _sin;
	float _cos;
	JSONClass _preyData;

	/// <summary>
	/// Throw unless a subclass overrides them.
	/// </summary>
	public virtual float width() { throw new NotSupportedException(); }
	public virtual float height() { throw new NotSupportedException(); }
	public virtual float size { get { throw new NotSupportedException(); } }

	protected PreyBaseClass ()
	{
	}

	[SerializeField]
	protected System.Collections.Generic.List<GameObject> _preyDisplay = new System.Collections.Generic.List<GameObject>();
	/// <summary>
	/// Call once before AddToPond. Stores the fixed per-type values, keeps inData for RunTimeReset
	/// to re-roll from, and parents the transform under the stickies or prey holder, which is what
	/// IsInPond tests.
	/// </summary>
	public virtual void Initialise(PondClass inPond, int inType, JSONNode inData) { 
		base.Initialise();
		_animation = GetComponent<Animation>();
		// there is only one prey manager per pond
		_preyManager = _pond.PreyManager;

		_preyType = inType;

		// prepare prey attributes
		_xpPoint = inData["xp"].AsInt;
		_targetingFish = inData["targeting_fish"].AsFloat;
		_targetingHidingPlant = inData["targeting_hiding_plant"].AsFloat;
		_targetingStingingPlant = inData["targeting_stinging_plant"].AsFloat;
		_id = inData["id"].AsInt;
		_vectorToFish = new Vec2(0,0);
		_vectorToHidingPlant = new Vec2(0,0);
		_vectorToStingingPlant = new Vec2(0,0);
		_vectorToPondCentre = new Vec2(0,0);
		_vectorToTurnAdditional = new Vec2(0,0);

		_attributes = new PreyAttributesClass();
		_attributes.RawAttributes = new PreyRawAttributesClass();
		_attributes.Effects = _effects; // copy reference not clone

		_preyData = (JSONClass)inData;
		// Replaces the shared fish position for all prey, not just this one.
		_cachedFishPosition = new Vec2(0,0);

		if (this is PreyStickyClass) {
			transform.parent = _pond.GetHolder(PondClass.eHolder.Stickies).transform;
        } else {
			transform.parent = _pond.GetHolder(PondClass.eHolder.Prey).transform;
        }
	}

	/// <summary>
	/// Prepares the prey for a new life: hides it, clears the movement buffers, refreshes the fish
	/// position and removes any inedible effect. It then re-rolls each known attribute from the
	/// saved JSON: base values get ±10% noise, while "_add" values and edible are copied unchanged.
	/// Keys not listed are ignored.
	/// </summary>
	protected virtual void RunTimeReset() {
		// deactivate visual rep
		gameObject.SetActive(false);

		//change active state,and current target
		_dead = false;

		// cached objects for performance optimization:
		// reuse objects, don't new object on every-frame calculation:
		_vFromFishToPrey.Set(0, 0);
		_unit.Set(0, 0);
		_a.Set(0, 0);
		_v.Set(0, 0);
		_p.Set(0, 0);
		_vectorToFish.Set(0, 0);
		_vectorToHidingPlant.Set(0, 0);
		_vectorToStingingPlant.Set(0, 0);
		// Filled before any status check so the first CanSeePredator uses the current fish
		// position.
		PondClass.Obj.GetFishPosition(_cachedFishPosition);

		// Drops the inedible effect a previous life may have left on the shared effects list.
		MakeMeEdible(true);

		foreach (string key in _preyData.keys)
		{
			float inValue = _preyData[key].AsFloat;
			switch (key)
			{
			case "distance_detect":
				_attributes.RawAttributes.distance_detect = RandomiseAttribute(key, inValue);
				break;
			case "distance_fatal":
				_attributes.RawAttributes.distance_fatal = RandomiseAttribute(key, inValue);
				break;
			case "speed_normal":
					_attributes.RawAttributes.speed_normal = RandomiseAttribute(key, inValue);
				break;
			case "speed_fast":
				_attributes.RawAttributes.speed_fast = RandomiseAttribute(key, inValue);
				break;
			case "speed_fastest":
				_attributes.RawAttributes.speed_fastest = RandomiseAttribute(key, inValue);
				break;
			case "acceleration":
				_attributes.RawAttributes.acceleration = RandomiseAttribute(key, inValue);
				break;
			case "turn_cooldown":
				_attributes.RawAttributes.turn_cooldown = RandomiseAttribute(key, inValue);
				break;
			case "turn_rate":
				_attributes.RawAttributes.turn_rate = RandomiseAttribute(key, inValue);
				break;
			case "edible":
				_attributes.RawAttributes.edible = inValue;
				break;


			case "distance_detect_add":
				_attributes.RawAttributes.distance_detect_add = inValue;
				break;
			case "distance_fatal_add":
				_attributes.RawAttributes.distance_fatal_add = inValue;
				break;
			case "speed_normal_add":
				_attributes.RawAttributes.speed_normal_add = inValue;
				break;
			case "speed_fast_add":
				_attributes.RawAttributes.speed_fast_add = inValue;
				break;
			case "speed_fastest_add":
				_attributes.RawAttributes.speed_fastest_add = inValue;
				break;
			case "acceleration_add":
				_attributes.RawAttributes.acceleration_add = inValue;
				break;
			case "turn_cooldown_add":
				_attributes.RawAttributes.turn_cooldown_add = inValue;
				break;
			case "turn_rate_add":
				_attributes.RawAttributes.turn_rate_add = inValue;
				break;
			case "edible_add":
				_attributes.RawAttributes.edible_add = inValue;
				break;
			}
		}
	}

	/// <summary>
	/// Uniform value within ±10% of inValue; for example, a speed_normal of 100 becomes something
	/// from 90 to 110.
	/// </summary>
	protected float RandomiseAttribute(string inKey, float inValue)
	{
		return UnityEngine.Random.Range(inValue * 0.9f, inValue * 1.1f);
	}

	public virtual bool CanBeEaten(FishControlClass inPredator) {
		return true;
	}

	/// <summary>
	/// With no field of view (distance_detect not positive in InitialBehavior) this is always
	/// false, so such prey stay NORMAL.
	/// </summary>
	public bool CanSeePredator() {
		if (_fOV == null)
			return false;
		return _fOV.CheckInside(_p, _cachedFishPosition, _vFromFishToPrey);
	}

	/// <summary>
	/// Reads _attributes, so it must run after RunTimeReset has filled them. The default sight
	/// sector is in radians.
	/// </summary>
	protected void InitialBehavior(float inSightSector = 5.24646f)
	{
		if (_attributes.distance_detect > 0)
		{
			_fOV = new FieldOfViewClass();
			_fOV.Initialise(this, _attributes.distance_detect, inSightSector);
		}

		if (_attributes.speed_normal != 0)
		{
            if (_attributes.acceleration != 0) {
				// With acceleration set, the prey starts at 60–90% of speed_normal; for example,
				// 100 gives 60 to 90. Its acceleration is 90–100% of the configured value.
				SetVelocity((UnityEngine.Random.Range(0f, 1f) * 0.3f + 0.6f) * _attributes.speed_normal);
                SetAcceleration((UnityEngine.Random.Range(0f, 1f) * 0.1f + 0.9f) * _attributes.acceleration);
            } else {
				SetVelocity(_attributes.speed_normal);
                // With the default direction this makes the acceleration a zero vector along _v.
                SetAcceleration(0f);
            }

			// change the start direction, let the prey face the way it is moving
			SteerAngle = _v.AngleInRadians;
		}
		_status = NORMAL;

		_initialised = true;
    }

	public bool CanAddToPond
	{
		get {
			return true;
		}
	}

	public bool IsInPond()
    {
		return base.transform.parent != null;
    }

	/// <summary>
	/// Resets the prey, then keeps drawing random positions until one lies within WorldMoveLimit of
	/// the world origin.
	/// </summary>
	public void AddToPond()
	{
		RunTimeReset();

		do {
			float x, y;
			if (PondClass.TEST_ENVIRONMENT) {
				x = UnityEngine.Random.Range(-0.5f, 0.5f);
				y = UnityEngine.Random.Range(-0.5f, 0.5f);
			} else {
				x = UnityEngine.Random.Range(-0.5f, 0.5f);
				y = UnityEngine.Random.Range(-0.5f, 0.5f);
				// Pushes each offset outside ±0.7 / ±0.6; for example, x = 0.2 becomes 0.9 and x =
				// -0.1 becomes -0.8, so spawns land away from the camera centre.
				x = x < 0 ? x - 0.7f : x + 0.7f;
				y = y < 0 ? y - 0.6f : y + 0.6f;
			}
			PondViewportClass camera = _pond.PondCamera;
			float centerX = camera.Center.x;
			float centerY = camera.Center.y;

			// Scales the offset by the pond size and shifts it by the camera centre.
			_p.x = x < 0 ? x * _pond.Width + centerX : x * _pond.Width + centerX;
			_p.y = y < 0 ? y * _pond.Height + centerY : y * _pond.Height + centerY;

		} while (_p.length > _pond.WorldMoveLimit);
	}

    protected void CalculatePowerPoint(float inPlayerLevel) {
    }

	/// <summary>
	/// With no direction, x is random in ±inSpeed and y is picked so the length equals inSpeed; for
	/// example, speed 10 and x = 6 give y = ±8. The steer angle then follows _v.
	/// </summary>
	protected void SetVelocity(float inSpeed, Vec2 inDirection = null) {
		if (inDirection == null) {
			float s = UnityEngine.Random.value < 0.5f ? -1 : 1;
			_v.x = s * UnityEngine.Random.value * inSpeed;
			s = UnityEngine.Random.value < 0.5 ? -1 : 1;
			_v.y = s * Mathf.Sqrt(inSpeed * inSpeed - _v.x * _v.x);
			SteerAngle = _v.AngleInRadians;

		} else {
			_v.CopyAndNormalize(inDirection);
			_v.Scale(inSpeed);
		}
		_speed = inSpeed;
	}
	/// <summary>
	/// Keeps the direction of _v and sets its length to inSpeed.
	/// </summary>
	protected void SetSpeed(float inSpeed) {
		_v.Normalize().Scale(inSpeed);
    }

	/// <summary>
	/// By default the acceleration points along the velocity, so it speeds the prey up in its
	/// direction of travel.
	/// </summary>
	protected void SetAcceleration(float inValue, Vec2 inDirection = null) {
		if (inDirection == null) {
			_a.CopyAndNormalize(_v);
		} else {
			_a.CopyAndNormalize(inDirection);
		}
		_a.Scale(inValue);
	}

	public void Eaten() {
		_inTarget = false;
		_lastInTarget = false;

        Die();
    }

	/// <summary>
	/// Setting _dead makes FrameUpdate return early from the next frame on.
	/// </summary>
	public void Die() {
		_dead = true;
		gameObject.SetActive(false);
		PreyDiedEvent?.Invoke(this, EventArgs.Empty);
	}

	// calculate vFishToPrey
	public Vec2 VectorFromFishToPrey(bool inNeedRecaculate = false) {
		if (inNeedRecaculate) {
			_vFromFishToPrey.x = _p.x - _cachedFishPosition.x;
			_vFromFishToPrey.y = _p.y - _cachedFishPosition.y;
		}

		return _vFromFishToPrey;
	}

	// called by a controlling class at each frame, pass in frame elapsed time
	// pass the info on cool down and animation speed control to FrameRender()
	//---------------------------------------------------------------------
	public void FrameUpdate(float inElapsedSeconds, int inCurrentTick) {
		// admin calculation every frame
		// from physics of movement:
		PondClass.Obj.GetFishPosition(_cachedFishPosition);

		if (_dead)
			return;

		MovingFrameUpdate(inCurrentTick);
		UpdateStatus(inElapsedSeconds);
		UpdateVelocity(inElapsedSeconds, inCurrentTick);

		// add movement to position and cycle if required
		if (!PondClass.TEST_ENVIRONMENT) {
			SetPosition(_p.x + _v.x * inElapsedSeconds, _p.y + _v.y * inElapsedSeconds);
		}

		// enable objects only when they are inside visible camera view 
		float checkArea_halfSize = _pond.Width / 4;
		if (_pond.PondCamera.IsInsideWater(_p, 2 * checkArea_halfSize, 2 * checkArea_halfSize)) {
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}

			FrameRender();
		} else if (gameObject.activeSelf) {
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Example with distance_detect 100 and distance_fatal 30: a fish at 50 gives
	/// PREDATOR_DETECTED, at 20 gives FATAL and at 120 gives NORMAL. Leaving NORMAL also needs the
	/// fish inside the sight sector; the other changes use distance only.
	/// </summary>
	protected virtual void UpdateStatus(float inElapsedSeconds) {
		if (_status == NORMAL) {
			// change status: when see predator
			if (CanSeePredator()) {
				if (_vFromFishToPrey.length <= _attributes.distance_fatal) {
					StatusChangedTo(FATAL);
				} else {
					StatusChangedTo(PREDATOR_DETECTED);
				}
			}
		} else if (_status == PREDATOR_DETECTED) {
			if (_vFromFishToPrey.length <= _attributes.distance_fatal) {
				StatusChangedTo(FATAL);
			} else if (_vFromFishToPrey.length > _attributes.distance_detect) {
				StatusChangedTo(NORMAL);
			}
		} else { // FATAL
			if (_vFromFishToPrey.length > _attributes.distance_detect) {
				StatusChangedTo(NORMAL);
			} else if (_vFromFishToPrey.length > _attributes.distance_fatal) {
				StatusChangedTo(PREDATOR_DETECTED);
			}
		}
    }


	/// <summary>
	/// Danger states record the current distance and, because TurnCooldown is then 0.1, preload the
	/// timer and target angle so a turn starts on the next same-status frame. Acceleration is
	/// realigned with the current velocity.
	/// </summary>
	protected void StatusChangedTo(int inStatus) {
		_status = inStatus;
		if (inStatus == NORMAL) {
			_time_count_to_turn = 0f;
		} else { //prey detect player
			_lastDistanceFromPlayer = _vFromFishToPrey.length;
			if (TurnCooldown > 0) {
				//add, assume pride only can turn once when detect status
				_time_count_to_turn = TurnCooldown;
				_targetAngle = AboutToTurnSoGetNewTargetAngle();
			}


            if (_attributes.acceleration != 0) {
				SetAcceleration(_attributes.acceleration);
            }

		}
    }
	/// <summary>
	/// Builds a desired heading from weighted pulls. Each pull fades linearly from its full weight
	/// at distance zero to nothing at distance_detect; for example, weight 2 at a quarter of
	/// distance_detect gives length 1.5. It returns the turn relative to SteerAngle, and as a side
	/// effect it records the chosen hiding and stinging plants.
	/// </summary>
	protected float AboutToTurnSoGetNewTargetAngle() {
		_vectorToFish.Set(0, 0);
		if (_pond.Fish != null && _targetingFish != 0) {
			_vectorToFish.Set(_pond.Fish.x - x, _pond.Fish.y - y);
			float vectorToFishLength = _vectorToFish.length;
			if (vectorToFishLength <= _attributes.distance_detect) {
				float magniture_Inversely_Proportional = 1 - vectorToFishLength / _attributes.distance_detect;
				_vectorToFish.Normalize().Scale(_targetingFish).Scale(magniture_Inversely_Proportional);
			} else {
				_vectorToFish.Set(0, 0);
			}
		}

		// 1. find the nearest sting plant
		float nearestDistancePow2;
		float distancePow2;
		float pos2plantX;
		float pos2plantY;
		int i = 0;
		// Get the vevtor to Sting Plant
		// check this first, in the case it is in the middle of 2 plants
		DecorationClass nearestStingingPlant = null;
		// The nearest-plant searches run only when the fish pull is non-zero, so without it both
		// plant pulls stay zero.
		if (_vectorToFish.length > 0.000001f) {
			List<DecorationClass> stingingPlants = _pond.DecorationManager.StingingPlants;
			// Squared distances are compared, starting from a very large value so the first plant
			// always wins.
			nearestDistancePow2 = 2147483647f;
			for (i = 0; i < stingingPlants.Count; i++) {
				DecorationClass plant = stingingPlants[i];
				pos2plantX = plant.x - _p.x;
				pos2plantY = plant.y - _p.y;
				distancePow2 = pos2plantX * pos2plantX + pos2plantY * pos2plantY;
				if (distancePow2 < nearestDistancePow2) {
					nearestDistancePow2 = distancePow2;
					nearestStingingPlant = plant;
				}
			}
		}
		DecorationClass nearestHidingPlant = null;
		if (_vectorToFish.length > 0.000001f) {
			List<DecorationClass> hidingPlants = _pond.DecorationManager.HidingPlants;
			nearestDistancePow2 = 2147483647f;
			for (i = 0; i < hidingPlants.Count; i++) {
				DecorationClass plant = hidingPlants[i];
				pos2plantX = plant.x - _p.x;
				pos2plantY = plant.y - _p.y;
				distancePow2 = pos2plantX * pos2plantX + pos2plantY * pos2plantY;
				if (distancePow2 < nearestDistancePow2) {
					nearestDistancePow2 = distancePow2;
					nearestHidingPlant = plant;
				}
			}
		}

		_vectorToStingingPlant.Set(0, 0);
		_stingingPlace = null;
		if (nearestStingingPlant != null && _targetingStingingPlant != 0) {
			_vectorToStingingPlant.Set(nearestStingingPlant.x - x, nearestStingingPlant.y - y);
			float vectorToStingingPlantLength = _vectorToStingingPlant.length;
			if (vectorToStingingPlantLength <= _attributes.distance_detect) {
				_vectorToStingingPlant.Normalize().Scale(_targetingStingingPlant).Scale(1 - vectorToStingingPlantLength / _attributes.distance_detect);
				_stingingPlace = nearestStingingPlant;
			} else {
				_vectorToStingingPlant.Set(0, 0);
			}
		}
		_vectorToHidingPlant.Set(0, 0);
		_hidingPlace = null;
		if (nearestHidingPlant != null && _targetingHidingPlant != 0) {
			_vectorToHidingPlant.Set(nearestHidingPlant.x - x, nearestHidingPlant.y - y);
			float vectorToHidingPlantLength = _vectorToHidingPlant.length;
			if (vectorToHidingPlantLength <= _attributes.distance_detect) {
				_vectorToHidingPlant.Normalize().Scale(_targetingHidingPlant).Scale(1 - vectorToHidingPlantLength / _attributes.distance_detect);
				_hidingPlace = nearestHidingPlant;
			} else {
				_vectorToHidingPlant.Set(0, 0);
			}
		}

		// try to adjust the direction so that it will not escape the visible area!
		// face to the center
		_vectorToPondCentre.Set(-_p.x, -_p.y);
		float _vectorToPondCentreLength = _vectorToPondCentre.length;

		float worldMoveLimit = PondClass.Obj.WorldMoveLimit;
		float distanceToKeepAwayFromPondMargin = 200;
		float distanceFromCurrentToPondCentre = worldMoveLimit - _vectorToPondCentreLength;
		// The centre pull starts within 200 units of WorldMoveLimit and grows to 10; for example,
		// limit 1000 and a prey 900 from the origin give a margin of 100, so the pull is 0.5 × 10
		// = 5.
		if (distanceFromCurrentToPondCentre > distanceToKeepAwayFromPondMargin) {
			_vectorToPondCentre.Set(0, 0);
		} else {
			float magniture_Inversely_Proportional = (1 - distanceFromCurrentToPondCentre / distanceToKeepAwayFromPondMargin);
			_vectorToPondCentre.Normalize().Scale(magniture_Inversely_Proportional * 10);
		}
		TempObjectsPool._vector2.Set(0, 0).Sum(_vectorToFish).Sum(_vectorToStingingPlant).Sum(_vectorToHidingPlant).Sum(_vectorToPondCentre).Sum(_vectorToTurnAdditional);
		float newAngleInRadian;
		// With all pulls cancelling out, a random heading in (-π, π) is used instead.
		if (TempObjectsPool._vector2.length == 0) { // random turn to pretend not detecting the player
			newAngleInRadian = ((UnityEngine.Random.Range(0f, 1f) < 0.5 ? -1 : 1) * UnityEngine.Random.Range(0f, 1f) * Mathf.PI);
		} else {
			newAngleInRadian = TempObjectsPool._vector2.AngleInRadians;
        }

		// Wraps the relative turn into [-π, π]; for example, a new angle of 3.0 and a steer of
		// -3.0 give 6.0, which becomes about -0.283.
		float targetAngle = (newAngleInRadian - SteerAngle) % (Mathf.PI * 2);
		while (targetAngle > Mathf.PI) {
			targetAngle -= Mathf.PI * 2;
		}
		while (targetAngle < -Mathf.PI) {
			targetAngle += Mathf.PI * 2;
		}
		return targetAngle;
	}

	/// <summary>
	/// The frame a status changes skips the timer logic, so a preloaded turn starts one frame
	/// later. With NORMAL and turn_cooldown 0, TurnCooldown is -1 and no periodic turns happen.
	/// PerformTurn and PerformMove run every frame either way.
	/// </summary>
	protected virtual void UpdateVelocity(float inElapsedSeconds, int inCurrentTick)
	{
		if (_lastStatus != _status) {
			// what if another prey status changed so that player will move in other direction? ignore this case to make game simple
		} else {  // _lastStatus == _status
			if (_status == FATAL) { // danger is not moving away
				// In FATAL, a fish that has closed to below the last distance divided by a random
				// 1–2 becomes the new reference distance and flags a direction change.
				if (_vFromFishToPrey.length < _lastDistanceFromPlayer / (UnityEngine.Random.value + 1f)) {
					_lastDistanceFromPlayer = _vFromFishToPrey.length;
					if (_ableToChangeDirectionInDanger) {
						_needToChangeDirectionNow = true;
					}
				}
            }

			if (TurnCooldown > 0) {

				_time_count_to_turn += inElapsedSeconds;

				if (_time_count_to_turn >= TurnCooldown) {
					// aboutToTurn
					_targetAngle = AboutToTurnSoGetNewTargetAngle();
					if (_attributes.turn_rate != 0) {
						// The step is fixed when the turn starts and reused on later frames; for
						// example, turn_rate 2 rad/s at 0.02 s gives 0.04 rad per frame, capped at
						// the whole target when the target is smaller.
						_eachTurnAngle = (_targetAngle < 0 ? -1 : 1) * Mathf.Min(_attributes.turn_rate * inElapsedSeconds, Mathf.Abs(_targetAngle));
                    } else {
						_eachTurnAngle = 0f;
                    }
					_accumulateTurnAngle = 0;
					_time_count_to_turn = 0;
					_needToChangeDirectionNow = false;

					_isTurning = true;


				}
			}


		}

		PerformTurn(inElapsedSeconds);
		PerformMove(inElapsedSeconds, inCurrentTick);
		_lastStatus = _status;
	}

    /// <summary>
    /// Rotates both velocity and acceleration by the same step, so speed and thrust keep their
    /// lengths while their direction changes.
    /// </summary>
    protected void PerformTurn(float inElapsedSeconds) {
		if (_isTurning) {
            /** Apply the turn/rotate operation, using matrix transformation
            / so to get sin/cos
            _v Rotate
            | cos(x)   -sin(x) |
            | sin(x)   cos(x)  |

            _a Rotate
            | cos(x)   -sin(x) |
            | sin(x)   cos(x)  |
              **/


            _sin = Mathf.Sin(_eachTurnAngle);
			_cos = Mathf.Cos(_eachTurnAngle);

			//_v scale,rotate
			_tmp.x = _v.x * _cos - _v.y * _sin;//cos(x)-sin(x)
			_tmp.y = _v.x * _sin + _v.y * _cos;//sin(x)+cos(x)
											   //_v translate
			_v.x = _tmp.x;
			_v.y = _tmp.y;

			//_a scale,rotate
			_tmp.x = _a.x * _cos - _a.y * _sin;
			_tmp.y = _a.x * _sin + _a.y * _cos;
			//_a translate
			_a.x = _tmp.x;
			_a.y = _tmp.y;

			_accumulateTurnAngle += _eachTurnAngle;
			// Stops once the accumulated turn reaches the target, overshooting by less than one
			// step; for example, target 0.1 in steps of 0.04 stops at 0.12.
			if (_targetAngle < 0 && _targetAngle >= _accumulateTurnAngle || _targetAngle > 0 && _targetAngle <= _accumulateTurnAngle) {
				_isTurning = false;
				_eachTurnAngle = 0;
				_targetAngle = 0;
			}

			// change the image to face the way which the prey is moving
			SteerAngle = _v.AngleInRadians;

		}
    }
	/// <summary>
	/// Applies acceleration, then caps speed at the status's maximum; LimitSpeed only ever slows
	/// the prey down. A zero maximum in the data falls back to 50 and reports an error on every
	/// such frame.
	/// </summary>
	protected virtual void PerformMove(float inElapsedSeconds, float inCurrentTick) {
		
		_v.x += _a.x * inElapsedSeconds;
		_v.y += _a.y * inElapsedSeconds;


		// change speed if the prey changed status.
		_speed = _v.length;
		float expectedSpeed = _status == NORMAL ? _attributes.speed_normal : (_status == FATAL ? _attributes.speed_fastest : _attributes.speed_fast);
		//if haven't set speed value in data, use default prey speed
		if (expectedSpeed == 0) {
			expectedSpeed = 50;
			GameClass.HandleError("Unset speed attribute.", true);
		}

		LimitSpeed(expectedSpeed);
	}

	public virtual void FrameRender() {
		
	}

	public void SetPosition(float inX, float inY) {
		_p.x = inX;
		_p.y = inY;
		// similar to the visual rep, the parent of the prey is the scene and is always at 0,0, it is the scene camera which moves
		// around the world.
		if (!PondClass.TEST_ENVIRONMENT || (x == 0 && y == 0)) {
			x = _p.x;
			y = _p.y;
		}
	}

	public int FoodPoints {
		get { return _xpPoint; }
	}

	public int Type {
		get { return _preyType; }
	}

	public string toString {
		get { return _debugText; }
	}

	/// <summary>
	/// Keeps the visual rotation, the stored angle and the field-of-view direction in step.
	/// </summary>
	public override float SteerAngle {
		set {
			rotationRadians = _steerAngle = value;
			if (_fOV != null)
				_fOV.SetRotateAngle(value);
		}
	}

	public bool InTarget {
		get {
			return _inTarget;
		}
		set {
			_inTarget = value;
		}
	}

	/// <summary>
	/// A maximum below 0.0001 stops the prey outright; otherwise an overspeed is scaled down, for
	/// example 150 against a maximum of 100 is scaled by 2/3.
	/// </summary>
	protected void LimitSpeed(float inMaxValue) {
		if (inMaxValue < 0.0001f) {
			_v.x = 0; _v.y = 0; _speed = 0;
			return;
		}
		if (_speed > inMaxValue) {
			_v.Scale(inMaxValue / _speed);
			_speed = inMaxValue;
		}

	}

	/// <summary>
	/// These getters return -1 when attributes are not yet created or the value is unset (zero).
	/// </summary>
	public float MaxSpeedNormal() {
		if (_attributes != null) {
			if (_attributes.speed_normal != 0) {
				return _attributes.speed_normal;
			}
		}
		return -1; //default
	}

	public float MaxSpeedFast() {
		if (_attributes != null) {
			if (_attributes.speed_fast != 0) {
				return _attributes.speed_fast;
			}
		}
		return -1; //default
	}

	public float MaxSpeedFastest() {
		if (_attributes != null) {
			if (_attributes.speed_fastest != 0) {
				return _attributes.speed_fastest;
			}
		}
		return -1; //default
	}

	public float MaxAngleTurn() {
		if (_attributes != null) {
			if (_attributes.turn_rate != 0) {
				return _attributes.turn_rate;
			}
		}
		return -1; //default
	}

	/// <summary>
	/// True only once _attributes exists and its edible value is positive.
	/// </summary>
	public bool Edible {
		get { return _attributes != null && _attributes.edible > 0; }
	}

	/// <summary>
	/// One inedible effect (edible 0) is created lazily and reused. It is added only if not already
	/// present, so repeated calls do not stack, and passing true removes it when present.
	/// </summary>
	protected void MakeMeEdible(bool inIsEdible) {
		if (inIsEdible == false && (_effectOfInedible == null || !_effects.HasEffect(_effectOfInedible))) {
			if (_effectOfInedible == null) {
				_effectOfInedible = new PreyRawAttributesClass();
				_effectOfInedible.edible = 0;
				_effectOfInedible.expiry = 0;
				_effectOfInedible.unique_id = 0;
			}
			_effects.AddEffect(_effectOfInedible);
		} else if (inIsEdible == true && _effects.HasEffect(_effectOfInedible)) {
			_effects.RemoveEffect(_effectOfInedible);
		}
	}

	/// <summary>
	/// Take 8-bit channels from a packed colour: bits 16–23, 8–15 and 0–7.
	/// </summary>
	private uint extractRed(uint c) {
		return (c >> 16) & 0x000000FF;
	}
	private uint extractGreen(uint c) {
		return (c >> 8) & 0x000000FF;
	}
	private uint extractBlue(uint c) {
		return (c) & 0x000000FF;
	}
	public bool IsTurning() {
		return _isTurning;
	}
	public float TargetAngleInRadians() {
		return _targetAngle;
	}
	/// <summary>
	/// NORMAL uses the configured cooldown, or -1 for no periodic turns; both danger states force
	/// 0.1 s, so the heading is re-evaluated about ten times a second.
	/// </summary>
	public float TurnCooldown {
		get {
			if (_status == NORMAL) {
				if (_attributes.turn_cooldown != 0) {
					return _attributes.turn_cooldown;
				}
				return -1;
			} else { //status changed
				return 0.1f;
			}
		}
	}
}
