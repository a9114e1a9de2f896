// Stand-in for the Unity engine (UnityEngine.UI): a UI image showing a texture.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture _texture;
		[SerializeField] private Rect _uvRect = new Rect( 0f, 0f, 1f, 1f );

		public Texture texture { get { return _texture; } set { _texture = value; } }
		public Rect uvRect { get { return _uvRect; } set { _uvRect = value; } }
	}
}
