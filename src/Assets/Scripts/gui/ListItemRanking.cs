/*
 * Fills one ranking or friend row and handles its buttons. RunTimeReset shows rank, name and
 * score, resets the avatar to a default before any download, and picks the action button: "Add" on
 * add-rows, "Visit" for other players, hidden on the player's own row. Visiting subscribes to the
 * server's friend-pond response, sends the request and shows a waiting alert whose timeout calls
 * the same handler with nulls. The handler unsubscribes, hides the alert and, on an "ok" result,
 * parses decorations and fish genetics before pushing the pond screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using lib;
using SimpleJSON;
using lib.locale;
using lib.utils;
using Facebook.Unity;
using AssetBundles;


public class ListItemRanking : ListItemFriendBaseClass
{
	[SerializeField]
	private Text _rankingText;
	
	[SerializeField]
	private Text _scoreText;
	
	[SerializeField]
	protected Button _deleteButton;
	
	public override void Initialise()
	{
		base.Initialise();
		// Added once in Initialise rather than on each reset, so reused rows keep a single
		// listener.
		_deleteButton.onClick.AddListener(DeleteFriendHandler); // need this to be callear with no parameter
	}
	
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataRankingClass data = (ListItemDataRankingClass)Data;
			
			_rankingText.text = data.Id.ToString();
			_friendNameLabel.text = data.Label;
			_scoreText.text = data.Score.ToString();
			
			_friendImage.sprite = AssetBundleManager.LoadSprite("zkassets", "profileImgDefault", false); // we want to change sprite on all Runtime! Because it's list's item reuse!!!
			// The avatar is fetched only with a thumbnail URL and some network reachability;
			// otherwise the default sprite stays.
			if (!string.IsNullOrEmpty(data.ThumbnailUrl) && Application.internetReachability != NetworkReachability.NotReachable)
			{
				SetImage(data.ThumbnailUrl);
			}
			
			_actionButton.gameObject.SetActive(true);
			if (data.HasAddButton)
			{
				_actionButtonText.text = Loc.T("Add", "IDS_ADD");
			}
			else 
			{
				if (!data.IsPlayer)
				{
					_actionButtonText.text = Loc.T("Visit", "IDS_VISIT");
				}
				else
				{
					_actionButton.gameObject.SetActive(false);
				}
			}
			
			// Delete shows only on real friend rows, never on add-rows or the player's own row.
			_deleteButton.gameObject.SetActive(!data.HasAddButton && !data.IsPlayer);
			_scoreText.gameObject.SetActive(!data.HasAddButton);
			_rankingText.gameObject.SetActive(!data.HasAddButton);
		}
	}
	
	public override void ActionButtonHandler()
	{
		ListItemDataRankingClass data = Data as ListItemDataRankingClass;
		
		if (data != null)
		{
			if (data.HasAddButton)
			{
				GameController.Obj.GetPopup<PopupAddFriendsClass>().TryToShowAddFriendsPopup();
			}
			else
			{
				GetFriendsPond(data.Uid); // data.Uid is a string can directly pass it
			}
		}
	}
	
	public void GetFriendsPond(string inUid, float inSecondsTimeout = 5.0f)
	{
		// The handler removes itself on both the response and the timeout path, so each request
		// leaves no extra subscription.
		GameClass.Obj.ServerPhp.ServerResponseGetFriendsPond += GetFriendsPond_CompleteHandler;
		
		GameClass.Obj.ServerPhp.GetFriendsPond(inUid);
		
		AlertManager.ShowWaitingForServerAlert(Loc.T("Retrieving friends data...", "IDS_WFS_GET_FRIENDS_DATA"), GetFriendsPondTimeout, inSecondsTimeout);
	}
	
	private void GetFriendsPondTimeout(){
		GetFriendsPond_CompleteHandler(null, null); // Cause nothing happens when server times out after 5 seconds until now. So needs this function here
	}
	
	private void GetFriendsPond_CompleteHandler(System.Object sender, ServerResponseEventArgs inEvent)
	{
		GameClass.Obj.ServerPhp.ServerResponseGetFriendsPond -= GetFriendsPond_CompleteHandler;
		
		AlertManager.HideWaitingForServerAlert();
		
		// A null event means the wait timed out and nothing further is shown; a non-ok result
		// without the offline flag is also dropped silently.
		if (inEvent != null)
		{
			URLVariables urlVariables = inEvent.data;
			bool offline;
			if (urlVariables.tryGetSingleBoolValue("offline", out offline) && offline)
			{
				AlertManager.ShowAlertOk(Loc.T("There is no connection to the Server at the moment. Please try again when you have a connection.", "IDS_SUPPORT_NO_CONNECTION_MESSAGE"), null, 
					AlertClass.Type.ALERT_INFO);
			}
			else if (urlVariables.getSingleValue("result", false) == "ok") // here loop through server values friendUid, zenPondVersion, zenPondUid, zenPondData... && pass them along
			{
				// Missing fields fall back to a null uid, version 0 and empty pond data.
				string friendUid;
				if (!urlVariables.tryGetSingleValue("friendUid", out friendUid))
				{
					friendUid = null;
				}
				int zenPondVersion;
				if (!urlVariables.tryGetSingleIntValue("zenPondVersion", out zenPondVersion))
				{
					zenPondVersion = 0;
				}
				string zenPondData;
				if (!urlVariables.tryGetSingleValue("zenPondData", out zenPondData))
				{
					zenPondData = string.Empty;
				}
				List<ZenPondDecorationDataClass> zenPondDecorations = ZenPondDecorationDataClass.MakeZenPondDecorationsFromServerData(zenPondVersion, zenPondData);
				
				string fishData;
				if (!urlVariables.tryGetSingleValue("fishData", out fishData))
				{
					// The default "1" is a valid header with no fish. Only a first "|" field of
					// "1" is parsed, e.g. a header plus three fields gives three GeneticsClass
					// entries; any other header gives an empty list.
					fishData = "1";
				}
				string[] fishDataSplit = fishData.Split('|');
				List<GeneticsClass> fishGenetics = new List<GeneticsClass>();
				if (fishDataSplit[0] == "1")
				{
					for (int i = 1; i < fishDataSplit.Length; ++i)
					{
						GeneticsClass geneclass = GeneticsClass.MakeFromString(fishDataSplit[i]);
						fishGenetics.Add(geneclass);
					}
				}
				
				ScreenZenPondClass zenPondScreen = GameController.Obj.GetScreen<ScreenZenPondClass>();
				// Passes the friend's uid with no decoration index, the reverse of
				// ListItemDecorationClass.
				zenPondScreen.SetContext(friendUid, null, zenPondDecorations, fishGenetics);
				GameController.Obj.screenNavigator.PushScreen(zenPondScreen);
			}
			
		}
	}
	
	public void DeleteFriendHandler()
	{
		if (_data != null)
		{
			GameController.Obj.GenericButtonClickHandler();
			ListItemDataRankingClass data = _data as ListItemDataRankingClass;
			
			if (data != null)
			{
				// The friend is removed by both display label and uid.
				GameFriendsClass.RemoveFriend(data.Label, data.Uid);
			}
		}
	}
}
