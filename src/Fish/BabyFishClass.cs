using UnityEngine;
using lib.utils;

// A koi just hatched from an egg laid in the pond: it swims off the way it faces (the pond drops it once off
// screen, as it goes to the player's koi slots) and then shows its collection news, if it brought any.
public class BabyFishClass : FishControlClass
{
	private const float SWIM_AWAY_DISTANCE = 5000.0f;

	private Vec2 _goal;
	private int _collectionEventType;

	public override void Initialise(GeneticsClass inGenetics, float inX, float inY, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0.0f)
	{
		// Parented here first because the base Initialise moves any unparented fish under the
		// PlayerFish holder.
		if (transform.parent == null && PondClass.Obj != null)
		{
			transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.OtherFish).transform);
		}
		base.Initialise(inGenetics, inX, inY, inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
		// The goal is 5000 units along the starting heading; e.g. heading 0 from (10, 20) gives
		// (5010, 20).
		_goal = new Vec2(inX + Mathf.Cos(inInitialOrientationInRadiansAnticlockwiseFrom3oClock) * SWIM_AWAY_DISTANCE, inY + Mathf.Sin(inInitialOrientationInRadiansAnticlockwiseFrom3oClock) * SWIM_AWAY_DISTANCE);
	}

	public override void RemoteFrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inControlTarget, bool inForceFlowMode, float inTargetSpeed = -1.0f)
	{
		// A null target from the caller falls back to the swim-away goal.
		base.RemoteFrameUpdate(inElapsedSeconds, inCurrentUpdateTick, inControlTarget ?? _goal, inForceFlowMode, inTargetSpeed);
	}

	public void SetShowCollectionEvent(int inCollectionEventType)
	{
		_collectionEventType = inCollectionEventType;
	}

	private void OnDestroy()
	{
		// Type 0 means no news; the news shows only when the object is destroyed.
		if (_collectionEventType != 0 && GameClass.Obj != null && Genetics != null)
		{
			GameClass.Obj.DisplayFishCollectionEvent(_collectionEventType, Genetics.SkinPatternIndex, Genetics.ColourSpotIndex, Genetics.ColourBaseIndex);
		}
	}
}
