/*
 * Credits screen that fills a text field with a fixed rich-text block and scrolls it with a linear
 * tween. Initialise builds the text and tween and records the text's starting y. Each activation
 * snaps back to that y and restarts the scroll.
 */
using UnityEngine;
using UnityEngine.UI;

using lib.locale;
using lib.utils;


public class ScreenCreditsClass : ScreenPanelBaseClass
{
    /// <summary>
    /// Passed in the tween's time slot, the slot RipplingButtonClass fills with RippleTime.
    /// </summary>
    private const float SCROLL_SPEED = 50f;

    /// <summary>
    /// The leading blank lines push the first heading down inside the text, and the color and size
    /// tags rely on rich text being enabled on the Text component.
    /// </summary>
    private const string CREDITS_STRING =

        "\n\n\n\n\n" +

        "\n\n\n\n\n" +

        "\n\n\n\n\n" +

        "\n\n\n\n\n" +

        "\n\n\n" +

        "<color='#ffffffff'>Founders</color>"
        + "\nAlex Morgan"
        + "\nJordan Ellis Morgan"

        + "\n\n<color='#ffffffff'>Programming</color>"
        + "\nAlex Morgan"
        + "\nSam Carter"
        + "\nRobin Hale"
        + "\nChris Dalton"
        + "\nPat Reyes"
        + "\nDana Whitfield"

       + "\n\n<color='#ffffffff'>Art</color>"
        + "\nJordan Ellis Morgan"
        + "\nErin Cole"

        + "\n\n<color='#ffffffff'>Music and Sound Design</color>"
        + "\nTidal Echo"
        + "\nSound Lantern"

        + "\n\n<color='#ffffffff'>Design</color>"
        + "\nAlex Morgan"
        + "\nJordan Ellis Morgan"
        + "\nSam Carter"

        + "\n\n<color='#ffffffff'>UX</color>"
        + "\nJordan Ellis Morgan"
        + "\nCasey Munro"

        + "\n\n<color='#ffffffff'>Support</color>"
        + "\nJordan Ellis Morgan"
        + "\nErin Cole"
        + "\nCasey Munro"
        + "\nRiley Fontaine"

        + "\n\n<color='#ffffffff'>Legal</color>"
        + "\nHarbor Legal Partners"

        + "\n\n<color='#ffffffff'>Marketing</color>"
        + "\nJordan Ellis Morgan"
        + "\nRiley Fontaine"

        + "\n\n<color='#ffffffff'>Interns</color>"
        + "\nKai Porter (Dragon master)"
        + "\nNoel Grant"

        + "\n\n<color='#ffffffff'>Special Thanks</color>"
        + "\nBeth Morgan, Owen Morgan, Ivy Sutton, Ray Morgan, Nina Walsh, Luke Barrett, Carl Hunt, Mei Hunt, Gary Stone, Lucy Morgan, Zoe Morgan, Henry Doyle, Ruth Price, Maya Quinn, Tom Vance, Ian Lowe, Glen Ward, Amy Fisher"

        + "\n\n<color='#ffffffff'>Servers</color>"
        + "\nPowered by Google App Engine and Datastore"

        + "\n\n<color='#ffffffff'><size=15>Copyright ©2017 Bluefin Studio Inc.\n All Rights Reserved.</size></color>"

        + "\n\n<color='#ffffffff'><size=15>No koi were harmed during the development of this game.</size></color>";

    [SerializeField]
    private Text _creditsScrollText;
    
    private Tween _textTween;

    private float _initY;
    
    
    public override void SetActive(bool inActive, Mode inMode)
    {
        // The base runs first; the scroll is then reset and restarted on every activation, so
        // reopening always starts from the top.
        base.SetActive(inActive, inMode);

        if (inActive)
        {
            // The target is reset to the recorded start before RunTimeReset, so the tween starts
            // from there and not from where the last scroll stopped.
            _textTween.Target.y = _initY;
            _textTween.RunTimeReset(_creditsScrollText.gameObject.GetComponent<EasyMonoBehaviour>(), SCROLL_SPEED, Common.Transitions.LINEAR);
            _textTween.moveY(2300);
            _textTween.Activate();
        }
    }

    protected override void Initialise()
    {
        _headerTitle = Loc.T("Credits", "IDS_CREDITS_HEADER");

        base.Initialise();

        _creditsScrollText.text = CREDITS_STRING;

        // AddComponent puts a new helper component on the text object, so this must run once per
        // object; SetActive reuses the same component through GetComponent.
        _textTween = new Tween(_creditsScrollText.gameObject.AddComponent<EasyMonoBehaviour>(), SCROLL_SPEED, Common.Transitions.LINEAR, true);
        // Captured right after the tween is created, so it is the text's resting position before
        // any scroll.
        _initY = _textTween.Target.y;
    }
}
