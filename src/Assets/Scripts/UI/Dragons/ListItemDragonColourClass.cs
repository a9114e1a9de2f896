/*
 * Shows one colour variant of a dragon pattern: its name, base and spot colour swatches, and
 * either the coloured dragon or a silhouette if the variant is not collected. Initialise stretches
 * the item to its parent's width, and RunTimeReset fills it from the ListItemDataColourClass in
 * Data.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;


public class ListItemDragonColourClass : ListItemDragonBaseClass
{
	/***************************/
	[SerializeField] protected Text _fishNameLabel = null;
	[SerializeField] protected Image _baseColourIndicator = null;
	[SerializeField] protected Image _spotColourIndicator = null;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();

		// The width is read once, at initialise, from the parent's rect as it is at that moment.
		this.GetComponent<LayoutElement>().minWidth = this.transform.parent.GetComponent<RectTransform>().rect.width;
	}

	/***************************/
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataColourClass lData = (ListItemDataColourClass)Data;
			int lPatternIndex = lData.PatternIndex;
			int lColourIndex = lData.ColourIndex;
			// ColourIndex packs both colours as base * 8 + spot. For example, 19 gives base 2 and
			// spot 3.
			int lColourBase = (int)Mathf.Floor(lColourIndex / 8);
			int lColourSpot = (lColourIndex % 8);
			bool lProven = false;
			// A koi or dragon collection both count as proven. NONE, or any status not listed,
			// leaves a silhouette.
			switch (lData.CollectStatus)
			{
			case ListItemDataColourClass.CollectionStatus.NONE:
				lProven = false;
				break;
			case ListItemDataColourClass.CollectionStatus.KOI_COLLECTED:
				lProven = true;
				break;
			case ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED:
				lProven = true;
				break;
			}

			_fishNameLabel.text = FishNamesClass.Name(lPatternIndex, lColourBase, lColourSpot) + " ";
			_baseColourIndicator.color = GeneticsClass.GetBaseColor(lColourBase, lPatternIndex);
			_spotColourIndicator.color = GeneticsClass.GetSpotColor(lColourSpot, lPatternIndex);
			if (lProven == true)
			{
				CreateDragonFromColourAndPatternIndex(lPatternIndex, lColourBase, lColourSpot);
			}
			else
			{
				_dragonUI.SetSilhouette();
			}
			transform.localScale = Vector3.one;
		}
	}
}
