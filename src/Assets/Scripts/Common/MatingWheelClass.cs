using UnityEngine;
using lib.utils;

// Two koi mating: they circle a point in the pond (the camera follows it) until the egg is laid. The game's
// opening pair lays its egg by itself; a visiting mate waits for the server's egg (SpawnEggs).
public class MatingWheelClass
{
	private const float RADIUS = 60.0f;
	private const float SWIM_SPEED = 90.0f;
	private const float OPENING_EGG_SECONDS = 5.0f;

	private PondClass _pond;
	private Vec2 _position;
	private FishControlClass _fish1;
	private PartnerFishClass _fish2;
	private Vec2 _goal = new Vec2(0, 0);
	private float _angle;
	private float _seconds;
	private bool _stopped;

	public MatingWheelClass(PondClass inPond, float inX, float inY, FishControlClass inFish1, PartnerFishClass inFish2)
	{
		_pond = inPond;
		_position = new Vec2(inX, inY);
		_fish1 = inFish1;
		_fish2 = inFish2;
		_angle = Mathf.Atan2(inFish1.y - inY, inFish1.x - inX);
	}

	public Vec2 Position
	{
		get { return _position; }
	}

	public bool MatingStopped
	{
		get { return _stopped; }
	}

	public void FrameUpdate(float inElapsedSeconds, int inCurrentTick)
	{
		if (_stopped)
		{
			return;
		}
		_seconds += inElapsedSeconds;
		_angle += inElapsedSeconds * SWIM_SPEED / RADIUS;
		if (_fish1 != null)
		{
			_fish1.RemoteFrameUpdate(inElapsedSeconds, inCurrentTick, _goal.Set(_position.x + Mathf.Cos(_angle) * RADIUS, _position.y + Mathf.Sin(_angle) * RADIUS), false, SWIM_SPEED);
		}
		if (_fish2 != null)
		{
			_fish2.RemoteFrameUpdate(inElapsedSeconds, inCurrentTick, _goal.Set(_position.x - Mathf.Cos(_angle) * RADIUS, _position.y - Mathf.Sin(_angle) * RADIUS), false, SWIM_SPEED);
		}
		if (_fish1 is PartnerFishClass && _seconds >= OPENING_EGG_SECONDS)
		{
			LayEgg(new EggDataClass(-1, (GeneticsClass)null, (GeneticsClass)null, 0), EggClass.EggMode.GAME_INTRO_SEQUENCE);
		}
	}

	// The server's egg for this mating: laid at the wheel, after which the mate swims away.
	public bool SpawnEggs(EggDataClass inEggData)
	{
		if (_stopped)
		{
			return false;
		}
		LayEgg(inEggData, EggClass.EggMode.INCUBATING);
		return true;
	}

	private void LayEgg(EggDataClass inEggData, EggClass.EggMode inMode)
	{
		EggClass egg = PrefabInstantiator.Obj.MakeEggForScene().GetComponent<EggClass>();
		egg.scaleXY = EggClass.IN_POND_EGG_SCALE;
		egg.Initialise(inEggData, inMode);
		egg.LaunchNewEgg(_pond, _fish1, _fish2);
		_stopped = true;
		if (inMode == EggClass.EggMode.INCUBATING && _fish2 != null)
		{
			_fish2.ChangeState(PartnerFishClass.LEAVING, null);
		}
		_pond.StopMating();
	}

	public void Dispose()
	{
		_stopped = true;
		_fish1 = null;
		_fish2 = null;
		_pond = null;
	}
}
