using UnityEngine;
using UnityEngine.UI;

// The ring gauge drawn over the pond while an egg hatches or a partner is wooed. Show and Hide fade it
// in and out (a Hide of another gauge type than the one showing is ignored); FrameUpdate moves the fade
// and the ring's fill towards Value.
public class FullScreenCircularGaugeClass : EasyMonoBehaviour
{
	public enum GaugeType { HATCHING, WOOING }

	private const float FADE_PER_SECOND = 4f;

	private Image _fill;
	private GaugeType _type;
	private float _targetAlpha;

	// From 0 (empty) to 1 (full).
	public float Value { get; set; }

	// When set, the gauge stays at the screen's centre; when not, the pond moves it over the egg.
	public bool FollowCamera { get; set; }

	public void Initialise()
	{
		Image[] images = GetComponentsInChildren<Image>( true );
		_fill = images.Length > 0 ? images[images.Length - 1] : null;
		HideImmediately();
	}

	public void Show( GaugeType inType )
	{
		_type = inType;
		_targetAlpha = 1f;
		FollowCamera = true;
		if( !gameObject.activeSelf )
		{
			alpha = 0f;
			gameObject.SetActive( true );
		}
	}

	public void Hide( GaugeType inType )
	{
		if( inType == _type )
			_targetAlpha = 0f;
	}

	public void HideImmediately()
	{
		_targetAlpha = 0f;
		alpha = 0f;
		gameObject.SetActive( false );
	}

	public void FrameUpdate()
	{
		if( !gameObject.activeSelf )
			return;
		alpha = Mathf.MoveTowards( alpha, _targetAlpha, FADE_PER_SECOND * Time.deltaTime );
		if( _fill != null )
			_fill.fillAmount = Mathf.Clamp01( Value );
		if( alpha <= 0f && _targetAlpha <= 0f )
			gameObject.SetActive( false );
	}
}
