// Stand-in for Anima2D (Anima2D): one bone of a 2D rig.
using UnityEngine;

namespace Anima2D
{
	public class Bone2D : MonoBehaviour
	{
		public float length { get; set; }
	}
}
