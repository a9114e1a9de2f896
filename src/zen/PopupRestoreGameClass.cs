/*
 * Shows a popup that lists saved games the player can restore. The list is static and is filled by
 * UpdateDataList from a '~'-separated string before the popup is shown. Show pauses communications
 * ticking and toggles the social-service logos and the different-account button from the current
 * sign-in state. It also sorts the list by seconds since last play, and StartHide resumes the
 * ticking. After the fade-in completes, RefreshListItems fills the list collection one row at a
 * time, reusing existing rows before creating new ones.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using lib.utils;

/// <summary>
/// Popup restore account class.
/// </summary>
public class PopupRestoreGameClass : PopupBaseClass  {
	public PopupRestoreGameClass() {} // class needs to be non-static else can't use coroutine

#region Inspector Variables
	[SerializeField]
	private RipplingButtonClass _differentAccountButton = null;

	[SerializeField]
	private Text _differentAccountButtonTextComponent = null;

	[SerializeField]
	private ListCollectionBaseClass _listCollection = null;

	[SerializeField]
	private Text _connectedTextComponent = null;

	[SerializeField]
	private GameObject _facebookLogo = null;

	[SerializeField]
	private GameObject _gameServicesLogo = null;

	[SerializeField]
	private Text _allSocialConnectedText = null;
#endregion Inspector Variables

#region Member Variables
	/// <summary>
	/// Static, so UpdateDataList can fill it without an instance. Show reorders it and
	/// RefreshListItems reads it by index.
	/// </summary>
	private static List<ListItemDataAccountClass> _gameDataList;

	private string _noDataTitle;

	private string _hasDataTitle;
#endregion

#region Unity and Initialisation
	protected override void Initialise() {
		base.Initialise();

		_listCollection.Initialise();

		// title and subtitle	
		_hasDataTitle = lib.locale.Loc.T("Choose a game to restore", "IDS_RESTORE_POPUP_CHOOSE_GAME", new string[0]);
		_noDataTitle = lib.locale.Loc.T("No games found", "IDS_RESTORE_POPUP_NO_GAMES", new string[0]);
		_connectedTextComponent.text = lib.locale.Loc.T("Connected to: ", "IDS_RESTORE_POPUP_CONNECTED_TO", new string[0]);
		_subtitle.text = lib.locale.Loc.T("Any game that has been played in the last 5 minutes will not be shown here.", "IDS_RESTORE_POPUP_WARNING", new string[0]);
		_allSocialConnectedText.text = lib.locale.Loc.T("Can't find your game? If you have more social accounts, please sign out" 
		                                                + " in Settings screen and login to a different social account.", "IDS_RESTORE_POPUP_REMINDER", new string[0]);

		// set different account button
		_differentAccountButtonTextComponent.text = lib.locale.Loc.T("Sign in with a different account", "IDS_RESTORE_POPUP_DIFFERENT_ACCOUNT", new string[0]);
		_differentAccountButton.RippleEndEvent += TriggerPopupAccountSettings;	
  }

	public override void Show() {
		GameClass.Obj.CommunicationsPauseTicking();
		base.Show();
		bool lgsAuthenticated = GameServicesClass.Authenticated;
		if (_gameServicesLogo.activeSelf != lgsAuthenticated) {
			_gameServicesLogo.SetActive(lgsAuthenticated);
		}
		
		bool fbConnected = FacebookClass.Obj.Connected;
		if (_facebookLogo.activeSelf != fbConnected) {
			_facebookLogo.SetActive(fbConnected);
		}
		
		// The button shows when either service is not signed in, and the reminder text shows only
		// when both are. Both are set inside the same check, so the reminder changes only when the
		// button's state changes.
		bool showDifferentAccountButton = !lgsAuthenticated || !fbConnected;
		if (_differentAccountButton.gameObject.activeSelf != showDifferentAccountButton) {
			_differentAccountButton.gameObject.SetActive(showDifferentAccountButton);
			_allSocialConnectedText.gameObject.SetActive(!showDifferentAccountButton);
		}
		
		if (HasData()) {
			// Ascending order puts the most recently played game first, e.g. a game last played
			// 400 seconds ago comes before one played 9000 seconds ago.
			_gameDataList = _gameDataList.OrderBy(o=>o.LastPlayedFromNowInSeconds).ToList();
			_title.text = _hasDataTitle;
		}
		else {
			_title.text = _noDataTitle;
		}
	}
	
	public override void StartHide() {
		GameClass.Obj.CommunicationsResumeTicking();
		base.StartHide();
	}

	protected override void OnFadeInComplete() {
		base.OnFadeInComplete();

		if (HasData()) {
			StartCoroutine(RefreshListItems());
		}
		else {
			_listCollection.SetHeightToNonScrollable();
		}
	}

	/// <summary>
	/// Each step first waits inDelayTime seconds (0.1 by default), so rows appear one after
	/// another.
	/// </summary>
	protected IEnumerator RefreshListItems(float inDelayTime = 0.1f) {
		// The count is read once when the coroutine starts, and each step indexes the static list
		// directly.
		int dataCount = _gameDataList.Count;
		for (int i=0; i<dataCount; i++) {
			// stagger creation, only needed initially but might as well keep it for all
			yield return new WaitForSeconds(inDelayTime);
			// Rows already in the collection are reused by index, and a new row is made only when
			// the index equals the current row count. A list of 3 shown after one of 2 reuses rows
			// 0 and 1 and creates row 2.
			if (i == _listCollection.Count) {
				ListItemAccountClass item = PrefabInstantiator.Obj.MakeListItemAccount().GetComponent<ListItemAccountClass>();
				item.transform.SetParent(_listCollection.transform, false);
				item.Data = _gameDataList[i];
				_listCollection.AddItem(item);
			}
			else {
				_listCollection.ReplaceData(i, _gameDataList[i]);
				_listCollection.ShowItem(i);
			}
	  }
	}
#endregion

	/// <summary>
	/// Triggers the popup account settings.
	/// </summary>
	private void TriggerPopupAccountSettings() {
		// Hides this popup before opening the login popup in restore mode.
		StartHide();
		PopupAccountLoginClass.ShowInRestoreMode();	
	}

#region Getters
	public static void UpdateDataList(string inGameListString) {
		// Reuses the existing list when there is one, so earlier entries are cleared rather than
		// appended to.
		if (_gameDataList != null) {
			_gameDataList.Clear();
		}
		else {
			_gameDataList = new List<ListItemDataAccountClass>();	
		}
		
		// An empty string leaves the list empty, so HasData returns false and Show uses the
		// no-games title.
		if (inGameListString != string.Empty) {
			string[] gameArray = inGameListString.Split('~');
			
			if (gameArray != null) {
				// Walks the entries from last to first. Show re-sorts the list by last-played time
				// in any case.
				for (int i=gameArray.Length-1; i >=0; --i) {
					if (gameArray[i] != null && gameArray[i] != string.Empty) {

						ListItemDataAccountClass data = new ListItemDataAccountClass(gameArray[i]);
						// Keeps only games last played more than 300 seconds ago, matching the
						// warning text set in Initialise. A game played 120 seconds ago is
						// dropped.
						if (data.LastPlayedFromNowInSeconds > 300) { // 5mins
							_gameDataList.Add(data);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Whether the data list holds any games.
	/// </summary>
	public static bool HasData() {
		return (_gameDataList != null && _gameDataList.Count > 0);
	}
#endregion
}
