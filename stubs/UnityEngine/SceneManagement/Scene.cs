// Stand-in for the Unity engine (UnityEngine.SceneManagement): a loaded scene, known by its name.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public bool isLoaded { get; internal set; }
		public bool IsValid() { return name != null; }
	}
}
