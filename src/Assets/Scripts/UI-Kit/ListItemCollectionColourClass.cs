/*
 * Shows a collection row for one koi colour combination: the fish name, base and spot colour
 * swatches, and a mark for whether it was collected as koi or as dragon. Collected entries show a
 * clone button with its price and a rendered fish. Uncollected entries show a silhouette.
 */
using UnityEngine;
using lib.locale;
using lib.utils;
using UnityEngine.UI;

public class ListItemCollectionColourClass : ListItemFishBaseClass
{
	#region DATA_MEMBERS

	[SerializeField]
	protected Text _clonePriceLabel;
	[SerializeField]
	protected Text _clonePriceCount;
	[SerializeField]
	protected Text _fishNameLabel;
	[SerializeField]
	protected Image _fishGlow;
	[SerializeField]
	protected Image _completionTick;
    [SerializeField]
    protected Image _dragonImageTick;
	[SerializeField]
	protected Image _baseColourIndicator;
	[SerializeField]
	protected Image _spotColourIndicator;
	[SerializeField]
	protected Button _cloneButton;

	#endregion DATA_MEMBERS

	#region MONO_BEHAVIOUR_FUNCTIONS

	public override void Initialise()
	{
		base.Initialise();
		_clonePriceLabel.text = Loc.T("Clone", "IDS_FISH_CLONE");
        _cloneButton.onClick.AddListener(GameController.Obj.GenericButtonClickHandler);
	}

	#endregion MONOBEHAVIOURS_FUNCTIONS

	#region PUBLIC_FUNCTIONS

	public override void RunTimeReset()
	{
		if (Data != null)
		{
			ListItemDataColourClass data = (ListItemDataColourClass)Data;

            int patternIndex = data.PatternIndex;
            int colourIndex = data.ColourIndex;
            // ColourIndex packs body type and colour as bodyType * 8 + colour; for example, 19
            // gives body type 2 and colour 3.
            int bodyType = (int)Mathf.Floor(colourIndex / 8);
            int colour = colourIndex % 8;

            _fishNameLabel.text = FishNamesClass.Name(patternIndex, bodyType, colour);
            _baseColourIndicator.color = GeneticsClass.GetBaseColor(bodyType, patternIndex);
            _spotColourIndicator.color = GeneticsClass.GetSpotColor(colour, patternIndex);

			bool completed;

			// The default case leaves both ticks as they were and treats the entry as uncollected.
			switch (data.CollectStatus)
			{
                case ListItemDataColourClass.CollectionStatus.NONE:
					completed = false;
                    _completionTick.gameObject.SetActive(false);
                    _dragonImageTick.gameObject.SetActive(false);
					break;
                case ListItemDataColourClass.CollectionStatus.KOI_COLLECTED:
					completed = true;
                    _completionTick.gameObject.SetActive(true);
                    _dragonImageTick.gameObject.SetActive(false);
					break;
                case ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED:
					completed = true;
                    _completionTick.gameObject.SetActive(false);
                    _dragonImageTick.gameObject.SetActive(true);
					break;
				default:
					completed = false;
					break;
			}

			_cloneButton.gameObject.SetActive(completed);
			_fishGlow.gameObject.SetActive(completed);

			if (completed)
			{
                // The clone price depends on whether the colour is rare.
                int clonePrice = GameShopClass.ClonePrice(GeneticsClass.IsRareColour(colour));
                _clonePriceCount.text =  "" + clonePrice;
                
                CreateFishFromColourAndPatternIndex(patternIndex, bodyType, colour, 11, false, false);
			}
			else
			{
                CreateSilhoutteFish();
			}
		}
	}
	
	#endregion PUBLIC_FUNCTIONS

	#region GET_SET

	public Button CloneButton
	{
		get { return _cloneButton; }
	}

	#endregion GET_SET
}
