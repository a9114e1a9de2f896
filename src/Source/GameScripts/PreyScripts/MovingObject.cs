using UnityEngine;
using lib.utils;

// The base of everything that swims in a pond: its position, velocity and acceleration in pond units,
// its speed and heading, and the effects (boosts, stickies) acting on it.
public class MovingObject : EasyMonoBehaviour
{
	protected Vec2 _p = new Vec2(0f, 0f);
	protected Vec2 _v = new Vec2(0f, 0f);
	protected Vec2 _a = new Vec2(0f, 0f);
	protected float _speed;
	protected float _steerAngle;
	protected bool _dead;
	protected EffectsClass _effects = new EffectsClass();
	protected PondClass _pond;

	public bool AllowToStickOn { get; set; } = true;

	public void Initialise()
	{
		_pond = PondClass.Obj;
		_p = new Vec2(x, y);
		_v = new Vec2(0f, 0f);
		_a = new Vec2(0f, 0f);
		_speed = 0f;
		_dead = false;
		_effects = new EffectsClass();
	}

	// Drops the effects whose time is over.
	protected void MovingFrameUpdate(int inCurrentTick)
	{
		_effects.CheckEffectExpiry(inCurrentTick);
	}

	public Vec2 Position
	{
		get { return _p; }
		set
		{
			_p.Set(value.x, value.y);
			base.SetXY(_p.x, _p.y);
		}
	}

	public override void SetXY(float inX, float inY)
	{
		_p.Set(inX, inY);
		base.SetXY(inX, inY);
	}

	public Vec2 Velocity
	{
		get { return _v; }
	}

	public float Speed
	{
		get { return _speed; }
	}

	public virtual float SteerAngle
	{
		get { return _steerAngle; }
		set { _steerAngle = value; }
	}

	public bool IsDead
	{
		get { return _dead; }
	}

	public EffectsClass Effects
	{
		get { return _effects; }
	}

	// Where a sticky prey holds on: by default the object's own position.
	public virtual Vec2 GetStickablePosition(int inSpineId, Vec2 inResult = null)
	{
		if (inResult == null)
		{
			inResult = new Vec2(0f, 0f);
		}
		return inResult.Copy(_p);
	}
}
