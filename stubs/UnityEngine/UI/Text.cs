// Stand-in for the Unity engine (UnityEngine.UI): a UI text label (its size is measured by TextGenerator).
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] private string _text = "";
		[SerializeField] private int _fontSize = 14;
		[SerializeField] private float _lineSpacing = 1f;
		private TextGenerator _generator;

		public virtual string text { get { return _text; } set { _text = value ?? ""; } }
		public int fontSize { get { return _fontSize; } set { _fontSize = value; } }
		public float pixelsPerUnit { get { return 1f; } }
		public TextGenerator cachedTextGenerator { get { return _generator ?? ( _generator = new TextGenerator() ); } }
		public float preferredHeight { get { return cachedTextGenerator.GetPreferredHeight( _text, GetGenerationSettings( new Vector2( rectTransform.rect.width, 0f ) ) ); } }

		public TextGenerationSettings GetGenerationSettings( Vector2 extents )
		{
			return new TextGenerationSettings { fontSize = _fontSize, lineSpacing = _lineSpacing, generationExtents = extents, scaleFactor = 1f };
		}
	}
}
