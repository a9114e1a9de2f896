/*
 * Abstract header widget that shows a currency count, pulses its icon when the count rises and
 * hands its tap to a subclass. Subclasses supply GetQuantity, CurrencyUpdateHandler and
 * OnTriggeredHandler. Update polls GetQuantity every frame. For instances with a plus button it
 * shows either that button or a wifi icon, based on a connection state kept in static fields and
 * shared by all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

//
//  NOTES:
//     derived to HeaderPremiumCurrencyClass.cs and HeaderStandardCurrencyClass.cs
public abstract class HeaderCurrencyBaseClass : EasyMonoBehaviour
{
    [SerializeField] private Text _label;
    [SerializeField] private Image _plusButton;
    [SerializeField] private Animator _currencyImageAnimator;
    static int PulseAnimatorTrigger = Animator.StringToHash( "pulse" ) ;

    private static ServerInterfaceClass.Communications _state = ServerInterfaceClass.Communications.Invalid;
	private static bool _online = true ;
    private HeaderWifiIconClass _wifiIcon;

    public virtual void Initialise()
    {        
        // The Invalid-to-On switch happens only once across all instances. The server change event
        // is subscribed in that same call, and only if that instance has a plus button.
        if( _state == ServerInterfaceClass.Communications.Invalid ){
            _state = ServerInterfaceClass.Communications.On;

            if( _plusButton != null ){
                GameClass.Obj.ServerPhp.ChangeEvent += ConnectionStateChangeHandler;
            }
        }

        // Lets the subclass refresh its value before the first Update.
        CurrencyUpdateHandler( this, null );
        
        Button button = gameObject.GetComponent<Button>();
        if(button != null)
        {
            button.onClick.AddListener(delegate{OnTriggeredHandler();});
        }
    }
    
    protected abstract void CurrencyUpdateHandler( object sender, EventArgs e );
    protected abstract void OnTriggeredHandler();
    
    static Coroutine _delayedStatusUpdateCoroutine = null;

    /// <summary>
    /// While a delayed re-check is pending, changes are dropped. A refresh while On with internet
    /// reachable is ignored, so the UI does not flicker. Going from Off to Refreshing enters
    /// Refreshing and re-checks after a delay. Otherwise the server state is copied, with
    /// Refreshing mapped to Off when the internet is unreachable.
    /// </summary>
    private static void ConnectionStateChangeHandler( object sender, EventArgs e ) {
        if( _delayedStatusUpdateCoroutine != null ){
            return;
        }

        if( _state == ServerInterfaceClass.Communications.On && GameClass.Obj.ServerPhp.ConnectionState == ServerInterfaceClass.Communications.Refreshing && GameClass.Obj.InternetReachable ) {
            // ignore the change.
        }
        else
        if( _state == ServerInterfaceClass.Communications.Off && GameClass.Obj.ServerPhp.ConnectionState == ServerInterfaceClass.Communications.Refreshing  ){
            _state = ServerInterfaceClass.Communications.Refreshing;
            _delayedStatusUpdateCoroutine = GameController.Obj.StartCoroutine( DelayedStatusUpdateHandler() );
        }
        else
        if( _state != GameClass.Obj.ServerPhp.ConnectionState ){
            _state = GameClass.Obj.ServerPhp.ConnectionState ;
            
            if( _state == ServerInterfaceClass.Communications.Refreshing && ! GameClass.Obj.InternetReachable ){
                _state = ServerInterfaceClass.Communications.Off;
            }
            
            if( _online && _state == ServerInterfaceClass.Communications.Off ){
                _online = false;
            }
            
            if( ! _online && _state == ServerInterfaceClass.Communications.On ){
                _online = true;
            }
            
        }
        
    }

    /// <summary>
    /// After 1.2 seconds it clears the handle first, so the handler's pending-check guard lets the
    /// re-evaluation against the current server state through.
    /// </summary>
    private static IEnumerator DelayedStatusUpdateHandler(){
        yield return new WaitForSeconds( 1.2f );
        _delayedStatusUpdateCoroutine = null;
        ConnectionStateChangeHandler( null, null );
    }
    
    public void Update()
    {
        int quantity = GetQuantity();

        if ( _displayedQty != quantity )
        {
            // Pulses only when the count rises from a value already shown. The first display, from
            // -1, does not pulse.
            if ( _displayedQty < quantity && _displayedQty >= 0 )
            {
                _currencyImageAnimator.SetTrigger( PulseAnimatorTrigger );
            }
            _displayedQty = quantity;
            _label.text = _displayedQty.ToString();
        }

        if ( _plusButton != null )
        {
            // Found lazily on the first Update and hidden at once. Update then keeps it in step
            // with the shared state.
            if ( _wifiIcon == null )
            {
                _wifiIcon = GetComponentInChildren<HeaderWifiIconClass>();
                _wifiIcon.Initialise();
                _wifiIcon.gameObject.SetActive( false );
            }

            // The plus button shows only while On, and the wifi icon takes its place otherwise.
            // SetActive is called only when visibility actually changes.
            bool showPlus = _state == ServerInterfaceClass.Communications.On ;
            if( _plusButton.gameObject.activeSelf != showPlus ){
                _plusButton.gameObject.SetActive( showPlus );
            }

            if( _wifiIcon.gameObject.activeSelf == showPlus ){
                _wifiIcon.gameObject.SetActive( ! showPlus );
            }

            if( _wifiIcon.State != _state ){
                _wifiIcon.State = _state;
            }
        }
    }
    
    /// <summary>
    /// -1 forces the label to be written on the first Update.
    /// </summary>
    int _displayedQty = -1;
    protected abstract int GetQuantity();
    
    public void DisableInteractivityAndHidePlusButton()
    {
        Image img = GetComponent<Image>();
        if( img != null )
        {
            img.raycastTarget = false;
        }
        
        if( _plusButton != null )
        {
            _plusButton.enabled = false;
        }
    }
}
