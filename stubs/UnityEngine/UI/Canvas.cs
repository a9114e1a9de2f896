// Stand-in for the Unity engine (UnityEngine): the root of a UI tree (nothing is drawn, so there is nothing to update).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}
}
