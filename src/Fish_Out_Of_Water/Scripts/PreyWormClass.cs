/*
 * Prey that swims with a sine-wave wiggle. Each status update first adds a sideways push,
 * perpendicular to its velocity, to the turn vector, then runs the base status logic. Wave
 * amplitude and frequency are static and loaded once from the first instance's JSON.
 */
using SimpleJSON;
using UnityEngine;

public class PreyWormClass : PreyBaseClass
{
    #region Curve move movement updating  parameters

    private static float _waveMotionFrequency = 2f;
    private static float _waveMotionAmplitude = 0.15f;
    private static float _PITimesTwo;
    
    private float _timerForWaveMotion;

    private static bool isStaticClassMembersInitialised = false;
    #endregion

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        InitialBehavior(5.24646f);
    }

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);
        // The static settings load once; later instances keep the first JSON values.
        if (!isStaticClassMembersInitialised)
        {
            isStaticClassMembersInitialised = true;
            _waveMotionAmplitude = inData["wave_motion_amplitude"].AsFloat;
            _waveMotionFrequency = inData["wave_motion_frequency"].AsFloat;
            // Wave period is 2π over the frequency; frequency 2 gives π.
            _PITimesTwo = 2 * Mathf.PI / _waveMotionFrequency;

            _timerForWaveMotion = 0;
        }
    }

    protected override void UpdateStatus(float inElapsedSeconds)
    {

        CurveMovementBehaviour(inElapsedSeconds);

        base.UpdateStatus(inElapsedSeconds);
    }

    /// <summary>
    /// Cross(back, v) is (v.y, -v.x), perpendicular to v and as long; that push times the sine and
    /// the amplitude, plus v, becomes the extra turn vector.
    /// </summary>
    private void CurveMovementBehaviour(float inElapsedSeconds)
    {
        _timerForWaveMotion += inElapsedSeconds;
        
        //make sure the value stays within 0 - 2PI for the sinewave calculation
        _timerForWaveMotion %= _PITimesTwo;
        Vector3 trajectory = new Vector2(_v.x, _v.y);
        Vector3 multiplier = Mathf.Sin(_timerForWaveMotion * _waveMotionFrequency) * (Vector3.Cross(Vector3.back, trajectory)) * _waveMotionAmplitude;
        _vectorToTurnAdditional = new lib.utils.Vec2(multiplier.x + _v.x, multiplier.y + _v.y);
    }
}
