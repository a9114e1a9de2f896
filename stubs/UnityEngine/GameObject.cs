// Stand-in for the Unity engine (UnityEngine): an object in the scene, holding components and a Transform.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _activeSelf = true;
		internal Scene _scene;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Scene scene { get { return transform.parent != null ? transform.root.gameObject.scene : _scene; } }

		public GameObject() : this( "New Game Object" ) { }

		public GameObject( string name, params Type[] components )
		{
			this.name = name;
			_scene = SceneManager.GetActiveScene();
			// Every object here gets a RectTransform. In Unity, a new GameObject gets a plain
			// Transform unless a RectTransform is asked for.
			transform = new RectTransform();
			transform._gameObject = this;
			this.components.Add( transform );
			Engine.Register( this );
			foreach( Type t in components )
				if( !typeof( Transform ).IsAssignableFrom( t ) )
					AddComponent( t );
		}

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy { get { return _activeSelf && !_destroyed && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); } }

		public void SetActive( bool value )
		{
			if( _activeSelf == value )
				return;
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			if( wasActive != activeInHierarchy )
				Engine.ActiveChanged( this, !wasActive );
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

		public Component AddComponent( Type type )
		{
			if( typeof( Transform ).IsAssignableFrom( type ) )
				return transform;
			foreach( RequireComponent required in type.GetCustomAttributes( typeof( RequireComponent ), true ) )
				if( GetComponent( required.m_Type0 ) == null )
					AddComponent( required.m_Type0 );
			Component c = (Component)Activator.CreateInstance( type, true );
			c._gameObject = this;
			components.Add( c );
			if( activeInHierarchy )
				Engine.Wake( c );
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent( typeof( T ) ); }

		public Component GetComponent( Type type )
		{
			foreach( Component c in components )
				if( type.IsInstanceOfType( c ) && !c._destroyed )
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach( Component c in components )
				if( c is T t && !c._destroyed )
					list.Add( t );
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>( false ); }

		public T GetComponentInChildren<T>( bool includeInactive )
		{
			T[] all = GetComponentsInChildren<T>( includeInactive );
			return all.Length > 0 ? all[0] : default( T );
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>( false ); }

		public T[] GetComponentsInChildren<T>( bool includeInactive )
		{
			List<T> list = new List<T>();
			Collect( this, includeInactive, list );
			return list.ToArray();
		}

		private static void Collect<T>( GameObject go, bool includeInactive, List<T> list )
		{
			if( !includeInactive && !go.activeInHierarchy )
				return;
			list.AddRange( go.GetComponents<T>() );
			foreach( Transform child in go.transform.children )
				Collect( child.gameObject, includeInactive, list );
		}

		/// <summary>
		/// This stub returns components on inactive objects too. Unity's overload without
		/// includeInactive skips components on inactive GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for( Transform t = transform; t != null; t = t.parent )
			{
				T c = t.gameObject.GetComponent<T>();
				if( c != null )
					return c;
			}
			return default( T );
		}

		public bool CompareTag( string inTag ) { return tag == inTag; }

		public void SendMessage( string methodName, object value = null )
		{
			foreach( Component c in components.ToArray() )
				if( c is MonoBehaviour mb )
					Engine.Call( mb, methodName, value );
		}

		public static GameObject Find( string name )
		{
			foreach( GameObject go in Engine.AllObjects() )
				if( go.activeInHierarchy && ( go.name == name || ( name.Contains( "/" ) && go.transform.parent == null && go.transform.Find( name.Substring( name.IndexOf( '/' ) + 1 ) ) != null && name.StartsWith( go.name + "/" ) ) ) )
					return go.name == name ? go : go.transform.Find( name.Substring( name.IndexOf( '/' ) + 1 ) ).gameObject;
			return null;
		}
	}
}
