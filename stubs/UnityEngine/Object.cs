// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's null rules.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool _destroyed;
		private string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode( this ); }

		/// <summary>
		/// Unity gives the name followed by the type in parentheses. This stub gives the name
		/// alone, or the type name when the object has no name.
		/// </summary>
		public override string ToString() { return name ?? GetType().Name; }

		public override bool Equals( object other ) { return ReferenceEquals( this, other ) || ( other == null && _destroyed ); }

		public override int GetHashCode() { return GetInstanceID(); }

		private static bool IsNull( Object o ) { return ReferenceEquals( o, null ) || o._destroyed; }

		public static bool operator ==( Object a, Object b )
		{
			if( IsNull( a ) || IsNull( b ) )
				return IsNull( a ) && IsNull( b );
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) { return !( a == b ); }

		public static implicit operator bool( Object o ) { return !IsNull( o ); }

		public static T Instantiate<T>( T original ) where T : Object { return (T)Engine.Clone( original, null ); }
		public static T Instantiate<T>( T original, Transform parent ) where T : Object { return Instantiate( original, parent, false ); }
		/// <summary>
		/// worldPositionStays is ignored here. Unity uses it to decide whether the clone keeps its
		/// world position when it is parented.
		/// </summary>
		public static T Instantiate<T>( T original, Transform parent, bool worldPositionStays ) where T : Object { return (T)Engine.Clone( original, parent ); }
		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object { return Instantiate( original, position, rotation, null ); }
		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation, Transform parent ) where T : Object
		{
			T clone = (T)Engine.Clone( original, parent );
			Transform t = Engine.TransformOf( clone );
			if( t != null )
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}
		public static Object Instantiate( Object original ) { return Engine.Clone( original, null ); }
		public static Object Instantiate( Object original, Transform parent ) { return Engine.Clone( original, parent ); }

		public static void Destroy( Object obj ) { Destroy( obj, 0f ); }
		public static void Destroy( Object obj, float t ) { if( !IsNull( obj ) ) Engine.QueueDestroy( obj, Time.time + t ); }
		public static void DestroyImmediate( Object obj ) { if( !IsNull( obj ) ) Engine.DestroyNow( obj ); }
		public static void DontDestroyOnLoad( Object target ) { Engine.DontDestroy( target ); }

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach( GameObject go in Engine.AllObjects() )
				if( go.activeInHierarchy )
					foreach( Component c in go.components )
						if( c is T tc && !c._destroyed )
							found.Add( tc );
			return found.ToArray();
		}
	}
}
