using UnityEngine;
using lib.utils;

// A mate that visits the player's koi: it woos the koi (swims to it); when the koi swims along beside it
// mating starts (the server then lays the egg); if the koi charges at it or takes too long it loses interest
// and swims away. The game's opening pair (trigger fids below 0) swim about the pond centre and mate by themselves.
public class PartnerFishClass : FishControlClass
{
	public const uint IDLE = 0u;
	public const uint LEAVING = 1u;
	public const uint WOOING = 2u;
	public const uint MATING = 3u;

	private const float WOOING_PATIENCE_SECONDS = 120.0f;	// WooingFactor reaches 1 after this long
	private const float MATING_DISTANCE = 120.0f;
	private const float MATING_HEADING_DOT = 0.7f;			// how alike both koi must be heading
	private const float OPENING_PAIR_SECONDS = 4.0f;

	private uint _state = IDLE;
	private FishControlClass _target;
	private int _triggerFid;
	private float _wooingFactor;
	private float _idleSeconds;
	private bool _matingTriggered;
	private bool _spurned;
	private Vec2 _goal = new Vec2(0, 0);

	public void Initialise(GeneticsClass inGenetics, float inInitialOrientationInRadians, int inTriggerFid)
	{
		if (transform.parent == null && PondClass.Obj != null)
		{
			transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.OtherFish).transform);
		}
		_triggerFid = inTriggerFid;
		// The opening pair start 150 units back along their heading so they swim in towards the
		// centre; orientation 0 starts at (-150, 0) facing +x. Other partners start at the origin.
		float distance = inTriggerFid < 0 ? 150.0f : 0.0f;
		base.Initialise(inGenetics, -Mathf.Cos(inInitialOrientationInRadians) * distance, -Mathf.Sin(inInitialOrientationInRadians) * distance, inInitialOrientationInRadians);
	}

	public void ChangeState(uint inState, FishControlClass inTarget)
	{
		_state = inState;
		_target = inTarget;
		if (inState == WOOING)
		{
			_wooingFactor = 0.0f;
		}
	}

	public override void RemoteFrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inControlTarget, bool inForceFlowMode, float inTargetSpeed = -1.0f)
	{
		if (_state == WOOING && _target != null)
		{
			// Grows by elapsed/120 each frame, so 60 s of wooing gives 0.5. Nothing here caps it
			// at 1.
			_wooingFactor += inElapsedSeconds / WOOING_PATIENCE_SECONDS;
			inControlTarget = _goal.Set(_target.x, _target.y);
			if (IsSwimmingAlong(_target))
			{
				_matingTriggered = true;
				ChangeState(MATING, _target);
				PondClass.Obj.MateWithMe(this);
				if (GameClass.Obj != null)
				{
					GameClass.Obj.CommunicationsTickHandler();
				}
			}
		}
		else if (_state == LEAVING)
		{
			// away from the koi (or the pond centre)
			Vec2 from = PondClass.Obj != null && PondClass.Obj.Fish != null ? PondClass.Obj.Fish.Position : _goal.Set(0, 0);
			// Mirrors the source through this fish: at (10, 0), fleeing (0, 0), the goal is (20,
			// 0). from may be _goal itself, which works because the arguments are read before Set
			// runs.
			inControlTarget = _goal.Set(x + (x - from.x), y + (y - from.y));
		}
		else if (_state == IDLE && _triggerFid < 0 && PondClass.Obj != null && PondClass.Obj.PartnerFish == this && !PondClass.Obj.IsMating && PondClass.Obj.Egg == null)
		{
			_idleSeconds += inElapsedSeconds;
			if (_idleSeconds >= OPENING_PAIR_SECONDS)
			{
				_matingTriggered = true;
				_state = MATING;
				PondClass.Obj.MateWithMe(this);
			}
		}
		base.RemoteFrameUpdate(inElapsedSeconds, inCurrentUpdateTick, inControlTarget, inForceFlowMode, inTargetSpeed);
	}

	private bool IsSwimmingAlong(FishControlClass inFish)
	{
		float dx = inFish.x - x;
		float dy = inFish.y - y;
		// Distances are compared squared (120² = 14400). A still fish fails here, which also keeps
		// the division below from dividing by zero.
		if (dx * dx + dy * dy > MATING_DISTANCE * MATING_DISTANCE || inFish.Velocity.length == 0 || Velocity.length == 0)
		{
			return false;
		}
		// Cosine of the angle between the two headings; above 0.7 means within about 45.6 degrees.
		float dot = (inFish.Velocity.x * Velocity.x + inFish.Velocity.y * Velocity.y) / (inFish.Velocity.length * Velocity.length);
		return dot > MATING_HEADING_DOT;
	}

	public void StopWooingOrMating()
	{
		if (_state == WOOING || _state == MATING)
		{
			ChangeState(LEAVING, null);
		}
	}

	public uint State
	{
		get { return _state; }
	}

	public float WooingFactor
	{
		get { return _wooingFactor; }
	}

	public int TriggerFid
	{
		get { return _triggerFid; }
	}

	public bool MatingTriggered
	{
		get { return _matingTriggered; }
	}

	public bool Spurned
	{
		get { return _spurned; }
		set
		{
			// Setting the flag to false does not restart wooing.
			_spurned = value;
			if (value)
			{
				StopWooingOrMating();
			}
		}
	}
}
