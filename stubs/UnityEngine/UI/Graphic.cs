// Stand-in for the Unity engine (UnityEngine.UI): the base of the drawn UI elements (nothing is drawn here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color _color = Color.white;
		[SerializeField] private bool _raycastTarget = true;
		[SerializeField] private Material _material;

		public virtual Color color { get { return _color; } set { _color = value; } }
		public virtual bool raycastTarget { get { return _raycastTarget; } set { _raycastTarget = value; } }
		public virtual Material material { get { return _material; } set { _material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		/// <summary>
		/// Marking dirty does nothing here, whereas Unity queues the graphic for a rebuild.
		/// </summary>
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }

		protected virtual void OnPopulateMesh( VertexHelper vh ) { vh.Clear(); }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
