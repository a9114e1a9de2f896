// Stand-in for the Unity engine (UnityEngine): the host's player loop. Engine.Frame() advances one frame;
// the start and the tests drive the game with it. Reset() clears the scene between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Game time moves by this fixed step on each frame, scaled by timeScale, rather than by
		/// real elapsed time as in Unity: 30 frames make one second of Time.time at scale 1.
		/// </summary>
		public const float FrameStep = 1f / 30f;

		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		internal static readonly HashSet<GameObject> _dontDestroy = new HashSet<GameObject>();
		private static bool _quitSent;

		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static event Action FrameStarted;

		public static void Reset()
		{
			foreach( GameObject go in AllObjects() )
				if( go.transform.parent == null )
					DestroyNow( go );
			_objects.Clear();
			_coroutines.Clear();
			_destroyQueue.Clear();
			_dontDestroy.Clear();
			Exceptions.Clear();
			Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			SceneManagement.SceneManager.Reset();
		}

		/// <summary>
		/// A frame here runs no FixedUpdate and no physics step, unlike Unity's player loop.
		/// </summary>
		public static void Frame()
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameStep;
			Time.unscaledTime += FrameStep;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.time += Time.deltaTime;
			FrameStarted?.Invoke();
			foreach( MonoBehaviour mb in Live() )
				if( !mb._started && mb.isActiveAndEnabled )
				{
					mb._started = true;
					object result = Call( mb, "Start" );
					if( result is IEnumerator routine )
						StartCoroutine( mb, routine );
				}
			foreach( MonoBehaviour mb in Live() )
				if( mb._started && mb.isActiveAndEnabled )
					Call( mb, "Update" );
			StepCoroutines( false );
			foreach( Behaviour animated in Animated() )
				if( animated.isActiveAndEnabled )
				{
					if( animated is Animation animation )
						animation.Step();
					else
						( (Animator)animated ).Step();
				}
			foreach( MonoBehaviour mb in Live() )
				if( mb._started && mb.isActiveAndEnabled )
					Call( mb, "LateUpdate" );
			// OnGUI is called once a frame here, while Unity may call it several times a frame,
			// once per GUI event.
			foreach( MonoBehaviour mb in Live() )
				if( mb._started && mb.isActiveAndEnabled )
					Call( mb, "OnGUI" );
			StepCoroutines( true );
			for( int i = 0; i < _destroyQueue.Count; ++i )
				if( _destroyQueue[i].Value <= Time.time )
				{
					Object o = _destroyQueue[i].Key;
					_destroyQueue.RemoveAt( i-- );
					if( o )
						DestroyNow( o );
				}
			if( Application.hasQuit && !_quitSent )	// as Unity, at the end of the frame in which Application.Quit was called
			{
				_quitSent = true;
				foreach( MonoBehaviour mb in Live() )
					if( mb.isActiveAndEnabled )
						Call( mb, "OnApplicationQuit" );
			}
		}

		// The device's app goes to the background (true) or comes back (false): the active behaviours get OnApplicationPause.
		public static void Pause( bool paused )
		{
			foreach( MonoBehaviour mb in Live() )
				if( mb.isActiveAndEnabled )
					Call( mb, "OnApplicationPause", paused );
		}

		public static void Frames( int count )
		{
			for( int i = 0; i < count; ++i )
				Frame();
		}

		internal static void Register( GameObject go ) { _objects.Add( go ); }

		internal static List<GameObject> AllObjects() { return new List<GameObject>( _objects ); }

		private static List<MonoBehaviour> Live()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach( GameObject go in _objects )
				if( go.activeInHierarchy )
					foreach( Component c in go.components )
						if( c is MonoBehaviour mb && mb._awoken && !mb._destroyed )
							list.Add( mb );
			return list;
		}

		// The animations and animators of the scene, sampled after Update: each sends its clip's events that its time passed.
		private static List<Behaviour> Animated()
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach( GameObject go in _objects )
				if( go.activeInHierarchy )
					foreach( Component c in go.components )
						if( ( c is Animation || c is Animator ) && !c._destroyed )
							list.Add( (Behaviour)c );
			return list;
		}

		// Calls the method of that name, taking the value when one is given and the method takes it, else taking nothing.
		internal static object Call( MonoBehaviour mb, string method, object value = null )
		{
			Type type = mb.GetType();
			string key = type.FullName + ":" + method + ( value == null ? "" : ":" + value.GetType().FullName );
			MethodInfo m;
			if( !_methods.TryGetValue( key, out m ) )
			{
				for( Type t = type; m == null && t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
					m = ( value == null ? null : t.GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { value.GetType() }, null ) )
						?? t.GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null );
				_methods[key] = m;
			}
			if( m == null )
				return null;
			try
			{
				return m.Invoke( mb, m.GetParameters().Length == 0 ? null : new[] { value } );
			}
			catch( TargetInvocationException e )
			{
				// The exception is logged, as Unity does, and is also kept in Exceptions.
				Exceptions.Add( e.InnerException );
				Debug.LogException( e.InnerException );
				return null;
			}
		}

		internal static void Wake( Component c )
		{
			( c as Animator )?.Restart();
			( c as Animation )?.Restart();
			MonoBehaviour mb = c as MonoBehaviour;
			if( mb == null || mb._awoken )
				return;
			mb._awoken = true;
			Call( mb, "Awake" );
			if( mb.enabled && mb.gameObject.activeInHierarchy && !mb._destroyed )
				Call( mb, "OnEnable" );
		}

		internal static void ActiveChanged( GameObject go, bool nowActive )
		{
			foreach( Component c in go.components.ToArray() )
			{
				if( nowActive && c is Animator animator )
					animator.Restart();
				if( nowActive && c is Animation animation )
					animation.Restart();
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb == null )
					continue;
				if( nowActive )
				{
					if( !mb._awoken )
						Wake( mb );
					else if( mb.enabled )
						Call( mb, "OnEnable" );
				}
				else if( mb._awoken )
				{
					if( mb.enabled )
						Call( mb, "OnDisable" );
					StopCoroutines( mb, null, null );
				}
			}
			foreach( Transform child in go.transform.children.ToArray() )
				if( child.gameObject._activeSelf )
					ActiveChanged( child.gameObject, nowActive );
		}

		internal static Coroutine StartCoroutine( MonoBehaviour mb, IEnumerator routine )
		{
			if( routine == null )
				return null;
			Coroutine co = new Coroutine { owner = mb, routine = routine };
			co.stack.Push( routine );
			_coroutines.Add( co );
			Advance( co );
			return co;
		}

		internal static void StopCoroutines( MonoBehaviour mb, IEnumerator routine, Coroutine coroutine, bool invokesOnly = false )
		{
			foreach( Coroutine co in _coroutines.ToArray() )
				if( co.owner == mb && ( routine == null || co.routine == routine ) && ( coroutine == null || co == coroutine ) )
				{
					co.done = true;
					_coroutines.Remove( co );
				}
		}

		private static void StepCoroutines( bool endOfFrame )
		{
			foreach( Coroutine co in _coroutines.ToArray() )
			{
				if( co.done || co.lastStepFrame == Time.frameCount && !( endOfFrame && co.wait is WaitForEndOfFrame ) )
					continue;
				bool ready;
				if( co.wait is WaitForEndOfFrame )
					ready = endOfFrame;
				else if( co.wait is WaitForSeconds )
					ready = Time.time >= co.resumeAt;
				else if( co.wait is Coroutine other )
					ready = other.done;
				else if( co.wait is AsyncOperation op )
					ready = op.isDone;
				else
					ready = !endOfFrame;
				if( ready )
					Advance( co );
			}
		}

		private static void Advance( Coroutine co )
		{
			co.lastStepFrame = Time.frameCount;
			while( !co.done )
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch( Exception e )
				{
					Exceptions.Add( e );
					Debug.LogException( e );
					more = false;
					co.stack.Clear();
					co.stack.Push( top );
				}
				if( !more )
				{
					co.stack.Pop();
					if( co.stack.Count == 0 )
					{
						co.done = true;
						_coroutines.Remove( co );
					}
					continue;
				}
				object current = top.Current;
				if( current is IEnumerator nested )
				{
					co.stack.Push( nested );
					continue;
				}
				co.wait = current;
				if( current is WaitForSeconds w )
					co.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		internal static void QueueDestroy( Object obj, float time ) { _destroyQueue.Add( new KeyValuePair<Object, float>( obj, time ) ); }

		/// <summary>
		/// Destroying a Transform does nothing here, while Unity refuses it and logs an error.
		/// </summary>
		internal static void DestroyNow( Object obj )
		{
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if( go != null )
			{
				if( go.activeInHierarchy )
					ActiveChanged( go, false );	// the object and its children are disabled before any of them is destroyed
				DestroyTree( go );
			}
			else if( c != null && !( c is Transform ) )
			{
				Dispose( c, c.gameObject.activeInHierarchy );
				c.gameObject.components.Remove( c );
			}
			else if( c == null )
				obj._destroyed = true;
		}

		private static void DestroyTree( GameObject go )
		{
			foreach( Transform child in go.transform.children.ToArray() )
				DestroyTree( child.gameObject );
			foreach( Component gc in go.components.ToArray() )
				Dispose( gc, false );
			if( go.transform.parent != null )
				go.transform.parent.children.Remove( go.transform );
			go._destroyed = true;
			_objects.Remove( go );
			_dontDestroy.Remove( go );
		}

		private static void Dispose( Component c, bool active )
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if( mb != null && mb._awoken )
			{
				if( active && mb.enabled )
					Call( mb, "OnDisable" );
				Call( mb, "OnDestroy" );
				StopCoroutines( mb, null, null );
			}
			c._destroyed = true;
		}

		internal static void DontDestroy( Object target )
		{
			Transform t = TransformOf( target );
			if( t != null )
				_dontDestroy.Add( t.root.gameObject );
		}

		internal static Transform TransformOf( Object o )
		{
			if( o is GameObject go )
				return go.transform;
			return ( o as Component )?.transform;
		}

		internal static Object Clone( Object original, Transform parent )
		{
			Transform source = TransformOf( original );
			if( source == null )
			{
				// An object with no transform is copied shallowly, every field including
				// non-serialized ones, while Unity's Instantiate copies only serialized data.
				Object copy = (Object)CloneFields( original, null );
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject root = CopyTree( source.gameObject, map );
			root.name = source.gameObject.name + "(Clone)";
			foreach( KeyValuePair<object, object> pair in map )
				if( pair.Value is Component cc && !( cc is Transform ) )
					CopyFields( pair.Key, cc, map );
			if( parent != null )
				root.transform.SetParent( parent, false );
			if( root.activeInHierarchy )
				WakeTree( root );
			return original is GameObject ? (Object)root : (Object)map[original];
		}

		private static GameObject CopyTree( GameObject source, Dictionary<object, object> map )
		{
			GameObject go = new GameObject( source.name );
			go._activeSelf = false;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			CopyFields( source.transform, go.transform, map );
			foreach( Component c in source.components )
				if( !( c is Transform ) && !c._destroyed )
				{
					Component copy = (Component)Activator.CreateInstance( c.GetType(), true );
					copy._gameObject = go;
					go.components.Add( copy );
					map[c] = copy;
				}
			foreach( Transform child in source.transform.children )
			{
				GameObject cgo = CopyTree( child.gameObject, map );
				cgo.transform._parent = go.transform;
				go.transform.children.Add( cgo.transform );
			}
			go._activeSelf = source._activeSelf;
			return go;
		}

		private static void WakeTree( GameObject go )
		{
			if( !go.activeInHierarchy )
				return;
			foreach( Component c in go.components.ToArray() )
				Wake( c );
			foreach( Transform child in go.transform.children.ToArray() )
				WakeTree( child.gameObject );
		}

		private static bool IsBookkeeping( FieldInfo f )
		{
			return f.DeclaringType == typeof( Object ) || f.DeclaringType == typeof( Component ) || f.DeclaringType == typeof( MonoBehaviour )
				|| ( f.DeclaringType == typeof( Transform ) && f.Name != "<localPosition>k__BackingField" && f.Name != "<localRotation>k__BackingField" && f.Name != "<localScale>k__BackingField" );
		}

		private static void CopyFields( object source, object target, Dictionary<object, object> map )
		{
			bool engineType = source.GetType().Assembly == typeof( Engine ).Assembly;
			for( Type t = source.GetType(); t != null && t != typeof( object ); t = t.BaseType )
				foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( IsBookkeeping( f ) || typeof( Delegate ).IsAssignableFrom( f.FieldType ) || f.IsDefined( typeof( NonSerializedAttribute ), false ) )
						continue;
					bool serialized = f.DeclaringType.Assembly == typeof( Engine ).Assembly || ( ( f.IsPublic || f.IsDefined( typeof( SerializeField ), false ) ) && !f.IsInitOnly );
					if( !serialized && !engineType )
						continue;
					f.SetValue( target, CopyValue( f.GetValue( source ), map ) );
				}
		}

		private static object CopyValue( object value, Dictionary<object, object> map )
		{
			object mapped;
			if( value == null )
				return null;
			if( map.TryGetValue( value, out mapped ) )
				return mapped;
			if( value is UnityEngine.Events.UnityEventBase unityEvent )
				return unityEvent.Copy( map );
			if( value is Array array && !( value is string ) )
			{
				Array copy = (Array)array.Clone();
				for( int i = 0; i < copy.Length; ++i )
					copy.SetValue( CopyValue( copy.GetValue( i ), map ), i );
				return copy;
			}
			if( value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof( List<> ) )
			{
				IList copy = (IList)Activator.CreateInstance( value.GetType() );
				foreach( object item in list )
					copy.Add( CopyValue( item, map ) );
				return copy;
			}
			// Other values, such as instances of serializable plain classes, are shared with the
			// original here, while Unity's Instantiate gives the copy its own instance.
			return value;
		}

		private static object CloneFields( object source, Dictionary<object, object> map )
		{
			object copy = Activator.CreateInstance( source.GetType(), true );
			for( Type t = source.GetType(); t != null && t != typeof( object ); t = t.BaseType )
				foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					f.SetValue( copy, f.GetValue( source ) );
			return copy;
		}
	}
}
