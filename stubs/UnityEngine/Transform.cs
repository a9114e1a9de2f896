// Stand-in for the Unity engine (UnityEngine): position, rotation and scale, and the parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return _parent; } set { SetParent( value, true ); } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return children.Count; } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint( localPosition ); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse( _parent.rotation ) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler( value ); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler( value ); } }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				return _parent == null ? s : Vector3.Scale( _parent.lossyScale, s );
			}
		}

		public Vector3 TransformPoint( Vector3 p )
		{
			Vector3 local = localRotation * Vector3.Scale( localScale, p ) + localPosition;
			return _parent == null ? local : _parent.TransformPoint( local );
		}

		public Vector3 InverseTransformPoint( Vector3 p )
		{
			Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint( p );
			Vector3 r = Quaternion.Inverse( localRotation ) * ( inParent - localPosition );
			return new Vector3( Div( r.x, localScale.x ), Div( r.y, localScale.y ), Div( r.z, localScale.z ) );
		}

		private static float Div( float a, float b ) { return b == 0f ? 0f : a / b; }

		public void SetParent( Transform p ) { SetParent( p, true ); }

		/// <summary>
		/// Nothing here stops the new parent from being this transform or one of its descendants,
		/// which Unity refuses.
		/// </summary>
		public void SetParent( Transform p, bool worldPositionStays )
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if( _parent != null )
				_parent.children.Remove( this );
			_parent = p;
			if( p != null )
				p.children.Add( this );
			if( worldPositionStays )
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3( Div( scale.x, ps.x ), Div( scale.y, ps.y ), Div( scale.z, ps.z ) );
			}
			if( wasActive != gameObject.activeInHierarchy )
				Engine.ActiveChanged( gameObject, !wasActive );
		}

		public Transform GetChild( int index ) { return children[index]; }

		public Transform Find( string path )
		{
			Transform t = this;
			foreach( string part in path.Split( '/' ) )
			{
				t = t.children.Find( c => c.name == part );
				if( t == null )
					return null;
			}
			return t;
		}

		/// <summary>
		/// The move is turned by the world rotation but added to the local position. Under a
		/// rotated or scaled parent this differs from Unity, which moves the world position.
		/// </summary>
		public void Translate( Vector3 v ) { localPosition += rotation * v; }
		public void Rotate( Vector3 eulers ) { localRotation = localRotation * Quaternion.Euler( eulers ); }
		public void Rotate( float x, float y, float z ) { Rotate( new Vector3( x, y, z ) ); }
		public void Rotate( Vector3 axis, float angle ) { localRotation = localRotation * Quaternion.AngleAxis( angle, axis ); }
		public void Translate( float x, float y, float z ) { Translate( new Vector3( x, y, z ) ); }

		/// <summary>
		/// A root object always reports index 0 here and ignores SetSiblingIndex, whereas Unity
		/// orders root objects within their scene.
		/// </summary>
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf( this ); }

		public void SetSiblingIndex( int index )
		{
			if( _parent == null )
				return;
			_parent.children.Remove( this );
			_parent.children.Insert( Mathf.Clamp( index, 0, _parent.children.Count ), this );
		}

		public void SetAsLastSibling() { SetSiblingIndex( int.MaxValue ); }
		public void SetAsFirstSibling() { SetSiblingIndex( 0 ); }

		public bool IsChildOf( Transform p )
		{
			for( Transform t = this; t != null; t = t._parent )
				if( t == p )
					return true;
			return false;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
