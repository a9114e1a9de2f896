/*
 * Fades a scroll handle in and out around drags. The handle is hidden when enabled, shown at full
 * alpha when a drag starts, and faded to zero over FADETIME seconds, starting DELAYTIME seconds
 * after the drag ends. One coroutine and one reused tween hold the fade state.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

using lib.utils;

public class ScrollBarFadingClass : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	private const float FADETIME = 0.5f;
	private const float DELAYTIME = 0.8f;

	[SerializeField]
	private EasyMonoBehaviour _handleImage;
	private Tween _alphaTween;

	private IEnumerator _coroutine;

	public void OnEnable()
	{
		_handleImage.alpha = 0;
	}

	/// <summary>
	/// Cancels any pending or running fade, so a new drag keeps the handle fully visible.
	/// </summary>
	public void OnBeginDrag(PointerEventData inEvent)
	{
		_handleImage.alpha = 1;
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
		if (_alphaTween != null)
		{
			_alphaTween.Deactivate();
		}
	}

	public void OnEndDrag(PointerEventData inEvent)
	{
		// The coroutine is started only while the handle is active in the hierarchy, since Unity
		// cannot start coroutines on inactive objects.
		if (_handleImage.gameObject.activeInHierarchy)
		{
			StartCoroutine(_coroutine = FadeHandle());
		}
	}

	/// <summary>
	/// Empty pointer and drag handlers.
	/// </summary>
	public void OnPointerDown(PointerEventData inEvent) { }

	public void OnDrag(PointerEventData inEvent) { }

	public void OnPointerUp(PointerEventData inEvent) { }

	private IEnumerator FadeHandle()
	{
		yield return new WaitForSeconds(DELAYTIME);
		// The tween is created on the first fade and reset for each later fade.
		if (_alphaTween == null)
		{
			_alphaTween = new Tween(_handleImage, FADETIME, Common.Transitions.LINEAR, true);
		}
		else
		{
			_alphaTween.RunTimeReset(_handleImage, FADETIME, Common.Transitions.LINEAR);
		}
		_alphaTween.fadeTo(0);
		_alphaTween.Activate();
	}
}
