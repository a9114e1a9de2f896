// Stand-in for the Unity engine (UnityEngine.UI): sets its object's height to the preferred (or minimum) height
// that its layout element, vertical layout group or text asks for.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] private FitMode _verticalFit;

		/// <summary>
		/// Only a vertical fit exists here; Unity's fitter also has a horizontal fit.
		/// </summary>
		public virtual void SetLayoutVertical()
		{
			if( _verticalFit == FitMode.Unconstrained )
				return;
			RectTransform rt = (RectTransform)transform;
			rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, Height( rt, _verticalFit == FitMode.PreferredSize ) );
		}

		private static float Height( Transform t, bool preferred )
		{
			LayoutElement element = t.GetComponent<LayoutElement>();
			float set = element == null ? -1f : preferred && element.preferredHeight >= 0f ? element.preferredHeight : element.minHeight;
			if( set >= 0f )
				return set;
			VerticalLayoutGroup group = t.GetComponent<VerticalLayoutGroup>();
			if( group != null && group.isActiveAndEnabled )
			{
				float sum = group.padding.top + group.padding.bottom;
				int count = 0;
				foreach( Transform child in t.children )
				{
					LayoutElement e = child.GetComponent<LayoutElement>();
					if( !child.gameObject.activeInHierarchy || ( e != null && e.ignoreLayout ) )
						continue;
					sum += Height( child, preferred ) + ( count++ > 0 ? group.spacing : 0f );
				}
				return sum;
			}
			Text text = t.GetComponent<Text>();
			return text != null && text.isActiveAndEnabled && preferred ? text.preferredHeight : 0f;
		}
	}
}
