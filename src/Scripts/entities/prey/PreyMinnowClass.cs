/*
 * Drives a minnow that wanders and darts while its status is 0 and otherwise moves as the base
 * prey does. In the calm state, a random turn starts whenever the turn counter passes
 * TurnCooldown. A dart starts whenever the dart counter passes _time_to_dart, and it allows
 * speed_fast until the fish has moved distance_detect from where the dart began.
 */
using UnityEngine;
using SimpleJSON;
using lib.utils;

public class PreyMinnowClass : PreyBaseClass
{
	private bool _isDarting = false;
	private float _time_count_to_dart = 0;
	private float _time_to_dart = 0;
	protected static Texture TextureData;
	private Vec2 _curDartDistance = new Vec2(0, 0);
	private Vec2 _posBeforeDart = new Vec2(0, 0);

	public PreyMinnowClass()
	{
	}

	private void Start()
	{
	}

	public override void Initialise(PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise(inPond, inType, inData);
		InitialBehavior(5.24646f);
	}

	public override void FrameRender()
	{

		base.FrameRender();
	}

	//Functions from Base class
	protected override void UpdateVelocity(float inElapsedSeconds, int inCurrentTick)
	{
		if (_status != 0)
		{
			base.UpdateVelocity(inElapsedSeconds, inCurrentTick);
		}
		else
		{
			_time_count_to_turn += inElapsedSeconds;
			_time_count_to_dart += inElapsedSeconds;
			SetAcceleration(_attributes.acceleration, null);
			if (_time_count_to_turn > TurnCooldown)
			{
				// The turn size is random in 0 to π with a random sign. Each step is capped at
				// turn_rate * elapsed: with a size of 1.0, a turn_rate of 2 and 0.1 s elapsed,
				// each step turns 0.2.
				float absChange = (UnityEngine.Random.value*(float)System.Math.PI);
				float sign = ((UnityEngine.Random.value < 0.5) ? -1 : 1);
				_targetAngle = sign * absChange;
				_eachTurnAngle = sign*Mathf.Min(_attributes.turn_rate*inElapsedSeconds, absChange);
				_accumulateTurnAngle = 0;
				_isTurning = true;
				_time_count_to_turn = 0;
			}

			PerformTurn(inElapsedSeconds);

			if (!_isDarting && _time_count_to_dart > _time_to_dart)
			{
				_isDarting = true;
				_time_count_to_dart = 0;
				_curDartDistance.Set(0, 0);
				_posBeforeDart.Set(_p.x, _p.y);
			}

			_v.x += (_a.x * inElapsedSeconds);
			_v.y += (_a.y * inElapsedSeconds);

			_speed = _v.length;
			if (_isDarting)
			{
				LimitSpeed(_attributes.speed_fast);
				_curDartDistance.Set(_p.x - _posBeforeDart.x, _p.y - _posBeforeDart.y);
				if (_curDartDistance.length > _attributes.distance_detect)
				{
					_isDarting = false;
					// Setting the counter to the cooldown makes a new turn start on the next
					// update, right after the dart ends.
					_time_count_to_turn = TurnCooldown;
				}
			}
			else
			{
				LimitSpeed(_attributes.speed_normal);
			}

			_lastStatus = _status;
		}
	}
	
	protected static JSONNode AnimationData = null;
}
