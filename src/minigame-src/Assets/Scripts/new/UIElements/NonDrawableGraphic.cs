// Convenience class to mask stuff
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ignores material and vertex rebuild requests and emits an empty mesh, so nothing is rendered.
/// </summary>
public class NonDrawableGraphic : Graphic
{
	public override void SetMaterialDirty() { return; }

	public override void SetVerticesDirty() { return; }

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
