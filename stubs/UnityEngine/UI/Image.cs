// Stand-in for the Unity engine (UnityEngine.UI): a UI image showing a sprite.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite _sprite;
		[SerializeField] private float _fillAmount = 1f;

		public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01( value ); } }
	}
}
