// Stand-in for the Unity engine (UnityEngine): an event of an animation clip; as the clip plays past its time, the
// player sends the named method to its object, with its string parameter when it has one.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
	}
}
