/*
 * Moves a jellyfish prey in pulses that follow its swim animation. Each frame, FrameRender picks a
 * top speed from the status: 0 uses speed_normal, 2 uses speed_fastest, and any other value uses
 * speed_fast. It then scales that speed by a factor read from the animation's current phase and
 * calls SetSpeed before the base render. CurrentSpeedFactor finds that factor by linear
 * interpolation between the paired SpeedCurvePosition and SpeedCurveFactors tables.
 */
using UnityEngine;
using SimpleJSON;
using lib.utils;

public class PreyJellyClass : PreyBaseClass
{
	public PreyJellyClass()
	{
	}

	protected override void RunTimeReset()
	{
		base.RunTimeReset ();
		InitialBehavior (5.24646F);
	}

	public override void FrameRender()
	{
		float attribute = (this._status == 0) ? this._attributes.speed_normal : ((this._status == 2) ? this._attributes.speed_fastest : this._attributes.speed_fast);
		// A zero attribute skips SetSpeed entirely, so the speed from the previous frame stays in
		// place.
		if (attribute != 0f) {
			float speed = this.CurrentSpeedFactor () * attribute;
			this.SetSpeed (speed);
		}
		base.FrameRender ();
	}

	//Matches relative speed based on current normalized animation 
	private float CurrentSpeedFactor()
	{
		// The scan stops at the first position not below the phase; the last entry is 1 and phase
		// % 1 is below 1, so the index stays in range. For a phase of 0.55 it stops at index 3
		// (0.6): t = (0.55 - 0.5) / 0.1 = 0.5, so the factor is 0.1 + 0.5 * (1 - 0.1) = 0.55. At
		// phase 0 the index stays 0, both times are 0, t is 0 and the factor is 0.8.
		int index = 0;
		while (this._animation [defaultAnimationName].normalizedTime % 1 > SpeedCurvePosition [index]) {
			index++;
		}

		float lastTime = SpeedCurvePosition [(index == 0) ? index : index - 1];
		float currentTime = SpeedCurvePosition [index];
		float t = (currentTime <= lastTime) ? 0f : (this._animation [defaultAnimationName].normalizedTime % 1 - lastTime) / (currentTime - lastTime);

		float lastFactor = SpeedCurveFactors [(index == 0) ? index : index - 1];
		float currentFactor = lastFactor + (t * (SpeedCurveFactors [index] - lastFactor));

		return currentFactor;
	}

	protected static JSONNode AnimationData = null;
	protected static Texture TextureData = null;
	protected static float[] SpeedCurvePosition = new float[] {
		0, 0.25f, 0.5f, 0.6f, 1
	};
	protected static float[] SpeedCurveFactors = new float[] {
		0.8f, 0.5f, 0.1f, 1, 0.8f
	};
	private static string _defaultAnimationName = "JellyfishAnimation";

	public override void Initialise (PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise (inPond, inType, inData);
	}

	protected virtual string defaultAnimationName{get{return _defaultAnimationName;}}
}
