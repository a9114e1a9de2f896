/*
 * Boatman prey whose swim speed pulses with its stroke animation. On each rendered frame it sets
 * the animation playback rate by status. It then rescales its velocity to that status's maximum
 * speed times a factor read from a piecewise-linear curve over the animation's normalized time. It
 * may change direction in danger and uses its own sight sector.
 */
using System;
using lib.utils;
using SimpleJSON;

public class PreyBoatmanClass : PreyBaseClass
{
	/// <summary>
	/// Positions and factors are paired; for example, at t = 0.3 the factor lies between 0.2 at
	/// 0.25 and 1.0 at 0.375, giving a = 0.4 and 0.2 + 0.4 × 0.8 = 0.52.
	/// </summary>
	protected static float[] SpeedCurvePosition = new float[] { 0, 0.25f, 0.25f + 0.125f, 1 };
	protected static float[] SpeedCurveFactors = new float[] { 0.6f, 0.2f, 1.0f, 0.6f };
	static string _defaultAnimationName = "BoatmanAnimation";

	public PreyBoatmanClass ()
	{
	}

	protected virtual string defaultAnimationName {
		get {
			return _defaultAnimationName;
		}
	}

	public override void Initialise(PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise(inPond, inType, inData);

		// Lets UpdateVelocity set _needToChangeDirectionNow when the fish keeps closing in FATAL.
		_ableToChangeDirectionInDanger = true;
	}

	protected override void RunTimeReset()
	{
		base.RunTimeReset();

        if (SpeedCurveFactors == null) {
			SpeedCurveFactors = new float[] { _attributes.speed_normal, 0.2f * _attributes.speed_normal, _attributes.speed_fastest, _attributes.speed_normal };
		}

		InitialBehavior(4.712389f);
    }

	/// <summary>
	/// Runs only while visible, after movement, so the pulsed speed replaces PerformMove's capped
	/// speed on screen frames only.
	/// </summary>
	public override void FrameRender()
	{
		if (_animation != null)
		{
			if (_status == NORMAL) {
				_animation[defaultAnimationName].speed = 1f;
			} else if (_status == PREDATOR_DETECTED) {
				_animation[defaultAnimationName].speed = 1.6f;
			} else {
				_animation[defaultAnimationName].speed = 2.2f;
			}
			float expectedSpeed = _status == NORMAL ? _attributes.speed_normal : (_status == FATAL ? _attributes.speed_fastest : _attributes.speed_fast);
			if (expectedSpeed != 0) {
				float currentSpeedFactor = CurrentSpeedFactor();
				SetSpeed(currentSpeedFactor * expectedSpeed);
			}

			base.FrameRender();
		}
	}

	/// <summary>
	/// Finds the first curve position at or above t. Because t &lt; 1 after % 1 and the last
	/// position is 1, the index stays in range; t = 0 gives a = 0 and the factor 0.6.
	/// </summary>
	float CurrentSpeedFactor() {
		int index = 0;
		float t = _animation[defaultAnimationName].normalizedTime % 1;
		while (t > SpeedCurvePosition[index]) {
			++index;
		}
		float leftPosition = SpeedCurvePosition[index==0 ? index:index - 1];
		float rightPosition = SpeedCurvePosition[index];
		float a = rightPosition <= leftPosition ? 0 : ((t - leftPosition) / (rightPosition - leftPosition));

		float leftFactor = SpeedCurveFactors[index == 0 ? index : index - 1];
		float rightFactor = SpeedCurveFactors[index];
		float value = leftFactor + a * (rightFactor - leftFactor);

		return value;
	}

    public override float width() {
        throw new NotSupportedException();
    }

    public override float height() {
        throw new NotSupportedException();
    }
}
