/*
 * Base for koi list items. It builds a FishAnimationClass preview from pattern and colour indices
 * or from a GeneticsClass, creates it at alpha 0, and fades it out when the item is disabled. The
 * alpha setter shows the fish only after the preview reports itself initialised.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;

public class ListItemFishBaseClass : ListItemBaseClass
{
	/***************************/
	[SerializeField] protected FishAnimationClass _uiKoi = null;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();
	}

	/***************************/
	protected void CreateFishFromGenetics(GeneticsClass inGenetics)
	{
		// A null genetics leaves the preview as it was.
		if (inGenetics != null)
		{
			// A boost counts as active when its remaining seconds are non-zero.
			CreateFishFromColourAndPatternIndex(inGenetics.SkinPatternIndex, inGenetics.ColourBaseIndex, inGenetics.ColourSpotIndex, inGenetics.Level, inGenetics.GetBoostSeconds((int)BoostsClass.BOOSTYPE.AGILITY) != 0, inGenetics.GetBoostSeconds((int)BoostsClass.BOOSTYPE.SPEED) != 0);
		}
	}

	/***************************/
	protected void CreateFishFromColourAndPatternIndex(int inPatternIndex, int inBaseColourIndex = 0, int inSpotColourIndex = 3, int inFishLevel = 11, bool inHasAgilityBoost = false, bool inHasSpeedBoost = false)
	{
		_uiKoi.Initialise(inPatternIndex, inBaseColourIndex, inSpotColourIndex, inHasAgilityBoost, inHasSpeedBoost, true, 0.0f);
		// The fish is built fully transparent and appears only when the item's alpha is later set.
		_uiKoi.alpha = 0.0f;
		_uiKoi.ForceFinUpdate();
	}

	/***************************/
	protected void CreateSilhoutteFish()
	{
		CreateFishFromColourAndPatternIndex(-1, -1, -1);
	}

	/***************************/
	protected override void OnDisable()
	{
		base.OnDisable();

		// Alpha is written only after _uiKoi has been initialised, both here and in the setter
		// below.
		if (_uiKoi.Initialised == true)
		{
			_uiKoi.alpha = 0.0f;
		}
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
			if (_uiKoi.Initialised == true)
			{
				_uiKoi.alpha = value;
			}
			base.alpha = value;
		}
	}
}
