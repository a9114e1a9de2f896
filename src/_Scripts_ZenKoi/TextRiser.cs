/*
 * Shows a message as UI text that fades in while rising to a rest height, holds, then fades out
 * while rising further and hides itself. Messages that arrive while one is on screen go into a
 * static queue shared by every instance. The next message is shown as soon as the current one
 * completes. Update drives the timeline from Time.time: 2 s in, 4 s at rest, 2 s out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TextRiser : MonoBehaviour
{
	private const float		REST_Y							= 0.737f; // celing of UI
	private const float		REST_SECONDS					= 4.0f;
	private const float		FADE_IN_RISE_Y					= 0.092f;
	private const float		FADE_OUT_RISE_Y					= 0.092f;
	private const float		FADE_IN_SECONDS					= 2.0f;
	private const float		FADE_OUT_SECONDS				= 2.0f;

    private Text			_textField;
	private RectTransform	_rectTransform;
	private float			_anchorHeight;
	private float			_startTime;
	
	enum STATE
	{
    	In = 0,
        Rest = 1,
        Out = 2,
        Complete = 3
    }
	
	private STATE _state;
	
	/// <summary>
	/// Moves both anchors together so the height captured in Awake is kept.
	/// </summary>
	private float anchorY
	{
		get 
		{
			return _rectTransform.anchorMax.y;
		}
		set
		{
			Vector2 anchorMax = _rectTransform.anchorMax;
			Vector2 anchorMin = _rectTransform.anchorMin;
			anchorMax.y = value;
			anchorMin.y = value - _anchorHeight;
			_rectTransform.anchorMax = anchorMax;
			_rectTransform.anchorMin = anchorMin;
		}
	}
	
	private float alpha
	{
		get
		{
			return _textField.color.a;
		}
		set
		{
			Color c = _textField.color;
        	c.a = Mathf.Clamp01( value );
        	_textField.color = c;
		}
	}

	void Awake ()
	{
	    _textField = this.gameObject.GetComponent<Text>();
	    _rectTransform = this.gameObject.GetComponent<RectTransform>();
	    _anchorHeight = _rectTransform.anchorMax.y - _rectTransform.anchorMin.y;
	}
        
	void Start ()
	{
		this.gameObject.SetActive (false);
	}
	
        
	void Update ()
	{
		if ( ! this.gameObject.activeSelf )
			return;
		
        float now = Time.time;
        float lifetime = now - _startTime;

        if ( lifetime < FADE_IN_SECONDS )
        {
        	if ( _state != STATE.In )
        		_state = STATE.In;
        	
            float delta = lifetime / FADE_IN_SECONDS;
            // Sine easing: at 1 s, delta 0.5 becomes about 0.707, so alpha is 0.707 and anchorY is
            // 0.737 - 0.293*0.092 ≈ 0.710.
            delta = Mathf.Sin (delta * Mathf.PI * 0.5f );
            alpha = delta;
            anchorY = REST_Y - (( 1.0f - delta ) * FADE_IN_RISE_Y );
        }
        else
        if ( lifetime < FADE_IN_SECONDS + REST_SECONDS )
        {
            if ( _state != STATE.Rest )
            {
                // Rest values are applied once on entry, so the text sits exactly at full alpha
                // and at REST_Y.
                _state = STATE.Rest;
                alpha = 1.0f;
                anchorY = REST_Y;
            }
        }
        else
        if ( lifetime < ( FADE_IN_SECONDS + REST_SECONDS ) + FADE_OUT_SECONDS )
        {
            if ( _state != STATE.Out )
            {
	        	if ( _state != STATE.Out )
	        		_state = STATE.Out;
            }

            float delta = ( lifetime - ( FADE_IN_SECONDS + REST_SECONDS ) ) / FADE_OUT_SECONDS;
            // Cosine easing: at 7 s, delta 0.5 becomes about 0.293, giving alpha 0.707 and anchorY
            // ≈ 0.764.
            delta = 1.0f - Mathf.Cos( delta * Mathf.PI * 0.5f );
            alpha = 1.0f - delta;
            anchorY = REST_Y + ( delta * FADE_OUT_RISE_Y );
        }
        else
        {
            if ( _state != STATE.Complete )
            {
                _state = STATE.Complete;
                alpha = 0.0f;
                // Deactivation must come before dequeuing, because Initialise queues the message
                // instead of showing it while the object is active.
                this.gameObject.SetActive ( false );
                
                if ( RiserQueue == null )
                {
                	RiserQueue = new Queue<string>();
                }
                
                if ( RiserQueue.Count > 0 )
                {
                	string nextMsg = RiserQueue.Dequeue();
                	Initialise ( nextMsg );
               } 
            }
        }
	}
        
	private static Queue<string> RiserQueue = null; 
	private void Initialise ( string inMessage )
	{
		if ( this.gameObject.activeSelf == true )
		{
         	if ( RiserQueue == null )
         	{
         		RiserQueue = new Queue<string>();
         	}
         	
         	RiserQueue.Enqueue( inMessage );
		}
		else
		{ 
	        _startTime = Time.time;
	        _state = STATE.In;
	        _textField.text = inMessage;
	        // Starts below REST_Y by the rise distance, which is where the fade-in curve begins at
	        // zero time.
	        this.anchorY = REST_Y - FADE_OUT_RISE_Y;
	        alpha = 0.0f;
	        this.gameObject.SetActive ( true );
    	    AudioClass.Play( "Zen_UI_Text", 0.0f, 0, 1.0f, false );
        }
	}
		
	public void Display ( string inMessage )
	{
		Initialise ( inMessage );
	}
	
	public void DestroyAll ( )
	{
		_state = STATE.Complete;
		alpha = 0.0f;
		gameObject.SetActive ( false );
		
		// Clears the shared queue, dropping messages that are pending for every instance.
		if ( RiserQueue != null )
			RiserQueue.Clear();
	}
}
