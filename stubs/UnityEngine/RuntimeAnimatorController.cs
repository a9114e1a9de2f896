// Stand-in for the Unity engine (UnityEngine): an animator's controller, with one state for each of its clips, named
// after it; the first is the default state.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}
}
