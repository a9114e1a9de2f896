/*
 * Sets the glow to the given alpha, then starts a 1.3-second linear fade to zero that reverses and
 * repeats, so the glow pulses.
 */
using static lib.utils.Common;

public static class ButtonGlowPulser
{
	public static void PulseButtonGlow( EasyMonoBehaviour inButtonGlow, float inMaxValue )
	{
		float duration = 1.3f;

		inButtonGlow.alpha = inMaxValue;										// ensure visible
		Tween tween = new Tween( inButtonGlow, duration, Transitions.LINEAR, false );
		tween.fadeTo(0.0f);
		tween.reverse = true;
		tween.repeatCount = 0;	// loop forever
		tween.Activate();
	}
}
