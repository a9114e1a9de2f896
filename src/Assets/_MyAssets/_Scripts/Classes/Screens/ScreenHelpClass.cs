/*
 * Shows the help screen. It holds localised text for the feeding, boosts, gems and goal tips, plus
 * two buttons. FAQ opens a Facebook note. Support opens the support popup when the server is
 * reachable, and it clears the new-support-messages flag. A red dot shows on every SetActive call
 * while that flag is set.
 */
using UnityEngine ;
using UnityEngine.UI ;
using UnityEngine.Purchasing ;
using UnityEngine.Events ;
using lib.locale ;
using lib.utils ;



public class ScreenHelpClass : ScreenPanelBaseClass
{
	/// <summary>
	/// The page id that the FAQ button passes to OpenURL.OpenFacebookNote.
	/// </summary>
	private const string FACEBOOK_APP_PAGE_FB_ID = "YOUR_FACEBOOK_PAGE_ID" ;
	
	[SerializeField] private Button _forumButton ;
	[SerializeField] private Button _supportButton ;
	[SerializeField] private Text _forumButtonText ;
	[SerializeField] private Text _supportButtonText ;

	[SerializeField] private Text _howToFeedYourKoiLabel ;
	[SerializeField] private Text _tapOnFoodLabel ;
	[SerializeField] private Text _koiFollowTargetLabel ;
	[SerializeField] private Text _howToEatFasterLabel ;
	[SerializeField] private Text _collectBoostsLabel ;
	[SerializeField] private Text _whatAreGemsForLabel ;
	[SerializeField] private Text _collectGemsLabel ;
	[SerializeField] private Text _whatIsThePointOfThisGameLabel ;
	[SerializeField] private Text _ascendYourKoiLabel ;
	
	/// <summary>
	/// The red dot that marks unread support messages.
	/// </summary>
	[SerializeField] private Image _redDotHelp ;
	
	public override void SetActive ( bool inActive, Mode inMode )
	{
		base.SetActive ( inActive, inMode ) ;
		// The dot is set on both activation and deactivation, always from the current flag.
		if ( GameClass.Obj.FlagNewSupportMessages ) {
			_redDotHelp.gameObject.SetActive ( true ) ;
		} else {
			_redDotHelp.gameObject.SetActive ( false ) ;
		}
	}
	
	
	protected override void Initialise () 
	{
		_headerTitle = Loc.T ( "Help", "IDS_HELP_HEADER" ) ;
		base.Initialise () ;
		
		// Listeners are attached in Initialise alongside the label text, after the base
		// initialisation.
		_forumButton.onClick.AddListener ( OnForumButtonTriggered ) ;
		
		_supportButton.onClick.AddListener ( OnSupportButtonTriggered ) ;

		_forumButtonText.text = Loc.T ( "FAQ", "IDS_HELP_FAQ" ) ;
		_supportButtonText.text = Loc.T ( "Support", "IDS_HELP_SUPPORT" ) ;
		
		_howToFeedYourKoiLabel.text = Loc.T ( "How to feed your koi?", "IDS_HELP_HOW_TO_FEED_YOUR_KOI" ) ;
		_tapOnFoodLabel.text = Loc.T ( "Tap on food to target", "IDS_HELP_TAP_ON_FOOD" ) ;
		_koiFollowTargetLabel.text = Loc.T ( "Koi will follow target", "IDS_HELP_KOI_FOLLOW_TARGET" ) ;
		_howToEatFasterLabel.text = Loc.T ( "How to eat at a faster rate?", "IDS_HELP_HOW_TO_EAT_FASTER" ) ;
		_collectBoostsLabel.text = Loc.T ( "Collect boosts to improve abilities", "IDS_HELP_COLLECT_BOOSTS" ) ;
		_whatAreGemsForLabel.text = Loc.T ( "What are the gems for?", "IDS_HELP_WHAT_ARE_GEMS_FOR" ) ;
		_collectGemsLabel.text = Loc.T ( "Collect gems to expand your pond", "IDS_HELP_COLLECT_GEMS" ) ;
		_whatIsThePointOfThisGameLabel.text = Loc.T ( "What is the point of this game?", "IDS_HELP_WHAT_IS_THE_POINT_OF_THIS_GAME" ) ;
		_ascendYourKoiLabel.text = Loc.T ( "Ascend your koi into a dragon and earn dragon points!", "IDS_HELP_ASCEND_YOUR_KOI" ) ;
	}
	
	
	private void OnForumButtonTriggered()
	{
		OpenURL.OpenFacebookNote ( FACEBOOK_APP_PAGE_FB_ID ) ;
	}
	
	
	
	private void OnSupportButtonTriggered () 
	{
		// When offline, the flag stays set, so the red dot keeps showing.
		if ( GameClass.Obj.ServerPhp.ServerIsOffline ) {
			AlertManager.ShowAlertOk ( Loc.T ( "There is no connection to the Server at the moment. Please try again when you have a connection.", "IDS_SUPPORT_NO_CONNECTION_MESSAGE" ) ) ; 
		} else {
			// Clearing the flag before opening the popup hides the red dot the next time the
			// screen is activated.
			GameClass.Obj.FlagNewSupportMessages = false ;	
			GameController.Obj.GetPopup < PopupSupportClass > ().Show () ;
		}
		
	}
	
}
