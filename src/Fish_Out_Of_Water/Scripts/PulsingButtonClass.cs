/*
 * UI Button that can pulse its scale with a looping tween. Initialise adds an EasyMonoBehaviour
 * and builds a reversing scale tween toward 1.15 over 0.7 seconds. SetPulsing builds it on first
 * use, then starts or stops the tween and resets the scale to 1 either way.
 */
using lib.utils;
using UnityEngine;
using UnityEngine.UI;

public class PulsingButtonClass : Button
{
    const float PULSE_SCALE = 1.15f;
    const float PULSE_TIME = 0.7f;
    const Common.Transitions PULSE_TRANSITION_TYPE = Common.Transitions.EASE_IN_OUT;

    EasyMonoBehaviour _easyMono;
    Tween _pulsingTween;

    public void Initialise()
    {
        _easyMono = this.gameObject.AddComponent<EasyMonoBehaviour>();

        _pulsingTween = new Tween(_easyMono, PULSE_TIME, PULSE_TRANSITION_TYPE, false);
        _pulsingTween.scaleTo(PULSE_SCALE);
        _pulsingTween.repeatCount = 0;
        _pulsingTween.reverse = true;        
    }

    public void SetPulsing(bool inEnabled)
    {
        //if it hasn't been initialised, do it before proceeding
        if (_pulsingTween == null)
        {
            Initialise();
        }

        if(inEnabled)
        {
            _pulsingTween.Activate();
            // Resetting the scale on both branches makes the pulse start from, or stop at, normal
            // size.
            _easyMono.scaleXY = 1f;
        }
        else
        {
            _pulsingTween.Deactivate();
            _easyMono.scaleXY = 1f;
        }
    }
}
