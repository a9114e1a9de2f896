/*
 * Dart prey that every directionChangeInterval seconds swaps in a random extra steering vector, so
 * its periodic turns wander. It plays its swim animation faster in danger, by the ratio of that
 * status's speed to speed_normal.
 */
using System;
using UnityEngine;
using lib.utils;
using SimpleJSON;

/// <summary>
/// Prey dart class, it periodically picks a random additional turn direction
/// </summary>
public class PreyDartClass : PreyBaseClass
{
	private static string defaultAnimationName = "DartFishAnimation";

	//animation data
	protected static JSONNode AnimationData;
	protected static Texture TextureData;

	private static float randomHorizontalMotionRange = 0.5f;
	private static float randomVerticalMotionRange = 0.5f;
	private static float directionChangeInterval = 3.0f;
	float timerForDirectionChange = 0;
	public PreyDartClass()
	{
	}
	public override void Initialise(PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise(inPond, inType, inData);
	}

	/// <summary>
	/// The timer counts down across calls, and a new random vector is drawn once it reaches zero;
	/// that vector only matters when the next turn is computed.
	/// </summary>
	protected override void UpdateStatus(float inElapsedSeconds)
	{
		if (timerForDirectionChange <= 0)
		{
			// Each component lies within ±0.5, small next to the pond-centre pull of up to 10.
			_vectorToTurnAdditional = new Vec2(UnityEngine.Random.Range(-randomHorizontalMotionRange, randomHorizontalMotionRange), UnityEngine.Random.Range(-randomVerticalMotionRange, randomVerticalMotionRange));
			timerForDirectionChange = directionChangeInterval;
		}
		timerForDirectionChange -= inElapsedSeconds;
		base.UpdateStatus(inElapsedSeconds);
	}
	protected override void RunTimeReset()
	{
		base.RunTimeReset();
		// Uses the same sight sector as the base default.
		InitialBehavior(5.24646f);
	}

	public override void FrameRender()
	{

		if (_animation != null)
		{
			if (_status == NORMAL)
			{
				_animation[defaultAnimationName].speed = 1f;
			}
			else if (_status == PREDATOR_DETECTED)
			{
				// For example, speed_fast 150 over speed_normal 100 plays the animation at 1.5×.
				_animation[defaultAnimationName].speed = _attributes.speed_fast / _attributes.speed_normal;
			}
			else
			{
				_animation[defaultAnimationName].speed = _attributes.speed_fastest / _attributes.speed_normal;
			}
		}

		base.FrameRender();
	}

    public override float width() {
        throw new NotSupportedException();
    }

    public override float height() {
        throw new NotSupportedException();
    }
}
