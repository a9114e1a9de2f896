// Stand-in for the Unity engine (UnityEngine): an event of an animation clip; as the clip plays past its time, the
// player sends the named method to its object.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}
}
