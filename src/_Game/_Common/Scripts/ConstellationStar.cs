/*
 * A constellation star whose three animations are played by setting Animator triggers, and which
 * pulses its scale in a repeating tween on zoom-out. The Animator is fetched lazily. That first
 * fetch also records the starting scale, which RuntimeReset restores.
 */
using System.Collections;
using UnityEngine;
using lib.utils;

public class ConstellationStar : EasyMonoBehaviour  
{
	private readonly int APPEAR_ANIM_HASH = Animator.StringToHash( "Appear" );
	private readonly int LINE_TOUCHED_ANIM_HASH = Animator.StringToHash( "LineTouched" );
	private readonly int DRAGON_TOUCHED_ANIM_HASH = Animator.StringToHash( "DragonTouched" );

	private Animator _animatorForGetterOnly;
	private Animator Animator
	{
		get
		{
			if ( _animatorForGetterOnly == null )
			{
				_animatorForGetterOnly = GetComponent<Animator>();
				_originalScale = scaleXY;
			}

			return _animatorForGetterOnly;
		}
	}

	private float _originalScale;

	private void TriggerAnim( int inAnimHash )
	{
		Animator.SetTrigger( inAnimHash );
	}

	public void PlayAppearAnim()
	{
		TriggerAnim( APPEAR_ANIM_HASH );
	}

	public void PlayLineTouchedAnim()
	{
		TriggerAnim( LINE_TOUCHED_ANIM_HASH );
	}

	public void PlayDragonTouchedAnim()
	{
		TriggerAnim( DRAGON_TOUCHED_ANIM_HASH );
	}

	public void Twinkle()
	{
		StartCoroutine(TwinkleCoroutine());
	}

	private IEnumerator TwinkleCoroutine()
	{
		// The int overload of Random.Range excludes its upper bound, so the delay is 0, 1 or 2
		// whole seconds.
		yield return new WaitForSeconds(Random.Range(0, 3));

		// The minimum scale falls between 0.8 and 0.96, and the tween grows to twice that: a
		// random 0.1 gives 0.88, growing to 1.76.
		float newMinScale = 0.8f * (1 + Random.Range(0f, 0.2f));
		float newMaxScale = newMinScale * 2f;

		scaleXY = newMinScale;
		Tween scaleTween = new Tween(this, 3f, Common.Transitions.EASE_IN);
		scaleTween.scaleTo(newMaxScale);
		scaleTween.reverse = true;
		scaleTween.repeatCount = 0;
		scaleTween.repeatDelay = 3f;
		scaleTween.Activate();
	}

	public void RuntimeReset()
	{
		gameObject.SetActive( false );
		scaleXY = _originalScale;
	}
}
