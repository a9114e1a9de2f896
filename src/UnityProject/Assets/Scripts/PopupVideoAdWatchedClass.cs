/*
 * Grants pearls when a rewarded video finishes, then shows a thank-you popup asking whether to
 * watch another video later. HandleRewardVideoRewarded acts only while the popup is inactive. It
 * takes the first incentivised-ads package from the pearls item data, adds its quantity to premium
 * currency, logs a claim action with a generated digit string and calls Show. Show builds the
 * texts from the stored pearl count and the current balance. The yes/no buttons record the choice
 * before hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;

public class PopupVideoAdWatchedClass : PopupBaseClass 
{
	#region VARIABLES
	[SerializeField] Text _watchAnotherLabel;
	[SerializeField] Text _yesText;
	[SerializeField] Text _noText;
	[SerializeField] RipplingButtonClass _yesButton;
	[SerializeField] RipplingButtonClass _noButton;
	[SerializeField] Animator _glowAnimator;

	private int _pearlsEarned;
	
	#endregion VARIABLES
	
	protected override void Initialise()
	{
		base.Initialise();
		
		// Both buttons share one handler, which tells them apart by reference.
		_yesButton.RippleEndEvent   = () => {ButtonTriggeredHandler(_yesButton);};
		_noButton.RippleEndEvent   = () => {ButtonTriggeredHandler(_noButton);};
	
		_watchAnotherLabel.text = lib.locale.Loc.T("Would you like to watch\nanother video later?", "IDS_POPUP_VIDEO_WATCHED_WATCH_ANOTHER");
		
		_yesText.text = lib.locale.Loc.T("Yes", "IDS_YES");
		_noText.text = lib.locale.Loc.T("No", "IDS_NO");
	}
	
	public override void Show()
	{
		// The singular wording is used only for exactly one pearl.
		string pearl = _pearlsEarned == 1 ? lib.locale.Loc.T("pearl", "IDS_PEARL_ONE") : lib.locale.Loc.T("pearls", "IDS_PEARLS_MANY");
		_title.text = lib.locale.Loc.T("Thank you for watching a video.\nYou have earned " + _pearlsEarned + " " + pearl + ".", "IDS_POPUP_VIDEO_WATCHED_TITLE", _pearlsEarned.ToString(), pearl);
		int premCurrency = GameClass.Obj.GameData.PremiumCurrency;
		_subtitle.text = lib.locale.Loc.T("Current pearls: " + premCurrency, "IDS_POPUP_VIDEO_WATCHED_SUBTITLE", premCurrency.ToString());
		base.Show();
		
		_glowAnimator.SetInteger( "animClip", 1 );
	}

	public void ButtonTriggeredHandler(UnityEngine.UI.Button inButton)
	{
		GameDataClass gameData = GameClass.Obj.GameData;
		
		if (inButton == _yesButton)
		{
			gameData.WantToWatchAnotherVideoAd = true;
	        // Answering yes also turns on the reward video info panel.
	        if(PondClass.AllowRewardVideoInfoPanel == false)
			{
				PondClass.AllowRewardVideoInfoPanel = true;
			}
		}
		else if (inButton == _noButton)
		{
			gameData.WantToWatchAnotherVideoAd = false;
		}

		StartHide();
	}
	
	public void HandleRewardVideoRewarded(object sender, System.EventArgs Args)
	{
		// While the popup is already showing, the event is ignored and no reward is granted.
		if(!gameObject.activeSelf)
		{
			JSONNode incentivisedAdsData = GetIncentivisedAdsDataFromPearlsList();
			if (incentivisedAdsData != null)
			{
				//reward the item
				GameDataClass gameData = GameClass.Obj.GameData;
				gameData.PremiumCurrency += incentivisedAdsData["quantity"].AsInt;

				//generate random string to send to server as verification
				string randomStringToSend = string.Empty;

				int[] randomArray = new int[] { 0, 25, 73, 96, 12, 30, 8, 24, 31, 64, 20, 65, 40, 85, 3, 26, 52, 75, 18, 34, 71, 94, 20, 55 };
				
				int start = gameData.CurrentSession.SVR_start;
				// Each pair is shifted by the session start value, wrapped into 0 to 99 and
				// ordered low then high. For example, 40 and 70 with a start of 50 become 90 and
				// 20, then are swapped to 20 and 90.
				for (int i = 0; i < randomArray.Length - 1; i+=2)
				{
					randomArray[i] = (randomArray[i] + start) % 100;        // will result in a value between 0 and 99
					randomArray[i + 1] = (randomArray[i + 1] + start) % 100;        // will result in a value between 0 and 99
					
					if (randomArray[i] > randomArray[i + 1])
					{
						int temp = randomArray[i];
						randomArray[i] = randomArray[i+1];
						randomArray[i + 1] = temp;
					}
				}

				for (int i = 0; i < randomArray.Length; i++)
				{
					// The ++i consumes two entries per step and yields one zero-padded two-digit
					// number from Random.Range(low, high), which excludes high unless both are
					// equal. The 24 entries give a 24-character string.
					randomStringToSend += UnityEngine.Random.Range(randomArray[i], randomArray[++i]).ToString("00");
				}

                gameData.CurrentSession.AddAction("CLAIM_INCENTIVISED_REWARD|" + incentivisedAdsData["incentiveId"].Value + "|" + randomStringToSend);

				// Counts the ad and stores the quantity that Show puts into the title.
				GameClass.Obj.NumberOfRewardedAdsShownToday++;
				_pearlsEarned = incentivisedAdsData["quantity"].AsInt;
				Show();
			}
		}
	}
	
	/// <summary>
	/// Scans each package array in order and returns the first entry whose type is incentivisedAds
	/// and that has an incentiveId. It returns null when there is no match or no pearls data.
	/// </summary>
	private static JSONNode GetIncentivisedAdsDataFromPearlsList()
	{
		JSONNode pearlsData = GameClass.Obj.GetItemDataPearls();
		if (pearlsData != null)
		{
			for (int j = 0; j < pearlsData.Count; j++)
			{
				JSONArray pearlPackage = pearlsData[j].AsArray;
				for (int i = 0; i < pearlPackage.Count; i++)
				{
					JSONNode packageData = pearlPackage[i];
					if (IsValidIncentivisedAdsData(packageData))
					{
						return packageData;
					}
				}
			}
		}

		return null;
	}

	private static bool IsValidIncentivisedAdsData(JSONNode inData)
	{
		//mandatory fields: type and incentiveId

		if (inData.ContainsKey("type") && inData["type"].Value == "incentivisedAds" && inData.ContainsKey("incentiveId"))
		{
			return true;
		}

		return false;
	}
}
