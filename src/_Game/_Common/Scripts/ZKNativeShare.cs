using UnityEngine;
using lib.locale;
using lib.utils;

public class ZKNativeShare : MonoBehaviour
{
    public static ZKNativeShare Obj;

    [SerializeField]
    private Camera _shareCamera;

    [Header("Share Koi")]
    [SerializeField]
    private GameObject _koiObject;
    [SerializeField]
    private FishAnimationClass _fish;

    [Header("Share Dragon in Collection")]
    [SerializeField]
    private DragonUIRepresentation _dragonUIImage;
    [SerializeField]
    private GameObject _dragonUIBG;

    [Header("Share Dragon Pond")]
    [SerializeField]
    private GameObject _dragonPondBg;

    [SerializeField]
    private GameObject _logo;

    void Start()
    {
        Obj = this;

        _dragonUIImage.SetColorsAndSkin(Color.white,Color.red, 0);

        this.gameObject.SetActive(false);
        _koiObject.SetActive(false);
        _dragonUIImage.gameObject.SetActive(false);
        _dragonUIBG.SetActive(false);
        _logo.SetActive(false);
    }

    public void ShareDragonPond(Camera inCamera)
    {
        FirebaseAnalyticsClass.LogShareEvent("DragonPond", "ShareDragonPond");

        _dragonPondBg.SetActive(true);

        string shareText = Loc.T("Cosmic Connections...", "IDS_SHARE_DRAGON_POND_DEFAULT_TEXT");

        CaptureAndShareScreenshotWithHashtagAndUrl(shareText, new Camera[] { _shareCamera, inCamera });

        _dragonPondBg.SetActive(false);
    }

    public void ShareZenPond(Camera inCamera)
    {
        FirebaseAnalyticsClass.LogShareEvent("ZenPond", "ScreenZenPond");

        _logo.SetActive(true);

        string shareText = Loc.T("Check out my pond!", "IDS_SHARE_ZEN_POND_DEFAULT_TEXT");

        CaptureAndShareScreenshotWithHashtagAndUrl(shareText, new Camera[] { inCamera, _shareCamera });
            
        _logo.SetActive(false);
    }

    public void ShareFish(GeneticsClass inGenetics)
    {
        FirebaseAnalyticsClass.LogShareEvent("FishShare", "ScreenFishDetails");

        _koiObject.gameObject.SetActive(true);

        _fish.Initialise(inGenetics.SkinPatternIndex, inGenetics.ColourBaseIndex, inGenetics.ColourSpotIndex, inGenetics.GetBoostSeconds(0) != 0, inGenetics.GetBoostSeconds(1) != 0, inShouldAutoAnimate: true);

        _fish.Update();
        _fish.ScaleByLevel(inGenetics.Level, 0.8f);

        string nameText = inGenetics.DisplayDefaultName;
        string shareText = Loc.T("I have bred a " + nameText + " Koi.", "IDS_SHARE_KOI_DEFAULT_TEXT", nameText);

        CaptureAndShareScreenshotWithHashtagAndUrl(shareText, new Camera[] { _shareCamera });

        _koiObject.gameObject.SetActive(false);
    }

    public void ShareDragon(int inPatternIndex, int inColorBaseIndex, int inSpotColorIndex, bool inJustAscended, string inScreenName)
    {
        FirebaseAnalyticsClass.LogShareEvent("DragonShare", inScreenName);

        _dragonUIImage.gameObject.SetActive(true);
        _dragonUIBG.gameObject.SetActive(true);

        _dragonUIImage.SetColorsAndSkin(GeneticsClass.GetBaseColor(inColorBaseIndex, inPatternIndex), GeneticsClass.GetSpotColor(inSpotColorIndex, inPatternIndex), inPatternIndex);

        string nameText = FishNamesClass.Name(inPatternIndex, inColorBaseIndex, inSpotColorIndex);

        string shareText = inJustAscended ? Loc.T("I have ascended a new " + nameText + " to become a dragon.", "IDS_SHARE_ASCEND_DRAGON_DEFAULT_TEXT", nameText) :
            Loc.T("I have collected a " + nameText + " dragon.", "IDS_SHARE_COLLECT_DRAGON_DEFAULT_TEXT", nameText);

        CaptureAndShareScreenshotWithHashtagAndUrl(shareText, new Camera[] { _shareCamera });

        _dragonUIImage.gameObject.SetActive(false);
        _dragonUIBG.gameObject.SetActive(false);
    }

    private void CaptureAndShareScreenshotWithHashtagAndUrl(string inShareText, Camera[] inCameras)
    {
        this.gameObject.SetActive(true);

        int width = 512 * DeviceDetailsClass.Obj.ContentScaleFactor;
        int height = width;

        //append hashtag and website url to the end of the share message
        inShareText = inShareText + " #ZenKoi2 - https://www.pondgame.example";

        string error;
        NativeShare.ShareScreenshotWithText(inCameras,width, height,inShareText,out error, "https://www.pondgame.example");

        if(!string.IsNullOrEmpty(error))
        {
            if(error.Contains("Disk full"))
            {
                var warning = Loc.T("Please free up some space on your device in order to share this image.", "IDS_SHARE_DISK_FULL");

                AlertManager.ShowAlertOk(warning, null, AlertClass.Type.ALERT_WARNING,null, null,false);
            }
            else
            {
                GameClass.HandleError("Something went wrong in ZKNativeShare: " + error);
            }
        }

        this.gameObject.SetActive(false);
    }
   
}
