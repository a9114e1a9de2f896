/*
 * Adds a lock to the koi pattern entry. After the base fills name, image and area count, it
 * decides whether the pattern is unlocked. It then shows either an "Unlocked!" sub-label with an
 * arrow, or the dragon-point requirement with its logo and a lock icon. The result is also written
 * back onto the item data.
 */
using UnityEngine;
using UnityEngine.UI;
using lib;
using SimpleJSON;
using lib.locale;
using lib.utils;
using Facebook.Unity;
using AssetBundles;

using Fish = FishClass.Fish;

public class ListItemRandomKoiCollectorsClass : ListItemRandomKoiBaseClass
{
	[SerializeField]
	protected Text _numRequiredLabel;
	
	[SerializeField]
	protected Image _arrowImage;
	
	[SerializeField]
	protected Image _dragonPointLogo;
	
	[SerializeField]
	protected Image _lockImage;
	
	private bool _isUnlocked;
	private int _requiredDragonPoints;
	
	
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			base.RunTimeReset();
			ListItemDataShopItemClass data = (ListItemDataShopItemClass)Data;
			// Must run after base.RunTimeReset, because it overwrites the _subLabel text set there
			// when unlocked.
			CheckIfUnlocked();
			
			if (_isUnlocked)
			{
				_subLabel.text = Loc.T("Unlocked!", "IDS_SHOP_COLLECTORS_UNLOCKED_LABEL");
			}
			else
			{
				_numRequiredLabel.text = Loc.T("required: " + _requiredDragonPoints, "IDS_REQUIRED_DRAGON_POINTS_LABEL", _requiredDragonPoints.ToString());
			}
			_numRequiredLabel.gameObject.SetActive(!_isUnlocked);
			_dragonPointLogo.gameObject.SetActive(!_isUnlocked);
			_lockImage.gameObject.SetActive(!_isUnlocked);
			
			_arrowImage.gameObject.SetActive(_isUnlocked);
			_subLabel.gameObject.SetActive(_isUnlocked);
			// Stored on the data so code holding only the item data can read the lock state.
			data.IsUnlocked = _isUnlocked;
		}
	}
	
	private void CheckIfUnlocked()
	{
		// Owning the pattern in FishCollection unlocks it at once. Otherwise the first
		// collectorsKoi entry with this pattern sets the cost; e.g. d_points 300 against 250
		// dragon points stays locked and shows "required: 300".
		ListItemDataShopItemClass data = (ListItemDataShopItemClass)Data;
		_isUnlocked = false;
		
		uint[] fishCollection = GameClass.Obj.GameData.FishCollection;
		if (fishCollection[data.PatternIndex] != 0u)
		{
			_isUnlocked = true;
			return;
		}
		
		JSONNode jsonCollectors = GameClass.Obj.PondData["collectorsKoi"];
		for (int i = 0, n = jsonCollectors.Count; i < n; ++i)
		{
			if (jsonCollectors[i]["pattern"].AsInt == data.PatternIndex)
			{
				_requiredDragonPoints = jsonCollectors[i]["d_points"].AsInt;
				int dragonPoints = GameClass.Obj.GameData.DragonPoints;
				if (dragonPoints >= _requiredDragonPoints)
				{
					_isUnlocked = true;
				}
				break;
			}
		}
	}
}
