///UTF8ValidationIgnore///
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using lib;
using lib.locale;

/// <summary>
/// About screen for the studio. Initialise localises the labels and wires each button to a handler.
/// Every handler first calls GameController.Obj.GenericButtonClickHandler() and then opens a link
/// or pushes a screen, so GameController.Obj must exist when a button is pressed.
/// </summary>
public class ScreenZalviVoClass : ScreenPanelBaseClass
{
	private const string AVIATOR_WEBPAGE_URL = "https://www.studiogames.example/?portfolio=aviator";
	/// <summary>
	/// Store identifiers and links for the first game. The itms-apps, market and amzn schemes open
	/// the platform store apps, while the https links open in a browser.
	/// </summary>
	public const string ZK1_ITUNES_CONNECT_APP_ID = "YOUR_ITUNES_APP_ID";
	public const string ZK1_ITUNES_STORE_APP_URL = "https://itunes.apple.com/app/zen-koi/idYOUR_ITUNES_APP_ID?ls=1&mt=8";
	// For use with Native plugin link system
	public const string ZK1_IOS_APP_STORE_URL = "itms-apps://itunes.apple.com/app/idYOUR_ITUNES_APP_ID";
	// For use with Native plugin link system
	public const string ZK1_GOOGLE_PLAY_STORE_APP_ID = "YOUR_GOOGLE_PLAY_APP_ID";
	public const string ZK1_GOOGLE_PLAY_WEB_APP_URL = "https://play.google.com/store/apps/details?id=YOUR_GOOGLE_PLAY_APP_ID";
	public const string ZK1_GOOGLE_PLAY_STORE_APP_URL = "market://details?id=YOUR_GOOGLE_PLAY_APP_ID";
	public const string ZK1_AMAZON_STORE_APP_URL = "amzn://apps/android?p=YOUR_AMAZON_APP_ID";
	public const string ZK1_PAGE_URL = "https://www.pondgame.example"; // Not the title

	private const string ZALVIVO_GAMES_YOUTUBE_USER_NAME = "StudioGamesChannel"; // Whichever YouTube user has zenkoi videos
	private const string ZALVIVO_GAMES_FACEBOOK_PAGE_ID = "YOUR_STUDIO_FACEBOOK_PAGE_ID"; // Whichever Facebook user has zenkoi page
	private const string ZALVIVO_GAMES_WEBSITE_URL = "https://www.studiogames.example";

	private const string ZENKOI_TWITTER_USER_NAME = "pond_game_social";

	private const string ZENKOI_INSTAGRAM_USER_NAME = "pond_game_social";

	private const string ZENKOI_FACEBOOK_PAGE_ID = "YOUR_GAME_FACEBOOK_PAGE_ID";

	[SerializeField] protected Text _moreGamesLabel;
	[SerializeField] protected Text _ourSocialLabel;
	[SerializeField] protected Text _meetTheTeamLabel;
	[SerializeField] protected Text _termsOfServiceLabel;
	[SerializeField] protected Button _developerCreditsButton;
	[SerializeField] protected Button _aviatorBanner;
	[SerializeField] protected Button _zenKoiOneBanner;
	[SerializeField] protected List<Button> _socialButtonGroup;
	[SerializeField] protected List<Button> _legalButtonGroup;

	protected override void Initialise()
	{
		// The header title is assigned before base.Initialise() runs, so anything in the base
		// initialisation that reads it gets the localised text.
		_headerTitle = Loc.T("About ZalviVo Games", "IDS_ZALVIVO_GAMES_TITLE");

		base.Initialise();

		_moreGamesLabel.text = Loc.T("More games from ZalviVo!", "IDS_ZALVIVO_MORE_GAMES");
		_ourSocialLabel.text = Loc.T("Our social channels & website", "IDS_ZALVIVO_OUR_SOCIAL_CHANNELS");
		_meetTheTeamLabel.text = Loc.T("Meet the team behind Zen Koi 2!", "IDS_ZALVIVO_MEET_THE_TEAM", "Zen Koi 2");
		_termsOfServiceLabel.text = Loc.T("Please read our Terms of Service", "IDS_ZALVIVO_TERMS_OF_SERVICE");

		// The credits and legal buttons each take their label from a Text component found among
		// their children.
		_developerCreditsButton.GetComponentInChildren<Text>().text = Loc.T("Credits", "IDS_ZALVIVO_DEVELOPER_CREDITS");
		// The legal list is read by position: index 0 is privacy and index 1 is terms. A list with
		// fewer than two entries throws ArgumentOutOfRangeException here.
		_legalButtonGroup[0].GetComponentInChildren<Text>().text = Loc.T("Privacy", "IDS_ZALVIVO_PRIVACY_BUTTON");
		_legalButtonGroup[1].GetComponentInChildren<Text>().text = Loc.T("Terms", "IDS_ZALVIVO_TERMS_BUTTON");

		_aviatorBanner.onClick.AddListener(AviatorBannerHandler);
		_zenKoiOneBanner.onClick.AddListener(ZenKoiOneBannerHandler);
		// Social buttons are also bound by position and need at least four entries, in the order
		// Twitter, Instagram, Facebook, studio website.
		_socialButtonGroup[0].onClick.AddListener(TwitterButtonHandler);
		_socialButtonGroup[1].onClick.AddListener(InstagramButtonHandler);
		_socialButtonGroup[2].onClick.AddListener(FacebookButtonHandler);
		_socialButtonGroup[3].onClick.AddListener(ZalviVoButtonHandler);
		_developerCreditsButton.onClick.AddListener(CreditsButtonHandler);
		_legalButtonGroup[0].onClick.AddListener(PrivacyPolicyButtonHandler);
		_legalButtonGroup[1].onClick.AddListener(TermsOfServiceButtonHandler);
	}

	public void AviatorBannerHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenURLScheme(AVIATOR_WEBPAGE_URL);
	}

	public void ZenKoiOneBannerHandler()
	{
		GameController.Obj.GenericButtonClickHandler();

		var url = "";

		// The URL is always the Google Play market link, because no platform check happens in this
		// handler.
		url = ZK1_GOOGLE_PLAY_STORE_APP_URL;

		lib.utils.OpenURL.OpenURLScheme(url);
	}

	public void TwitterButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenTwitterUserPage(ZENKOI_TWITTER_USER_NAME);
	}

	public void InstagramButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenInstagramUserPage(ZENKOI_INSTAGRAM_USER_NAME);
	}

	public void FacebookButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenFacebookPage(ZENKOI_FACEBOOK_PAGE_ID);
	}

	public void ZalviVoButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenURLScheme(ZALVIVO_GAMES_WEBSITE_URL);
	}

	public void CreditsButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		// Credits open inside the app by pushing ScreenCreditsClass onto the screen navigator
		// rather than opening a URL.
		GameController.Obj.screenNavigator.Push(typeof(ScreenCreditsClass));
	}

	private const string PRIVACY_POLICY_URL = "https://www.studiogames.example/privacy-policy/";

	public void PrivacyPolicyButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenURLScheme(PRIVACY_POLICY_URL);
	}

	private const string TERMS_OF_SERVICE_URL = "https://www.studiogames.example/terms-of-service/";

	public void TermsOfServiceButtonHandler()
	{
		GameController.Obj.GenericButtonClickHandler();
		lib.utils.OpenURL.OpenURLScheme(TERMS_OF_SERVICE_URL);
	}
}
