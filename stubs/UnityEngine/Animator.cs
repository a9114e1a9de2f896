// Stand-in for the Unity engine (UnityEngine): the animator keeps its parameter values and the state last played, from
// its controller's default state each time it is enabled. A state runs at the animator's speed for its clip's length a
// loop (one second with no clip); as its time passes the clip's events, they are sent to the object once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[NonSerialized] private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
		private string _state = "";
		private float _time;
		private float _sentTime;
		private float _lastTime;
		private float _speed = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool isInitialized { get { return isActiveAndEnabled; } }
		public float speed { get { return _speed; } set { Advance(); _speed = value; } }

		public static int StringToHash( string name )
		{
			uint hash = 2166136261;
			foreach( char c in name )
				hash = ( hash ^ c ) * 16777619;
			return (int)hash;
		}

		private float Advance()
		{
			_time += ( Time.time - _lastTime ) * _speed;
			_lastTime = Time.time;
			return _time;
		}

		private AnimationClip Clip()
		{
			return runtimeAnimatorController == null ? null : Array.Find( runtimeAnimatorController.animationClips, c => c.name == _state );
		}

		// Enabled, the animator starts its default state.
		internal void Restart()
		{
			AnimationClip[] clips = runtimeAnimatorController == null ? new AnimationClip[0] : runtimeAnimatorController.animationClips;
			_state = clips.Length > 0 ? clips[0].name : "";
			_time = _sentTime = 0f;
			_lastTime = Time.time;
		}

		internal void Step()
		{
			float from = _sentTime;
			_sentTime = Advance();
			Clip()?.SendEvents( gameObject, from, _sentTime );
		}

		private T Get<T>( int id ) { object v; return _parameters.TryGetValue( id, out v ) && v is T t ? t : default( T ); }

		public void SetTrigger( string name ) { SetTrigger( StringToHash( name ) ); }
		public void SetTrigger( int id ) { _parameters[id] = true; }
		public void ResetTrigger( string name ) { ResetTrigger( StringToHash( name ) ); }
		public void ResetTrigger( int id ) { _parameters[id] = false; }
		public void SetBool( string name, bool value ) { _parameters[StringToHash( name )] = value; }
		public void SetInteger( string name, int value ) { _parameters[StringToHash( name )] = value; }
		public int GetInteger( string name ) { return Get<int>( StringToHash( name ) ); }

		public void Play( string stateName )
		{
			Advance();
			if( stateName != _state )
				_time = _sentTime = 0f;
			_state = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex )
		{
			AnimationClip clip = Clip();
			return new AnimatorStateInfo { shortNameHash = StringToHash( _state ), normalizedTime = Advance() / ( clip != null ? clip.length : 1f ) };
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ) { }
		public virtual void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ) { }
	}
}
