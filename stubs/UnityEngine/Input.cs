// Stand-in for the Unity engine (UnityEngine): input that the host or a test sets. A button pressed or released
// with SetMouseButton, or a key pressed with PressKey, counts as "Down"/"Up" during the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		Escape
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static readonly bool[] _held = new bool[3];
		private static readonly int[] _changedFrame = { -1, -1, -1 };
		private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		private static Touch[] _touches = new Touch[0];
		private static readonly Dictionary<KeyCode, int> _keyDownFrame = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition { get; set; }
		public static bool touchSupported { get; set; } = true;
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }

		public static Touch GetTouch( int index ) { return _touches[index]; }

		public static void SetTouches( params Touch[] inTouches ) { _touches = (Touch[])inTouches.Clone(); }

		public static bool GetMouseButton( int button ) { return _held[button]; }
		public static bool GetMouseButtonDown( int button ) { return _held[button] && _changedFrame[button] == Time.frameCount; }
		public static bool GetMouseButtonUp( int button ) { return !_held[button] && _changedFrame[button] == Time.frameCount; }

		public static void SetMouseButton( int button, bool inDown )
		{
			if( _held[button] == inDown )
				return;
			_held[button] = inDown;
			_changedFrame[button] = Time.frameCount + 1;
		}

		public static bool GetKeyDown( KeyCode key ) { int frame; return _keyDownFrame.TryGetValue( key, out frame ) && frame == Time.frameCount; }

		public static void PressKey( KeyCode key ) { _keyDownFrame[key] = Time.frameCount + 1; }

		/// <summary>
		/// An axis that was never set gives 0 here. Unity throws an ArgumentException for an axis
		/// that is not set up in the input settings.
		/// </summary>
		public static float GetAxis( string axisName ) { float v; return _axes.TryGetValue( axisName, out v ) ? v : 0f; }

		public static void SetAxis( string axisName, float inValue ) { _axes[axisName] = inValue; }
	}
}
