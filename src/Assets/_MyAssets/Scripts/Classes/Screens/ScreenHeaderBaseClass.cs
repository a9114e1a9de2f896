/*
 * Slides a screen header between an extended and a retracted position and locks input while it
 * moves. Subclasses implement Show and Hide, and they call Move. Move either jumps straight to the
 * target or animates there with one tween that is kept and reused. Input is switched off for the
 * length of the animation. It comes back once a show passes 70% progress, or when a hide
 * completes.
 */
using System ;
using UnityEngine ;
using UnityEngine.UI ;


public abstract class ScreenHeaderBaseClass : EasyMonoBehaviour
{
	[SerializeField] protected Button [] _headerButtons ;
	
	protected const int RETRACT_HEIGHT = 122 ;
	protected const int HEADER_HEIGHT = 50 ;
	protected const float ANIMATE_SECONDS = 1.5f ;
	protected float	_extendedPosition ;
	private Tween _moveTween ;
	
	
	/// <summary>
	/// The first button's state stands for the whole header. With no buttons this reports false.
	/// </summary>
	public bool IsInteractable {
		get {
			bool returnValue = false ;
			if ( _headerButtons.Length > 0 ) {
				returnValue = _headerButtons [ 0 ].interactable ;
			}
			return returnValue ;
		}
	}
	
	protected void SetHeaderButtonsInteractable ( bool inIsInteractable )
	{
		for ( int i = _headerButtons.Length - 1 ; i >= 0 ; --i ) {
			_headerButtons [ i ].interactable = inIsInteractable ;
		}
	}
	
	public abstract void Show ( bool inInstant = false ) ;
	public abstract void Hide ( bool inInstant = false ) ;
	
	
	protected void Move ( bool inInstant, bool inShow, lib.utils.Common.Transitions inTransition )
	{
		// Showing targets _extendedPosition. Hiding targets a point RETRACT_HEIGHT further along
		// y.
		var toPos = inShow ? _extendedPosition : _extendedPosition + RETRACT_HEIGHT ;
		if ( inInstant ) {
			y = toPos ;
		} else if ( toPos != y ) {
			// The duration scales with distance. A full 122-unit move takes 1.5 seconds, and a
			// 61-unit move takes 0.75 seconds.
			var time = Mathf.Abs ( toPos - y ) / RETRACT_HEIGHT * ANIMATE_SECONDS ;
			GameController.Obj.DisableInput ( time ) ;
			if ( _moveTween != null ) {
				_moveTween.Deactivate () ;
				_moveTween.RunTimeReset ( this, time, inTransition ) ;
			} else {
				_moveTween = new Tween ( this, time, inTransition, true ) ;
			}
			_moveTween.moveY ( toPos ) ;
			_moveTween.Activate () ;
			
			if ( inShow ) {
				_moveTween.OnUpdate += EnableInputAfterProgressReached ;
			} else {
				_moveTween.OnComplete += ( sender, args ) => { 
													GameController.Obj.EnableInput () ;
												} ;
			}
		}
	}
	
	
	private void EnableInputAfterProgressReached ( object sender, EventArgs e )
	{
		var castSender = sender as Tween ;
		// Once past 70% progress, the handler unsubscribes itself so input is enabled only once.
		if ( castSender.progress > 0.7f ) {
			castSender.OnUpdate -= EnableInputAfterProgressReached ;
			GameController.Obj.EnableInput () ;
		}
	}
}
