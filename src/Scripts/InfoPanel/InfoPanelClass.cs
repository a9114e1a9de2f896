/*
 * Each panel owns a single coroutine slot that Run replaces, so starting any animation or delay
 * cancels the one before it. The panels share one LinkedList reached through ListNode, and a
 * process hands on from node to node: extending walks forward through Next in CompleteExtend,
 * minimising walks back through Previous in OnCompleteMinimiseHandler, and StartFirstWaitingPanel
 * then picks up the next panel still waiting. The static IsProcessing flag is set when a chain
 * starts and cleared by whichever panel ends it, and the static events report each stage to
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// One panel of the pond's info list, driven by InfoPanelControllerClass. A new panel fades in at the
// top, stays SecondsToStartMinimiseAfterFadeIn seconds and minimises into the info button; then the
// next waiting panel does the same. The info button extends every panel into its row, first to last,
// and minimises them again, last to first. A tapped panel acts (TriggerInfoPanel), fades out, and the
// extended panels below it move up. Only one of these processes runs at a time (IsProcessing).
public class InfoPanelClass : EasyMonoBehaviour
{
	public enum PanelState { Normal, PendingRemoval }

	public enum TransitionState { WaitingToFadeIn, FadingIn, Extended, Minimising, Minimised, Extending, FadingOut }

	private const float EXTENDED_X = 0f;
	/// <summary>
	/// A minimised panel slides left to this x; 0 is the extended position.
	/// </summary>
	private const float MINIMISED_X = -324f;
	/// <summary>
	/// Negative because rows go down from the top; added to each row's height in RowY.
	/// </summary>
	private const float INFO_PANELS_SEPARATION = -7f;
	private const float FADE_SECONDS = 0.3f;
	private const float MOVE_SECONDS = 0.25f;

	public static event EventHandler OnInitialiseEvent;
	public static event EventHandler OnStartExtendHandler;
	public static event EventHandler OnCompleteMinimiseEvent;
	public static event EventHandler OnCompleteLastMinimiseEvent;
	public static event EventHandler OnCompleteLastExtendEvent;
	public static event EventHandler OnCompleteLastFadeOutEvent;
	public static event EventHandler CollapsingAfterFadeOutEvent;
	public static event EventHandler OnCompleteCollapseEvent;
	public static event EventHandler IsProcessingChangedEvent;

	/// <summary>
	/// Static, so the flag covers every panel in the list rather than one.
	/// </summary>
	private static bool _isProcessing;

	/// <summary>
	/// Nulled by AfterDelay and Animate when they finish, so Run only stops a coroutine still in
	/// flight.
	/// </summary>
	private IEnumerator _routine;
	/// <summary>
	/// True from fade in until the first minimise, so a new panel's minimise does not hand on to
	/// its neighbour.
	/// </summary>
	private bool _isNewArrival;
	private bool _propagate;
	private Text _titleText;
	private Text _descriptionText;
	private Image _iconImage;
	private Button _button;

	public static bool IsProcessing
	{
		get { return _isProcessing; }
		set
		{
			// The event fires only on a real change, so setting the same value again stays silent.
			if( _isProcessing == value )
				return;
			_isProcessing = value;
			Fire( IsProcessingChangedEvent, null );
		}
	}

	public static bool IsCollapsing { get; set; }

	public LinkedListNode<InfoPanelClass> ListNode { get; set; }
	public PanelState CurrentPanelState { get; set; }
	public TransitionState CurrentTransitionState { get; set; }
	public float SecondsToStartMinimiseAfterFadeIn { get; set; } = 3f;

	public virtual bool IsFishSpecific { get { return false; } }
	protected virtual string PanelTitleText { get { return string.Empty; } }
	protected virtual string PanelDescriptionText { get { return string.Empty; } }
	protected virtual Sprite PanelIconTexture { get { return null; } }
	protected virtual bool ShowGotoSymbol { get { return true; } }

	public void Initialise()
	{
		CurrentPanelState = PanelState.Normal;
		CurrentTransitionState = TransitionState.WaitingToFadeIn;
		alpha = 0f;
		Text[] texts = GetComponentsInChildren<Text>( true );
		_titleText = texts.Length > 0 ? texts[0] : MakeChild<Text>( "Title" );
		_descriptionText = texts.Length > 1 ? texts[1] : MakeChild<Text>( "Description" );
		Transform icon = transform.Find( "Icon" );
		_iconImage = icon != null ? icon.GetComponent<Image>() : MakeChild<Image>( "Icon" );
		_button = GetComponentInChildren<Button>( true );
		if( _button == null )
			_button = gameObject.AddComponent<Button>();
		_button.onClick.AddListener( PanelClickedHandler );
		Transform gotoSymbol = transform.Find( "GotoSymbol" );
		if( gotoSymbol != null )
			gotoSymbol.gameObject.SetActive( ShowGotoSymbol );
		TryRefresh();
		Fire( OnInitialiseEvent, this );
	}

	public void TryRefresh()
	{
		// Returns when Initialise has not yet found or made the text fields.
		if( _titleText == null )
			return;
		_titleText.text = PanelTitleText;
		_descriptionText.text = PanelDescriptionText;
		if( _iconImage != null )
			_iconImage.sprite = PanelIconTexture;
	}

	// Takes the panel one step on: a waiting panel fades in, a minimised one extends, an extended one
	// minimises. With inPropagate the neighbour that comes next in the process carries on after it.
	public bool TryStartProcess( bool inPropagate )
	{
		_propagate = inPropagate;
		switch( CurrentTransitionState )
		{
		// A new panel starts at the top row, fully transparent, and fades in without moving.
		case TransitionState.WaitingToFadeIn:
			_isNewArrival = true;
			CurrentTransitionState = TransitionState.FadingIn;
			x = EXTENDED_X;
			y = 0f;
			alpha = 0f;
			Run( Animate( EXTENDED_X, 0f, 1f, FADE_SECONDS, () => OnCompleteFadeInHandler( this, EventArgs.Empty ) ) );
			return true;
		// Starts at the minimised x in its own row, fully visible, and slides right over
		// MOVE_SECONDS.
		case TransitionState.Minimised:
			CurrentTransitionState = TransitionState.Extending;
			Fire( OnStartExtendHandler, this );
			x = MINIMISED_X;
			y = RowY;
			alpha = 1f;
			Run( Animate( EXTENDED_X, RowY, 1f, MOVE_SECONDS, CompleteExtend ) );
			return true;
		case TransitionState.Extended:
			StartMinimising();
			return true;
		}
		// FadingIn, Minimising, Extending and FadingOut are mid-animation, so they take no step
		// and return false.
		return false;
	}

	public void TryUpdateInfoPanelInteractable( bool inInteractable )
	{
		if( _button != null )
			_button.interactable = inInteractable;
	}

	public void StartFadingOut( float inDelay )
	{
		// The state changes only once the delay has passed; a Run started meanwhile stops the
		// delay, and the fade never begins.
		Run( AfterDelay( inDelay, () =>
		{
			CurrentTransitionState = TransitionState.FadingOut;
			TryUpdateInfoPanelInteractable( false );
			IsProcessing = true;
			Run( Animate( x, y, 0f, FADE_SECONDS, CompleteFadeOut ) );
		} ) );
	}

	// Stops what the panel is doing: one that was still to show waits to fade in again, any other lies minimised.
	public virtual void ResetPanel()
	{
		if( _routine != null )
			StopCoroutine( _routine );
		_routine = null;
		_isNewArrival = false;
		if( CurrentTransitionState == TransitionState.FadingOut )
		{
			// A panel already fading out is removed at once instead of being reset.
			DestroyInfoPanel();
			return;
		}
		// A panel that never finished fading in stays invisible and will fade in again; every
		// reset panel returns to MINIMISED_X.
		bool waiting = CurrentTransitionState == TransitionState.WaitingToFadeIn || CurrentTransitionState == TransitionState.FadingIn;
		CurrentTransitionState = waiting ? TransitionState.WaitingToFadeIn : TransitionState.Minimised;
		x = MINIMISED_X;
		alpha = waiting ? 0f : 1f;
	}

	protected virtual void TriggerInfoPanel()
	{
		StartFadingOut( 0f );
	}

	protected virtual void OnCompleteFadeInHandler( object sender, EventArgs e )
	{
		CurrentTransitionState = TransitionState.Extended;
		// The minimise is its own delayed coroutine, so a Run in between, such as a tap's fade
		// out, cancels it.
		Run( AfterDelay( SecondsToStartMinimiseAfterFadeIn, StartMinimising ) );
	}

	protected virtual void OnCompleteMinimiseHandler( object sender, EventArgs e )
	{
		CurrentTransitionState = TransitionState.Minimised;
		Fire( OnCompleteMinimiseEvent, this );
		bool wasNewArrival = _isNewArrival;
		_isNewArrival = false;
		InfoPanelClass previous = ListNode != null && ListNode.Previous != null ? ListNode.Previous.Value : null;
		// Extended panels hand on upward through Previous, so a chain minimises last to first; a
		// new arrival never hands on, even with _propagate.
		if( !wasNewArrival && _propagate && previous != null && previous.CurrentTransitionState == TransitionState.Extended )
		{
			previous.TryStartProcess( true );
			return;
		}
		// Reached at the end of a minimise chain or after a new arrival minimises; either way the
		// next waiting panel gets its turn.
		Fire( OnCompleteLastMinimiseEvent, this );
		StartFirstWaitingPanel( ListNode != null ? ListNode.List : null );
	}

	protected void DestroyInfoPanel()
	{
		if( _routine != null )
			StopCoroutine( _routine );
		_routine = null;
		// Leaving the shared list first means later walks over it, and RowY, no longer count this
		// panel.
		if( ListNode != null && ListNode.List != null )
			ListNode.List.Remove( ListNode );
		ListNode = null;
		transform.SetParent( null );
		Destroy( gameObject );
	}

	private void StartMinimising()
	{
		CurrentTransitionState = TransitionState.Minimising;
		TryUpdateInfoPanelInteractable( false );
		Run( Animate( MINIMISED_X, y, 1f, MOVE_SECONDS, () => OnCompleteMinimiseHandler( this, EventArgs.Empty ) ) );
	}

	private void CompleteExtend()
	{
		CurrentTransitionState = TransitionState.Extended;
		TryUpdateInfoPanelInteractable( true );
		InfoPanelClass next = ListNode != null && ListNode.Next != null ? ListNode.Next.Value : null;
		// A waiting panel is set to Minimised so TryStartProcess extends it into its row instead
		// of fading it in at the top.
		if( _propagate && next != null && ( next.CurrentTransitionState == TransitionState.Minimised || next.CurrentTransitionState == TransitionState.WaitingToFadeIn ) )
		{
			next.CurrentTransitionState = TransitionState.Minimised;
			next.TryStartProcess( true );
			return;
		}
		Fire( OnCompleteLastExtendEvent, this );
		// Only the last panel of the chain clears the shared flag.
		IsProcessing = false;
	}

	private void CompleteFadeOut()
	{
		LinkedList<InfoPanelClass> list = ListNode != null ? ListNode.List : null;
		// Gathered before DestroyInfoPanel, since ListNode is null afterwards and the panels below
		// can no longer be reached.
		List<InfoPanelClass> below = new List<InfoPanelClass>();
		for( LinkedListNode<InfoPanelClass> node = ListNode != null ? ListNode.Next : null; node != null; node = node.Next )
			if( node.Value.CurrentTransitionState == TransitionState.Extended )
				below.Add( node.Value );
		DestroyInfoPanel();
		// Fires when this panel was the last one in the list.
		if( list == null || list.Count == 0 )
			Fire( OnCompleteLastFadeOutEvent, this );
		if( below.Count == 0 )
		{
			StartFirstWaitingPanel( list );
			return;
		}
		IsCollapsing = true;
		Fire( CollapsingAfterFadeOutEvent, this );
		// Each panel's RowY is read now, after the removal, so each moves up one row; only the
		// last animation carries the step that ends collapsing and starts the next waiting panel.
		for( int i = 0; i < below.Count; ++i )
		{
			InfoPanelClass panel = below[i];
			Action complete = null;
			if( i == below.Count - 1 )
			{
				complete = () =>
				{
					IsCollapsing = false;
					Fire( OnCompleteCollapseEvent, panel );
					StartFirstWaitingPanel( list );
				};
			}
			panel.Run( panel.Animate( EXTENDED_X, panel.RowY, 1f, MOVE_SECONDS, complete ) );
		}
	}

	// Carries on with the first panel still waiting to fade in, or ends the processing.
	private static void StartFirstWaitingPanel( LinkedList<InfoPanelClass> inList )
	{
		for( LinkedListNode<InfoPanelClass> node = inList != null ? inList.First : null; node != null; node = node.Next )
		{
			if( node.Value.CurrentTransitionState == TransitionState.WaitingToFadeIn )
			{
				// Set before starting, so the flag stays true through the fade in; with no waiting
				// panel the loop ends and the flag is cleared.
				IsProcessing = true;
				node.Value.TryStartProcess( true );
				return;
			}
		}
		IsProcessing = false;
	}

	private void PanelClickedHandler()
	{
		// Taps do nothing unless this panel is fully extended and no panel in the list is still
		// extending.
		if( CurrentTransitionState != TransitionState.Extended )
			return;
		for( LinkedListNode<InfoPanelClass> node = ListNode != null && ListNode.List != null ? ListNode.List.First : null; node != null; node = node.Next )
			if( node.Value.CurrentTransitionState == TransitionState.Extending )
				return;
		TriggerInfoPanel();
	}

	// The y of the panel's row when the list is extended: rows go down from the top, one panel high apart.
	private float RowY
	{
		get
		{
			int index = 0;
			// Counts the nodes before this one, so the first panel is row 0, as is a panel with no
			// list node.
			for( LinkedListNode<InfoPanelClass> node = ListNode; node != null && node.Previous != null; node = node.Previous )
				++index;
			// With a rect 60 high, the third panel (index 2) sits at 2 * (-7 - 60) = -134.
			return index * ( INFO_PANELS_SEPARATION - ( (RectTransform)transform ).rect.height );
		}
	}

	private void Run( IEnumerator inRoutine )
	{
		if( _routine != null )
			StopCoroutine( _routine );
		_routine = inRoutine;
		StartCoroutine( inRoutine );
	}

	private IEnumerator AfterDelay( float inSeconds, Action inAction )
	{
		if( inSeconds > 0f )
			yield return new WaitForSeconds( inSeconds );
		// Cleared before acting so a Run started by the action does not try to stop this finishing
		// coroutine.
		_routine = null;
		inAction();
	}

	private IEnumerator Animate( float inToX, float inToY, float inToAlpha, float inSeconds, Action inOnComplete )
	{
		float fromX = x, fromY = y, fromAlpha = alpha;
		// Steps by Time.deltaTime each frame; a zero duration skips the loop and applies the
		// targets in the same call.
		for( float t = 0f; t < inSeconds; t += Time.deltaTime )
		{
			float f = t / inSeconds;
			x = Mathf.Lerp( fromX, inToX, f );
			y = Mathf.Lerp( fromY, inToY, f );
			alpha = Mathf.Lerp( fromAlpha, inToAlpha, f );
			yield return null;
		}
		// Snapped to the targets because the last frame's fraction stays below 1.
		x = inToX;
		y = inToY;
		alpha = inToAlpha;
		_routine = null;
		if( inOnComplete != null )
			inOnComplete();
	}

	private T MakeChild<T>( string inName ) where T : Component
	{
		GameObject child = new GameObject( inName );
		child.transform.SetParent( transform, false );
		return child.AddComponent<T>();
	}

	private static void Fire( EventHandler inEvent, object inSender )
	{
		// Events with no listeners are skipped; every event carries EventArgs.Empty, with the
		// panel or null as sender.
		if( inEvent != null )
			inEvent( inSender, EventArgs.Empty );
	}
}
