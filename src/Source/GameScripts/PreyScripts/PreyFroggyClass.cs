/*
 * Frog prey built on the tadpole prey that steers along a wave. Each status update sets its extra
 * steering vector to its velocity plus a sideways offset that swings sinusoidally over time. Wave
 * amplitude and frequency come from the first frog's data and are shared by all frogs through
 * static fields.
 */
using UnityEngine;
using lib.utils;
using SimpleJSON;


/// <summary>
/// Prey froggy class, a frog that swims along a wave-like curve
/// </summary>
public class PreyFroggyClass : PreyTadpoleClass
{
	private static float _PITimesTwo;
	static string _defaultAnimationName = "FroggyAnimation";
	static float _waveMotionFrequency = 2;
	static float _waveMotionAmplitude = 0.25f; // 0~1
	float _timerForWaveMotion;

	static bool isStaticClassMembersInitialised = false;

	public PreyFroggyClass()
	{
	}

	protected override string defaultAnimationName {
		get {
			return _defaultAnimationName;
		}
	}

	public override void Initialise(PondClass inPond, int inType, JSONNode inData)
	{
		base.Initialise(inPond, inType, inData);

		scaleX = scaleY = 1f;

		// Only the first frog to initialise reads the wave settings; later frogs' data for these
		// keys is ignored.
		if (!isStaticClassMembersInitialised)
		{
			isStaticClassMembersInitialised = true;
			_waveMotionAmplitude = inData["wave_motion_amplitude"].AsFloat;
			_waveMotionFrequency = inData["wave_motion_frequency"].AsFloat;
			// One wave period in seconds; for example, frequency 2 gives π.
			_PITimesTwo = (Mathf.PI * 2) / _waveMotionFrequency;
			_timerForWaveMotion = 0;
		}
	}
	protected override void UpdateStatus(float inElapsedSeconds)
	{
		// wave motion
		CurveMovementBehaviour(inElapsedSeconds);
		base.UpdateStatus(inElapsedSeconds);
	}
	private void CurveMovementBehaviour(float inElapsedSeconds)
	{
		_timerForWaveMotion += inElapsedSeconds;
		// Keeps the timer within one period, so sin(t × frequency) runs through a full cycle and
		// then repeats.
		_timerForWaveMotion = _timerForWaveMotion % _PITimesTwo;
		Vector3 preyDirection = new Vector2(_v.x, _v.y);
		// Cross(back, (vx, vy)) is (vy, -vx), perpendicular to travel with length equal to speed;
		// for example, velocity (10, 0), amplitude 0.25 and sine 1 give the offset (0, -2.5).
		Vector3 additionalVector = (Mathf.Sin(_timerForWaveMotion * _waveMotionFrequency)) *
			(Vector3.Cross(Vector3.back, preyDirection)) * _waveMotionAmplitude;
		// Adding the velocity keeps the steering sum leaning forward, with the wave pushing it
		// sideways.
		_vectorToTurnAdditional = new Vec2(additionalVector.x + _v.x, additionalVector.y + _v.y);
	}
}
