// Stand-in for the SkinnedMeshCombiner asset: merges the sprite meshes below it into one SkinnedMeshRenderer on its own object.
using Anima2D;
using UnityEngine;

public class SkinnedMeshCombiner : MonoBehaviour
{
	public int CombinedMeshSortingOrder;

	public bool isMeshCombined { get; private set; }

	public void CombineMesh()
	{
		SkinnedMeshRenderer combined = GetComponent<SkinnedMeshRenderer>();
		if (combined == null)
		{
			combined = gameObject.AddComponent<SkinnedMeshRenderer>();
		}
		foreach (SpriteMeshInstance part in GetComponentsInChildren<SpriteMeshInstance>(true))
		{
			if (combined.sharedMaterial == null)
			{
				combined.sharedMaterial = part.sharedMaterial;
			}
			part.enabled = false;
		}
		combined.sortingOrder = CombinedMeshSortingOrder;
		isMeshCombined = true;
	}
}
