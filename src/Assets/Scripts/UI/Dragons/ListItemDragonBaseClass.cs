/*
 * Base for dragon list items. It colours a DragonUIRepresentation from a pattern index plus base
 * and spot colour indices, and forwards alpha changes to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemDragonBaseClass : ListItemBaseClass
{
	/***************************/
	[SerializeField] protected DragonUIRepresentation _dragonUI = null;

	/***************************/
	protected void CreateDragonFromColourAndPatternIndex(int inPatternIndex, int inBaseColourIndex = 0, int inSpotColourIndex = 3)
	{
		_dragonUI.SetColorsAndSkin(GeneticsClass.GetBaseColor(inBaseColourIndex, inPatternIndex), GeneticsClass.GetSpotColor(inSpotColourIndex, inPatternIndex), inPatternIndex);
	}

	/***************************/
	public override float alpha
	{
		get
		{
			return base.alpha;
		}
		set
		{
			base.alpha = value;
			// _dragonUI is optional here; without it only the base alpha changes.
			if (_dragonUI != null)
			{
				_dragonUI.alpha = value;
			}
		}
	}
}
