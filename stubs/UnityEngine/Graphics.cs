// Stand-in for the Unity engine (UnityEngine): drawing calls. Nothing is drawn.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit( Texture source, RenderTexture dest, Material mat ) { }
	}
}
