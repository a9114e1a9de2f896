/*
 * Fills the decoration shop list with the decorations that match the selected category toggle,
 * adding them one at a time through a coroutine. Each toggle's category tag is the part of its
 * object name after the first underscore, in lower case. Changing toggles, or calling
 * ShowPremiumTag, stops any refresh in progress, clears the list and starts a new one. Premium
 * items depend on the in-app store being open, and a single promotion id can mark a matching
 * premium item as promoted. When nothing qualifies, a "data not available" message is shown.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

using lib.locale;
using lib.utils;

/// <summary>
/// Screen shop class
/// </summary>
public class ScreenShopDecorationClass : ScreenPanelListClass
{
	[SerializeField]
	private GameObject _listItemDecoration;

	[SerializeField]
	private Text _essenceText;
	[SerializeField]
	private Text _premiumText;
	[SerializeField]
	private Text _rocksText;
	[SerializeField]
	private Text _plantsText;
	[SerializeField]
	private Text _effectsText;
	[SerializeField]
	private Text _curiosText;

	[SerializeField]
	private Text _comingSoonText;

	[SerializeField]
	private List<Toggle> _decorationToggles;
	private ToggleGroup _toggleGroup;

	/// <summary>
	/// Pause in seconds before each item is added, so items appear one after another.
	/// </summary>
	private const float LIST_REFRESH_DELAY = 0.05f;

	private string _currentTag;
	/// <summary>
	/// Compared with each premium decoration's "id" value; the match is flagged as promoted when
	/// its list data is built.
	/// </summary>
	private string _promotionId = string.Empty;

	/// <summary>
	/// Initialise this instance.
	/// </summary>
	protected override void Initialise()
	{
		_headerTitle = Loc.T("Decorations", "IDS_SHOP_DECORATION_TITLE");
		base.Initialise();

		_essenceText.text = Loc.T("Essence", "IDS_ESSENCE_LABEL");
		_premiumText.text = Loc.T("Premium", "IDS_PREMIUM_LABEL");
		_rocksText.text = Loc.T("Rocks", "IDS_ROCKS_LABEL");
		_plantsText.text = Loc.T("Plants", "IDS_PLANTS_LABEL");
		_effectsText.text = Loc.T("Effects", "IDS_EFFECTS_LABEL");
		_curiosText.text = Loc.T("Curios", "IDS_CURIOS_LABEL");
		_comingSoonText.text = Loc.T("In App Purchase data not available. Please try again in a few minutes.", "IDS_IAP_DATA_NOT_AVAILABLE_MESSAGE");

		// The loop runs backwards, so its last pass (i == 0) takes the toggle group and the
		// starting tag from the first toggle. For example, a toggle named "Toggle_Rocks" gives
		// "rocks". A name with no underscore makes IndexOf return -1, so the whole name becomes
		// the tag.
		for (int i = _decorationToggles.Count - 1; i >= 0; i--)
		{
			Toggle t = _decorationToggles[i];
			string tag = t.name.Substring(t.name.IndexOf('_') + 1);
			t.onValueChanged.AddListener(ToggleTriggeredHandler);
			if (i == 0)
			{
				_toggleGroup = t.group;
				_currentTag = tag.ToLower();
			}
		}
	}

	/// <summary>
	/// For each decoration, the first of its tags (checked from last to first) that passes the
	/// category test adds one item, and the break then stops the loop, so a decoration is listed at
	/// most once. A decoration with an empty tag array is never shown.
	/// </summary>
	protected override IEnumerator RefreshListItems(float inDelayTime)
	{
		_nextAddListItemIndex = 0;

		Dictionary<int, JSONNode> decorationData = GameClass.Obj.ZenPondDecorationData;
		foreach (JSONNode decorNode in decorationData.Values)
		{
			JSONNode node = ZenPondDecorationManagerClass.CheckForAdditionalArray(decorNode);
			JSONArray tagArray = node["tag"].AsArray;
			for (int i = tagArray.Count - 1; i >= 0; i--)
			{
				bool showListItem = false;
				// The essence and premium tabs ignore the tag and test only price keys. When the
				// store is closed, the premium tab falls to the tag test, where only a decoration
				// with an essence price can pass.
				if (_currentTag == "essence")
				{
					showListItem = node.ContainsKey("essencePrice");
				}
				else if (IAP.Obj.StoreOpen && _currentTag == "premium")
				{
					showListItem = node.ContainsKey("UsdEstimate");
				}
				else if ((tagArray[i].Value == _currentTag))
				{
					showListItem = node.ContainsKey("essencePrice") || IAP.Obj.StoreOpen;
				}

				if (showListItem)
				{
					if (_comingSoonText.gameObject.activeSelf)
					{
						_comingSoonText.gameObject.SetActive(false);
					}
					yield return new WaitForSeconds(LIST_REFRESH_DELAY);

					ListItemDataDecorationClass data;
					if (node.ContainsKey("UsdEstimate"))
					{
						if (node.ContainsKey("id") && (node["id"].Value == _promotionId))
						{
							data = new ListItemDataDecorationClass(node, true);
						}
						else
						{
							data = new ListItemDataDecorationClass(node, false);
						}
					}
					else
					{
						data = new ListItemDataDecorationClass(node, false);
					}

					// Existing list slots are reused by index, and a new item is created only when
					// the list has no slot at that index yet.
					if (ListCollection.Count == _nextAddListItemIndex)
					{
						ListItemDecorationClass item = (GameObject.Instantiate(_listItemDecoration) as GameObject).GetComponent<ListItemDecorationClass>();
						item.transform.SetParent(ListCollection.transform, false);
						item.Data = data;
						this.ListCollection.AddItem(item);
					}
					else
					{
						this.ListCollection.ReplaceData(_nextAddListItemIndex, data);
						ListCollection.ShowItem(_nextAddListItemIndex);
					}
					_nextAddListItemIndex++;
					break;

				}
			}
		}

		// If no decoration qualified, the message is shown and the list height is recalculated.
		if (_nextAddListItemIndex == 0)
		{
			_comingSoonText.gameObject.SetActive(true);
			ListCollection.AdjustHeight();
		}
	}

	/// <summary>
	/// Only a toggle switching on triggers work; the matching off event from the previous toggle is
	/// ignored. The list is rebuilt only when the active toggle's tag differs from the current one.
	/// </summary>
	private void ToggleTriggeredHandler(bool inBool)
	{
		if (inBool)
		{
			string tag = null;
			foreach (Toggle t in _toggleGroup.ActiveToggles())
			{
				tag = t.name.Substring(t.name.IndexOf('_') + 1).ToLower();
			}

			if (tag != _currentTag)
			{
				_currentTag = tag;
				UpdateDecorationList();
			}
		}
	}

	public void SetPromotionId(string inId)
	{
		_promotionId = inId;
	}

	/// <summary>
	/// Turns every other toggle off and the premium toggle on. The tag is compared in lower case,
	/// so a toggle named "Toggle_Premium" matches.
	/// </summary>
	public void ShowPremiumTag()
	{
		for (int i = _decorationToggles.Count - 1; i >= 0; i--)
		{
			Toggle t = _decorationToggles[i];
			string tag = t.name.Substring(t.name.IndexOf('_') + 1);
			if (tag.ToLower() != "premium")
			{
				t.isOn = false;
			}
			else
			{
				t.isOn = true;
				_currentTag = "premium";
				UpdateDecorationList();
			}
		}
	}

	/// <summary>
	/// Stopping the running coroutine first keeps two refreshes from writing into the list and
	/// _nextAddListItemIndex at the same time.
	/// </summary>
	private void UpdateDecorationList()
	{
		StopListCoroutine();
		ListCollection.HideListAndClearData();
		StartListCoroutine();
	}
}
