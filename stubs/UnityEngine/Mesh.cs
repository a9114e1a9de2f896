// Stand-in for the Unity engine (UnityEngine): a mesh holds its vertices, triangles and uvs; a MeshFilter holds a mesh.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];

		public Bounds bounds
		{
			get
			{
				if( vertices.Length == 0 )
					return new Bounds();
				Vector3 min = vertices[0], max = vertices[0];
				foreach( Vector3 v in vertices )
				{
					min = new Vector3( Mathf.Min( min.x, v.x ), Mathf.Min( min.y, v.y ), Mathf.Min( min.z, v.z ) );
					max = new Vector3( Mathf.Max( max.x, v.x ), Mathf.Max( max.y, v.y ), Mathf.Max( max.z, v.z ) );
				}
				return new Bounds( ( min + max ) * 0.5f, max - min );
			}
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}
}
