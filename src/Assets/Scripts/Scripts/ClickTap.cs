/*
 * Shows a tap hint made of two sprite rings. They grow from 0.3 to full scale and fade in and out
 * on a 1.1-second loop, with the second ring half a loop ahead. Awake builds the rings from a
 * loaded sprite, giving each ring its own copy of the serialized material, and then hides the
 * hint. FrameUpdate does nothing unless the hint is visible and Start has run.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class ClickTapClass : EasyMonoBehaviour
{
	private GameObject[]		_ring = new GameObject[2];
	private SpriteRenderer[]	_ringRenderer = new SpriteRenderer[2];
	private EasyMonoBehaviour[]	_ringEasy = new EasyMonoBehaviour[2];
	/// <summary>
	/// Static, so this flag is shared by every tap hint instance.
	/// </summary>
	public static bool _started = false;

	private float 				_startTime;
	private const float 		LOOP_DURATION = 1.1f;
	private const float 		MAX_ALPHA = 0.5f;

	private bool				_visible;

	[SerializeField] private Material _material;

	void Awake()
	{
		CreateRings();

		Hide();
	}

	public void Show( float inX, float inY )
	{
		_visible = true;
		gameObject.SetActive(true);

		SetXY( inX, inY );
	}

	public void Hide()
	{
		_visible = false;
		gameObject.SetActive(false);
	}

	void Start()
	{
		gameObject.SetActive(_visible);
		_started = true;
	}

	void CreateRings()
	{
		Sprite ring = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "ClickTapRing", false );

		for( int i = 0; i < 2; ++i )
		{
			_ring[i] = new GameObject( "clickTap_ring" + i );
			_ringRenderer[i] = _ring[i].AddComponent< SpriteRenderer >(); 
			_ringRenderer[i].material = new Material( _material ); 
			_ringEasy[i] = _ring[i].AddComponent< EasyMonoBehaviour >(); 

			_ringRenderer[i].sprite = ring;

			_ring[i].transform.SetParent( transform );
			_ring[i].transform.localPosition = Vector3.zero;
		}

		// force a draw first time we turn on (so no "pop")
		_visible = true;
		_started = true;
		_startTime = 0;
		FrameUpdate(0);
		_visible = false;
		// Restores both flags so the rings stay still until Start sets _started again.
		_started = false;
	}

	public void FrameUpdate( int inCurrentTime )
	{
		if( _visible == false || _started == false )
		{
			return;
		}

		float sec = inCurrentTime / 1000.0f;
		// _startTime is 0 after setup, so the loop phase comes straight from the absolute time.
		float elapsed = sec - _startTime;
		float looptime = elapsed % LOOP_DURATION;

		for( int i = 0; i < 2; ++i )
		{
			float looppos = looptime / LOOP_DURATION;
			// 0.55 is half of 1.1. At looptime 0.8, ring 0 is at 0.727 and ring 1 is at (1.35 %
			// 1.1) / 1.1 ≈ 0.227.
			if( i == 1 ) looppos = ((looptime + 0.55f) % LOOP_DURATION) / LOOP_DURATION;
			float scale = Mathf.Lerp( 0.3f, 1.0f, looppos );

			_ringEasy[i].scaleXY = scale; 

			if( _ringEasy[i].x != 0 || _ringEasy[i].y != 0 )
			{
				_ringEasy[i].SetXY( 0,0 );
			}

			float alpha = MAX_ALPHA;
			// Alpha ramps up over the first 20% of the loop, holds at 0.5, then fades over the
			// second half; at 0.75 it is 0.5 × (1 - 0.5) = 0.25.
			if( looppos < 0.2 )
			{
				alpha = Mathf.Lerp( 0.0f, MAX_ALPHA, Mathf.Clamp01( looppos * 5.0f ) );
			}
			if( looppos > 0.5 )
			{
				alpha = Mathf.Lerp( MAX_ALPHA, 0.0f, Mathf.Clamp01( ( looppos - 0.5f ) * 2.0f ) );
			}

			Color color = _ringRenderer[i].color;
			color.a = Mathf.Clamp01(alpha);
			_ringRenderer[i].color = color;
		}
	}
}
