// Stand-in for the Unity engine (UnityEngine): legacy animation. A played state's time runs at its speed until the
// clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length { get; set; } = 1f;

		public void SampleAnimation( GameObject go, float time ) { }
	}

	public sealed class AnimationState
	{
		private float _time;
		private float _lastTime;
		private float _speed = 1f;
		internal bool _playing;

		public string name { get; internal set; }
		public float length { get; internal set; }
		public float speed { get { return _speed; } set { Advance(); _speed = value; } }
		public float time { get { return Advance(); } set { _time = value; _lastTime = Time.time; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		private float Advance()
		{
			if( _playing )
				_time += ( Time.time - _lastTime ) * _speed;
			_lastTime = Time.time;
			return _time;
		}
	}

	public sealed class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		private AnimationState _current;

		public AnimationClip clip { get; set; }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if( !_states.TryGetValue( name, out state ) )
					_states[name] = state = new AnimationState { name = name, length = clip != null && clip.name == name ? clip.length : 1f };
				return state;
			}
		}

		public bool isPlaying { get { return _current != null && _current._playing && _current.time < _current.length; } }

		public bool Play() { return clip != null && Play( clip.name ); }

		public bool Play( string animation )
		{
			Stop();
			_current = this[animation];
			_current.time = 0f;
			_current._playing = true;
			return true;
		}

		public void Stop()
		{
			if( _current != null )
			{
				_current._playing = false;
				_current.time = 0f;
			}
			_current = null;
		}
	}
}
