// Stand-in for Anima2D (Anima2D): a skinned sprite mesh on a bone rig; its material and bones are set by the scene.
using System.Collections.Generic;
using UnityEngine;

namespace Anima2D
{
	public class SpriteMeshInstance : MonoBehaviour
	{
		public Material sharedMaterial { get; set; }

		public List<Bone2D> bones { get; set; } = new List<Bone2D>();
	}
}
