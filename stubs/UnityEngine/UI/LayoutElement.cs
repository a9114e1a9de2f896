// Stand-in for the Unity engine (UnityEngine.UI): layout sizes that a layout group or fitter reads (-1 = not set).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
	}
}
