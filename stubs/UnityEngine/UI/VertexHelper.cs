// Stand-in for the Unity engine (UnityEngine.UI): the vertices a Graphic fills in OnPopulateMesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private readonly List<Vector3> _positions = new List<Vector3>();

		public void Clear() { _positions.Clear(); }
	}
}
