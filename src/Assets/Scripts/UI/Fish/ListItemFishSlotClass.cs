/*
 * Shows one koi slot, in one of three states. An occupied slot shows the fish, its name, a level
 * gauge, and a mark if that koi combination has been ascended to a dragon. An unlocked empty slot
 * shows empty text. A locked slot shows an add button with the next slot price. The owner wires
 * the unlock action through UnlockButtonTriggered.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;

public class ListItemFishSlotClass : ListItemFishBaseClass
{
	/***************************/
	[SerializeField] protected GameObject _slotData = null;
	[SerializeField] protected GameObject _slotEmpty = null;
	[SerializeField] protected RipplingButtonClass _slotAdd = null;
	[SerializeField] protected LevelGaugeClass _levelGauge = null;
	[SerializeField] protected Text _nameText = null;
	[SerializeField] protected Text _costText = null;
	[SerializeField] protected Text _descriptionText = null;
	[SerializeField] protected Text _emptyText = null;
	[SerializeField] protected Image _buttonImage = null;
	[SerializeField] protected Image _dragonCollectedImage = null;

	protected bool _triggerUnlockSlots;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();

		_emptyText.text = Loc.T("Empty", "IDS_FISH_SLOTS_EMPTY");
		_descriptionText.text = Loc.T("Add koi slot", "IDS_FISH_SLOTS_UNLOCK");
		_levelGauge.UpdateAfter = FADEDELAY;
	}

	/***************************/
	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataFishSlotClass lData = (ListItemDataFishSlotClass)Data;

			GeneticsClass lGenetics = lData.Genetics;
			// State comes from Genetics and Unlocked. The button image takes raycasts only when a
			// fish is present.
			_slotData.SetActive(lGenetics != null);
			_buttonImage.raycastTarget = lGenetics != null;
			_slotEmpty.SetActive(lGenetics == null && lData.Unlocked == true);
			_slotAdd.gameObject.SetActive(lData.Unlocked == false);

			if (lGenetics != null)
			{
				_levelGauge.genetics = lGenetics;
				// The fish is scaled by level before it is built.
				_uiKoi.ScaleByLevel(lGenetics.Level, 0.6f);
				CreateFishFromColourAndPatternIndex(lGenetics.SkinPatternIndex, lGenetics.ColourBaseIndex, lGenetics.ColourSpotIndex, lGenetics.Level, lGenetics.GetBoostSeconds((int)BoostsClass.BOOSTYPE.AGILITY) != 0, lGenetics.GetBoostSeconds((int)BoostsClass.BOOSTYPE.SPEED) != 0);
				_nameText.text = lGenetics.DisplayName;
				// The dragon mark checks the exact pattern plus base and spot colour combination.
				_dragonCollectedImage.gameObject.SetActive(GameClass.Obj.GameData.HasKoiPatternBeenAscendedToDragonBefore(lGenetics.SkinPatternIndex, lGenetics.ColourBaseIndex, lGenetics.ColourSpotIndex));
			}
			else if (lData.Unlocked == false)
			{
				// The price is shown only for a locked slot without a fish.
				_costText.text = "" + GameShopClass.NextFishSlotPrice();
			}
		}
	}

	/***************************/
	public UnityEngine.Events.UnityAction UnlockButtonTriggered
	{
		// Write-only. It replaces the add button's ripple-end callback, so only the last assigned
		// action runs.
		set { _slotAdd.RippleEndEvent = value; }
	}
}
