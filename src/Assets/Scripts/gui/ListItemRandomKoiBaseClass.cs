/*
 * Shows a shop entry for a koi pattern: RunTimeReset writes the pattern name, draws the fish from
 * the pattern index, and labels how many of the possible colour areas the pattern covers.
 * RefreshFishImage picks fixed colour indices, and RunTimeReset always passes rare as false.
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

public class ListItemRandomKoiBaseClass : ListItemFishBaseClass
{
	[SerializeField]
	protected Text _fishNameLabel;
	
	[SerializeField]
	protected Button _koiPatternButton;
	
	[SerializeField]
	protected Text _subLabel;
	
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataShopItemClass data = (ListItemDataShopItemClass)Data;
			_fishNameLabel.text = FishNamesClass.PatternName(data.PatternIndex) + " ";
			bool rare = false;
			
			RefreshFishImage(data.PatternIndex, data.PatternData, rare);
			// Counts the set bits in PatternData against base colours times spot colours, giving a
			// label such as "5/" followed by that product.
			int bits = Common.NumberOfSetBits(data.PatternData);
			int maxAreas = GeneticsClass.NUMBER_BASE_COLOR * GeneticsClass.NUMBER_SPOT_COLOR;
			_subLabel.text = bits.ToString() + "/" + maxAreas.ToString() + " ";
		}
	}
	
	protected void RefreshFishImage(int inIndex, uint inPattern, bool inRare)
	{
		CreateFishFromColourAndPatternIndex(inIndex,
			inRare ? 3 : 0, // BASE
			inRare ? 7 : 3, // BODY
			11, // FINS
			false, //pre set SugarScale does not exist in koi pattern description json file
			false);
	}
}
