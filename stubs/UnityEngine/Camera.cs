// Stand-in for the Unity engine (UnityEngine): a camera, seen as orthographic: screen points map to the world
// through its position, orthographicSize and aspect. Nothing is rendered.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		private float _aspect = -1f;

		public static Camera main
		{
			get
			{
				Camera[] all = FindObjectsOfType<Camera>();
				foreach( Camera c in all )
					if( c.enabled && c.CompareTag( "MainCamera" ) )
						return c;
				// With no enabled camera tagged MainCamera, the first camera found is returned
				// here, while Unity's Camera.main gives null.
				return all.Length > 0 ? all[0] : null;
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public float aspect { get { return _aspect > 0f ? _aspect : (float)Screen.width / Screen.height; } set { _aspect = value; } }
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = Color.black;
		public RenderTexture targetTexture { get; set; }
		private int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Vector3 ScreenToWorldPoint( Vector3 position )
		{
			// Rotation is ignored here, unlike Unity.
			Vector3 p = transform.position;
			return new Vector3( p.x + ( position.x / pixelWidth * 2f - 1f ) * orthographicSize * aspect, p.y + ( position.y / pixelHeight * 2f - 1f ) * orthographicSize, p.z + position.z );
		}

		public Vector3 WorldToScreenPoint( Vector3 position )
		{
			Vector3 p = transform.position;
			return new Vector3( ( ( position.x - p.x ) / ( orthographicSize * aspect ) + 1f ) * 0.5f * pixelWidth, ( ( position.y - p.y ) / orthographicSize + 1f ) * 0.5f * pixelHeight, position.z - p.z );
		}

		public void Render() { }
	}
}
