/*
 * Snaps a horizontal ScrollRect's content to evenly spaced pages. Callers set ScrollWidth and
 * ScrollCount, then call FrameUpdate every frame to get the page nearest the content's x. While
 * the drag flag is set, any snap motion is cancelled. After release, FrameUpdate advances an
 * AcceleratorClass toward a page, tweens overshoot back to either end, or starts a snap once
 * ScrollRect velocity falls under 200. AccelerateToIndex and RunTimeReset jump to a page or stop
 * motion from code.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using lib.utils;

public class SnapScrollViewClass : EasyMonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	public float inertiaDuration = 0.95f;                               // Time for content to still keep its inertia after drag ends
	private const float FORCE_SCALE = 2220.05f;                         // From ScrollRect.SetVelocity
	private const float ACCELERATION = 1000f;                           // From ScrollRect.SetVelocity

	private float scrollPosition = 0;
	private ScrollRect _scrollrect;

	[SerializeField]
	protected RectTransform ScrollRectObj;
	[SerializeField] 
	protected RectTransform ScreenRefObj;
	
	private float _scrollWidth;
	private int _scrollCount;

	private EasyMonoBehaviour _easyScrollRect;

	private Tween _tween;
	private bool _dragging;
	private float elasticSpringBackTime = 0.5f;
	private AcceleratorClass _cachedAccelerator;
	private AcceleratorClass _activeAccelerator;
	public float contentOverflow;
	public float contentHeight;
	public float viewHeight;

	void Awake ()
	{
	    _scrollrect = this.GetComponent<ScrollRect>();
		// Content x is read and written through this added component, so positions run from 0 at
		// the first page to -_scrollWidth at the last.
		_easyScrollRect = _scrollrect.content.gameObject.AddComponent<EasyMonoBehaviour>();
		_cachedAccelerator = new AcceleratorClass( 1f );
	}

	public void OnEndDrag (PointerEventData inEvent)
	{
		_dragging = false;
	}
	
	public void OnBeginDrag (PointerEventData inEvent)
	{
		_dragging = true;
	}

	public void SnapToX (float inPositionX)
	{
		_easyScrollRect.x = -inPositionX;
	}

	public void RunTimeReset ( )
	{
		_scrollrect.StopMovement();
		if (_tween != null)
		{
			_tween.Deactivate();
			_tween = null;
		}
		if (_activeAccelerator != null)
		{
			_activeAccelerator = null;
		}
		_easyScrollRect.x = 0f;
	}
	
	public float ScrollWidth
	{
		set { _scrollWidth = value; }
	}

	public int ScrollCount
	{
		set { _scrollCount = value; }
	}

	public void AccelerateToIndex (int inIndex)
	{
		// Pages are spaced _scrollWidth / (_scrollCount - 1) apart; with width 900 and 4 pages,
		// index 2 gives -(2/3)*900 = -600.
		float destination = -(inIndex / (float) (_scrollCount - 1)) * _scrollWidth;
		_activeAccelerator = _cachedAccelerator;
		_activeAccelerator.Setup(destination, _easyScrollRect.x, _scrollrect.velocity.x, 4000f, 0);
		_scrollrect.StopMovement();
	}

	/// <summary>
	/// Returns the rounded page index. It sets outTransitioning while the user drags, while the
	/// content coasts, or while an accelerator has not reached its destination; a spring-back tween
	/// alone reports false.
	/// </summary>
	public int FrameUpdate (out bool outTransitioning)
	{
		outTransitioning = false;
		bool accelerating = false;
		bool dragging = false;
		if (_scrollWidth == 0)
		{
			// Can't have multitudes of grids
			// If they happen to exist then we're not doing things correctly in UIControllerClass
			return 0;
		}

		// Example: width 900, 4 pages and x = -500 give 500/900*3 ≈ 1.67, which is clamped to 0..3
		// and rounded to index 2.
		float indexValue = (-_easyScrollRect.x / _scrollWidth) * (_scrollCount - 1);
		if (indexValue > _scrollCount - 1)
		{
			indexValue = _scrollCount - 1;
		}
		if (indexValue < 0)
		{
			indexValue = 0;
		}
		int markedIndex = Mathf.RoundToInt(indexValue);
		if (_dragging)
		{
			if (_tween != null)
			{
				_tween.Deactivate();
				_tween = null;
			}
			if (_activeAccelerator != null)
			{
				_activeAccelerator = null;
			}
			dragging = true;
		}
		else
		if (_activeAccelerator != null)
		{
			if (_tween != null)
			{
				_tween.Deactivate();
				_tween = null;
			}
			_easyScrollRect.x = _activeAccelerator.FrameUpdate();
			accelerating = !(_activeAccelerator.LastValue == _activeAccelerator.Destination);
		}
		else
		if (_easyScrollRect.x > 0)
		{
			// Dragged past the first page: tween back to 0 once, stopping ScrollRect inertia so it
			// does not move the content during the tween.
			if (_tween == null)
			{
				_scrollrect.StopMovement();
				_tween = new Tween(_easyScrollRect, elasticSpringBackTime, lib.utils.Common.Transitions.EASE_OUT, true);
				_tween.moveX(0);
				_tween.Activate();
			}
		}
		else
		if (_easyScrollRect.x < -_scrollWidth)
		{
			if (_tween == null)
			{
				_scrollrect.StopMovement();
				_tween = new Tween(_easyScrollRect, elasticSpringBackTime, lib.utils.Common.Transitions.EASE_OUT, true);
				_tween.moveX(-_scrollWidth);
				_tween.Activate();
			}
		}
		else
		if (Mathf.Abs(_scrollrect.velocity.x) < 200f && _activeAccelerator == null)
		{
			// Inertia has slowed enough to snap. The targets are the rounded page and the
			// neighbouring page, one step lower in x when velocity is positive and one step higher
			// otherwise.
			float indexDestination = 0;
			float indexStep = 0;
			if (_scrollCount > 1)
			{
				indexDestination = -markedIndex / (float) (_scrollCount - 1) * _scrollWidth;
				indexStep = _scrollWidth / (_scrollCount - 1);
			}
			float alternateDestination = (_scrollrect.velocity.x > 0) ? indexDestination - indexStep : indexDestination + indexStep;
			// Candidates are compared by the accelerator's TimeFromSetupToDestination. The
			// alternate is kept when its time is not greater; otherwise the accelerator is set up
			// again for the rounded page.
			_activeAccelerator = _cachedAccelerator;
			_activeAccelerator.Setup( indexDestination, _easyScrollRect.x, _scrollrect.velocity.x, ACCELERATION, 0);
			float stepThereTime = _activeAccelerator.TimeFromSetupToDestination;
			if (alternateDestination >= 0 && alternateDestination <= _scrollWidth)
			{
				_activeAccelerator.Setup( alternateDestination, _easyScrollRect.x, _scrollrect.velocity.x, ACCELERATION, 0);
				float stepBackTime = _activeAccelerator.TimeFromSetupToDestination;
				if (stepBackTime > stepThereTime)
				{
					_activeAccelerator.Setup( indexDestination, _easyScrollRect.x, _scrollrect.velocity.x, ACCELERATION, 0);
				}
			}
			dragging = false;
			_scrollrect.StopMovement();
		}
		else
		{
			dragging = true;
		}
		outTransitioning = (accelerating || dragging);
		return markedIndex;
	}
}
