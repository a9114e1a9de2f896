/*
 * Shows one koi pattern entry in a collection list: its name, its rarity, a sample fish, how many
 * colour combinations of that pattern are collected, and the reward for completing it. Initialise
 * hooks the item's button, and RunTimeReset refreshes every widget from the
 * ListItemDataPatternClass held in Data. Tapping the item opens the colours screen for the
 * pattern, but only when its mask has at least one bit set.
 */
using AssetBundles;
using lib.locale;
using lib.utils;
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ListItemCollectionPatternClass : ListItemFishBaseClass
{
	/***************************/
	[SerializeField] protected Text _completionLabel = null;
	[SerializeField] protected Text _rarityLabel = null;
	[SerializeField] protected Text _fishNameLabel = null;
	[SerializeField] protected Image _completionTick = null;
	[SerializeField] protected Image _gotoFishImage = null;
	[SerializeField] protected Image _redDot = null;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();

		ButtonEvent.AddListener(ButtonTriggeredHandler);
	}

	/***************************/
	public override void RunTimeReset()
	{
		// Data of any other type leaves every widget as it was.
		ListItemDataPatternClass lDataAsPattern = Data as ListItemDataPatternClass;
		if (lDataAsPattern == null)
		{
			return;
		}

		int lIndex = lDataAsPattern.Index;
		uint lPatternMask = lDataAsPattern.PatternMask;
		bool lIsRare = lDataAsPattern.Rare;

		_fishNameLabel.text = FishNamesClass.PatternName(lIndex);
		_rarityLabel.text = (lIsRare ? Loc.T("rare", "IDS_RARE") : Loc.T("common", "IDS_COMMON")) + " ";
		if (lPatternMask > 0)
		{
			// Rare patterns preview with base colour 3 and spot colour 7, common ones with 0 and
			// 3. A zero mask builds no fish.
			CreateFishFromColourAndPatternIndex(lIndex, lIsRare ? 3 : 0, lIsRare ? 7 : 3);
		}

		// Rare and common share one 32-bit mask: rare counts the high nibble of each byte and
		// common the low nibble. For example, mask 0x000000FF counts 4 as common and 4 as rare.
		int lNumCollected = (int)Common.NumberOfSetBits(lDataAsPattern.PatternMask & (uint)(lDataAsPattern.Rare ? 0xF0F0F0F0 : 0x0F0F0F0F));
		int lDenominator = lDataAsPattern.Rare ? GeneticsClass.NUMBER_BASE_COLOR * (GeneticsClass.NUMBER_SPOT_COLOR - 4) : GeneticsClass.NUMBER_BASE_COLOR * 4;
		_completionLabel.text = lNumCollected + "/" + lDenominator;

		// Count and total are compared exactly, so the arrow shows while the pattern is incomplete
		// and the tick shows only at equality.
		_gotoFishImage.gameObject.SetActive(lNumCollected < lDenominator);
		_completionTick.gameObject.SetActive(lNumCollected == lDenominator);

		UpdateRewardIcons(lDataAsPattern.Index, lDataAsPattern.Rare, lNumCollected == lDenominator);

		// A just-completed pattern shows the arrow and red dot instead of the tick. The else
		// branch hides a red dot left active by an earlier reset.
		if (lDataAsPattern.JustCompleted)
		{
			_completionTick.gameObject.SetActive(false);
			_gotoFishImage.gameObject.SetActive(true);
			_redDot.gameObject.SetActive(true);
		}
		else if (_redDot.gameObject.activeSelf == true)
		{
			_redDot.gameObject.SetActive(false);
		}
	}

	/***************************/
	protected void UpdateRewardIcons(int inPatternIndex, bool inRare, bool inCollected)
	{
		// If we can we want to use the specific reward data for this fish, if not we want to use the apropriate default
		string lSingleRewardDataKey = "pattern" + (inRare ? "Rare" : "Common") + Common.ZeroPad(inPatternIndex, 2);
		JSONNode lRewards = GameClass.Obj.PondData["rewards"];
		JSONNode lRewardData = null;
		// Lookup order is the pattern's own key, then the rarity default, then "patternDefault".
		// For example, rare index 3 tries "patternRare03" first.
		if (lRewards.ContainsKey(lSingleRewardDataKey) == true)
		{
			lRewardData = lRewards[lSingleRewardDataKey];
		}
		else if (inRare == true && lRewards.ContainsKey("patternRareDefault") == true)
		{
			lRewardData = lRewards["patternRareDefault"];
		}
		else if (inRare == false && lRewards.ContainsKey("patternCommonDefault") == true)
		{
			lRewardData = lRewards["patternCommonDefault"];
		}
		else
		{
			lRewardData = lRewards["patternDefault"];
		}

		if (lRewardData != null)
		{
			_rewardsPanel.UpdateRewardIcons(lRewardData);
			// Rewards stay faded to 0.3 until every combination of the pattern is collected.
			_rewardsPanel.SetAlpha(inCollected ? 1.0f : 0.3f);
		}
	}

	/***************************/
	private void ButtonTriggeredHandler()
	{
		// Hard cast, so Data must be a ListItemDataPatternClass when the button fires.
		ListItemDataPatternClass lData = (ListItemDataPatternClass)Data;

		uint lPatternMask = lData.PatternMask;
		if (lPatternMask != 0)
		{
			ScreenCollectionColoursClass lScreen = GameController.Obj.GetScreen<ScreenCollectionColoursClass>();
			lScreen.SetContext(lData);
			GameController.Obj.screenNavigator.PushScreen(lScreen, false);
		}
	}
}
