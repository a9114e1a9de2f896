// Stand-in for the Unity engine (UnityEngine): an axis-aligned box.
namespace UnityEngine
{
	public struct Bounds
	{
		public Bounds( Vector3 center, Vector3 size )
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
	}
}
