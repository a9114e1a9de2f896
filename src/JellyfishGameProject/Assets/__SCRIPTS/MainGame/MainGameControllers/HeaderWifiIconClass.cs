/*
 * Shows a header icon for the server connection state: an on, off or refreshing sprite, with the
 * refreshing sprite spun by a coroutine. The sprites are loaded once into static fields shared by
 * all instances, so Initialise has to run before State is set. Setting State picks the sprite and
 * starts or stops the spin. OnEnable re-applies the current state, so the spin resumes after the
 * object is enabled again.
 */
using AssetBundles;
using lib;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HeaderWifiIconClass : MonoBehaviour 
{
    /// <summary>
    /// Spin speed while refreshing; at 180, one full turn takes two seconds.
    /// </summary>
    public const float          DEGREES_PER_SECOND = 180.0f;

    private Image               _icon;
    /// <summary>
    /// Added the first time State is set; the spin advances its rotationDegrees.
    /// </summary>
    private EasyMonoBehaviour   _iconBehaviour;

    static private Sprite       _wifiOffIconTexture = null;
    static private Sprite       _wifiOnIconTexture;
    static private Sprite       _wifiRefreshIconTexture;

    private ServerInterfaceClass.Communications _state;
    private IEnumerator                         spinner;


    public void Initialise()
    {
        if (_wifiOffIconTexture == null)
            _wifiOffIconTexture = AssetBundleManager.LoadSprite("zkassets", "wifi-off", false);

        if (_wifiOnIconTexture == null)
            _wifiOnIconTexture = AssetBundleManager.LoadSprite("zkassets", "wifi-on", false);

        if (_wifiRefreshIconTexture == null)
            _wifiRefreshIconTexture = AssetBundleManager.LoadSprite("zkassets", "wifi-refresh", false);
    }

    private void OnEnable() 
    {
        // Invoked setter explicitly 
        // - Debug scenes leaving State setting off
        State = State;
    }

    public ServerInterfaceClass.Communications State
    {
        get
        {
            return _state;
        }

        set
        {
            _state = value;

            // On and Refreshing each have their own sprite; every other state shows the off
            // sprite.
            Sprite      icon = (_state == ServerInterfaceClass.Communications.On)? _wifiOnIconTexture: 
                    (_state == ServerInterfaceClass.Communications.Refreshing? _wifiRefreshIconTexture: _wifiOffIconTexture);

            if (_icon == null)
                _icon = GetComponent<Image>();

            if (_iconBehaviour == null)
                _iconBehaviour = _icon.gameObject.AddComponent<EasyMonoBehaviour>();

            if (_icon.sprite != icon)
                _icon.sprite = icon;

            // Any previous spinner is stopped before a new one starts, so repeated Refreshing sets
            // never run two spins. The spin starts only while the component is active; OnEnable
            // starts it later otherwise.
            if (_state == ServerInterfaceClass.Communications.Refreshing)
            {
                if (spinner != null)
                    StopCoroutine(spinner);

                spinner = null;

                if (isActiveAndEnabled == true)
                    StartCoroutine(spinner = spinIcon());
            }
            else
            {
                if (spinner != null)
                    StopCoroutine(spinner);

                spinner = null;
                // Leaving Refreshing resets the angle to 0, so the icon isn't left tilted.
                _iconBehaviour.rotationDegrees = 0.0f;
            }
        }
    }

    /// <summary>
    /// Runs until stopped, adding deltaTime times 180 degrees each frame, which is about 3 degrees
    /// per frame at 60 frames per second.
    /// </summary>
    private IEnumerator spinIcon()
    {
        while (true)
        {
            _iconBehaviour.rotationDegrees += Time.deltaTime * DEGREES_PER_SECOND;
            yield return 0;
        }    
    }
}
