// Stand-in for the Unity engine (UnityEngine.UI): layout groups with their padding and spacing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] private RectOffset _padding = new RectOffset();

		public RectOffset padding { get { return _padding; } set { _padding = value; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] private float _spacing;

		public float spacing { get { return _spacing; } set { _spacing = value; } }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
