// Stand-in for the Unity engine (UnityEngine): legacy animation. The animation holds its default clip and those added
// by name, and plays the default one as it is enabled (unless it does not play automatically). A played state's time runs at
// its speed; as it passes the events of its clip, they are sent to the object; at the clip's length the state stops
// and rewinds, or a looping clip's state starts its next loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2
	}

	public sealed class AnimationClip : Object
	{
		private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }

		public void SampleAnimation( GameObject go, float time ) { }

		public void AddEvent( AnimationEvent evt ) { _events.Insert( _events.FindLastIndex( e => e.time <= evt.time ) + 1, evt ); }

		// Sends to the object the events after one time of the clip up to another, in their order, while it is active.
		internal void SendEvents( GameObject inTarget, float inFrom, float inTo )
		{
			foreach( AnimationEvent e in _events.ToArray() )
				if( e.time > inFrom && e.time <= inTo && inTarget.activeInHierarchy )
					inTarget.SendMessage( e.functionName, e.stringParameter );
		}
	}

	public sealed class AnimationState
	{
		private float _time;
		private float _lastTime;
		private float _speed = 1f;
		internal bool _playing;
		internal float _sentTime;

		public string name { get; internal set; }
		public float length { get; internal set; }
		public float speed { get { return _speed; } set { Advance(); _speed = value; } }
		public float time { get { return Advance(); } set { _time = _sentTime = value; _lastTime = Time.time; } }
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
		[NonSerialized] private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		[NonSerialized] private AnimationState _current;
		private readonly List<AnimationClip> _clips = new List<AnimationClip>();
		private readonly List<string> _clipNames = new List<string>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public void AddClip( AnimationClip clip, string newName )
		{
			_clips.Add( clip );
			_clipNames.Add( newName );
		}

		public AnimationClip GetClip( string name )
		{
			int index = _clipNames.IndexOf( name );
			return index >= 0 ? _clips[index] : clip != null && clip.name == name ? clip : null;
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if( !_states.TryGetValue( name, out state ) )
					_states[name] = state = new AnimationState { name = name, length = GetClip( name ) != null ? GetClip( name ).length : 1f };
				return state;
			}
		}

		public bool isPlaying { get { return _current != null && _current._playing && _current.time < _current.length; } }

		public bool Play() { return clip != null && Play( clip.name ); }

		// Plays the state from the time it holds (a state already playing goes on).
		public bool Play( string animation )
		{
			AnimationState state = this[animation];
			if( _current != state )
				Stop();
			_current = state;
			if( !state._playing )
			{
				state.time = state.time;
				state._playing = true;
			}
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

		// Enabled, the animation plays its default clip from its start.
		internal void Restart()
		{
			if( clip != null && playAutomatically )
			{
				Stop();
				Play();
			}
		}

		internal void Step()
		{
			AnimationState state = _current;
			if( state == null || !state._playing )
				return;
			AnimationClip played = GetClip( state.name );
			float from = state._sentTime, to = state._sentTime = state.time;
			played?.SendEvents( gameObject, from, to );
			if( _current == state && state._playing && state.time >= state.length )
			{
				if( played != null && played.wrapMode == WrapMode.Loop )
				{
					state.time %= state.length;
					state._sentTime = 0f;	// the next loop's events from its start
				}
				else
					Stop();
			}
		}
	}
}
