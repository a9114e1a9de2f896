/*
 * Polls touch or mouse input once per frame through FrameUpdate_ProcessTouch and turns it into
 * static delegate events for touch start, drag, multi-touch or scroll, and release. The same call
 * stores the elapsed time, the averaged touch position, and the active finger count.
 * CurrentMousePositionInWorldSpace and TouchesOnScreen read that stored state, so they reflect the
 * last poll. When no touches are present, mouse button 0 drives the same events.
 */
using UnityEngine;
using lib.utils;
using UnityEngine.EventSystems;

public class InputEventHandlersClass {
	public delegate void OnDragEventHandler(float inElapsedSeconds);
	public delegate void OnMultiTouchMoveEventHandler();
	public delegate void OnTouchEventHandler();
	public delegate void OnTouchReleaseEventHandler();


	public static OnDragEventHandler OnDragEvent;
	public static OnTouchEventHandler OnTouchEvent = null;
	public static OnTouchReleaseEventHandler OnTouchReleaseEvent;
	public static OnMultiTouchMoveEventHandler OnMultiTouchMoveEvent;

	//
	private const int TOUCH_LIMIT = 2; // pinch zoom
	static float _previousTime;
	static Vector3 _currentTouchPosition;
	static int _touchesOnScreen;
	//
	//
	//
	public static void FrameUpdate_ProcessTouch() {
		// Elapsed time is measured between calls. On the first call _previousTime is 0, so
		// diffSeconds equals the whole getTimer() / 1000 value.
		float newTimer = Common.getTimer() / 1000f;
		float diffSeconds = newTimer - _previousTime;
		_previousTime = newTimer;
		if (Input.touchSupported && Input.touchCount > 0) {
			// have to count stationary so the ROF is preserved
			int tc = Input.touchCount;
			_touchesOnScreen = 0;
			int began = 0;
			int movedOrStationary = 0;
			int ended = 0;
			Vector2 totalTouchPos = Vector2.zero;
			for (int i = 0; i < tc; i++) {
				var tph = Input.GetTouch(i).phase;
				switch (tph) {
					case TouchPhase.Began: {
						began++;
						_touchesOnScreen++;
                            totalTouchPos += Input.GetTouch(i).position;
                        }
						break;
					case TouchPhase.Stationary:
					case TouchPhase.Moved: {
						movedOrStationary++;
						_touchesOnScreen++;
                            totalTouchPos += Input.GetTouch(i).position;
                        }
						break;
					case TouchPhase.Ended: {
						ended++;
					}
						break;
				}
				if (_touchesOnScreen == TOUCH_LIMIT)
					break; // that's all we need
			}
			// With no active fingers the mouse position is used. Otherwise the fingers are
			// averaged: (100, 200) and (300, 400) give (200, 300).
			if (_touchesOnScreen == 0)
				_currentTouchPosition = Input.mousePosition;
			else
				_currentTouchPosition = totalTouchPos / (float)_touchesOnScreen;
			// A new finger raises only the touch event that frame. Otherwise moving fingers raise
			// multi-touch when there are two, a touch event when exactly one other finger ended,
			// and then drag. Release fires only when every touch ended; canceled touches match no
			// case.
			if (began > 0) {
				if (OnTouchEvent != null)
					OnTouchEvent();
			} else if (movedOrStationary > 0) {
				if (movedOrStationary > 1) {
					if (OnMultiTouchMoveEvent != null) {
						OnMultiTouchMoveEvent();
					}
				}
				if (ended == 1) {
					if (OnTouchEvent != null)
						OnTouchEvent();
				}
				if (OnDragEvent != null)
					OnDragEvent(diffSeconds);
			} else if (tc == ended) {
				if (OnTouchReleaseEvent != null)
					OnTouchReleaseEvent();
			}
		} else {
			// Down, held and up are mutually exclusive here, while the scroll wheel raises
			// multi-touch move independently.
			if (Input.GetMouseButtonDown(0)) { // instantly calls fire
				if (OnTouchEvent != null)
					OnTouchEvent();
			} else if (Input.GetMouseButton(0)) { // fingerdown and stay down
				if (OnDragEvent != null)
					OnDragEvent(diffSeconds);
			} else if (Input.GetMouseButtonUp(0)) {
				if (OnTouchReleaseEvent != null)
					OnTouchReleaseEvent();
			}
			if (Input.GetAxis("Mouse ScrollWheel") != 0f) {
				if (OnMultiTouchMoveEvent != null) {
					OnMultiTouchMoveEvent();
				}
			}

			_currentTouchPosition = Input.mousePosition;

		}
    }

    public static Vector2 CurrentMousePositionInWorldSpace(Camera inCamera = null) {
        if (inCamera == null)
            inCamera = Camera.main;
        // Touch devices use the averaged finger position unless input arrives through the mouse
        // path; Camera.main is used when no camera is given.
        return inCamera.ScreenToWorldPoint(Input.touchSupported && !_isUsingStylus ? _currentTouchPosition : Input.mousePosition);
	}

	/// <summary>
	/// True when there are no touches but mouse button 0 is held or pressed this frame.
	/// </summary>
	private static bool _isUsingStylus => (Input.touchCount == 0 && (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0)));

    public static int TouchesOnScreen {
		get {
			// The mouse fallback gives 0 or 1.
			if (Input.touchSupported && !_isUsingStylus)
				return _touchesOnScreen;
			else
				return Input.GetMouseButton(0) ? 1 : 0;
		}
	}

	/// <summary>
	/// Any fingers the on UI object.
	/// </summary>
	/// <returns><c>true</c>, if on UI object was fingersed, <c>false</c> otherwise.</returns>
	public static bool AnyFingersOnUiObject() {
		if (EventSystem.current == null) {
			return false;
		}
		EventSystem eventSystemCurrent = EventSystem.current;
		var fingersOnUi = false;
		// Mouse input checks the default pointer; otherwise the result is true if any touch's
		// fingerId is over a UI object.
		if (_isUsingStylus) {
			fingersOnUi = eventSystemCurrent.IsPointerOverGameObject();
		} else {
			for (int i = 0; i < Input.touchCount; i++) {
				if (eventSystemCurrent.IsPointerOverGameObject(Input.GetTouch(i).fingerId)) {
					fingersOnUi = true;
				}
			}
		}	
		return fingersOnUi;
	}

	public static bool IsInputHeldDown {
		get {
			// Reads only mouse button 0 and does not consult the touch state.
			return Input.GetMouseButton(0);
		}
	}
}
