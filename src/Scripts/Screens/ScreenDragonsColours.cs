/*
 * Shows one dragon pattern's colour combinations as a horizontally snapping list with one page per
 * base/spot colour pair, a row of page indicators, and Awaken and Share buttons for the centred
 * item. A caller picks the pattern, mask, rarity and start position through a SetContext overload
 * before activation. SetActive then resets the scroll, works out the header and combo count in
 * PopuplateUsingContext, and clears the indicators. RefreshListItems, an override of the base list
 * refresh, fills or reuses one item per combination and snaps to the requested position. Once
 * _listItemsPopulated is set, Update polls the snap scroller each frame to track the centred item,
 * move the selected indicator and fade the buttons while scrolling.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using lib.locale;

public class
ScreenDragonsColoursClass : ScreenPanelListClass
{
    // unity linked
    [SerializeField]
	private Button       _shareButton;

    /// <summary>
    /// One indicator per colour page. RefreshListItems indexes it directly by item index, so it
    /// needs at least as many entries as there are colour combinations.
    /// </summary>
    [SerializeField]
    private List<ToggleIndicator> 	_pageToggleIndicator;
    [SerializeField]
    private GameObject              _toggleGroup;

    [Header("ZK2 Fields")]
    [SerializeField]
    private Button       _awakenButton;

    // private vars
    private SnapScrollViewClass     _snapScroll;
    private ScrollRect              _scrollRect;

    /// <summary>
    /// Context from SetContext. _patternMask is tested bit by bit, with bit (base * 8 + spot)
    /// marking a koi colour already attained.
    /// </summary>
    private int                     _patternIndex;
    private uint           	        _patternMask;
    private bool                    _rare;

    /// <summary>
    /// Number of pages, set by PopuplateUsingContext and used as the bound of the RefreshListItems
    /// loop.
    /// </summary>
    private int                     _maxColourCombos;
    private bool                    _collectionRecentlyCompleted;

    /// <summary>
    /// Item currently centred by the snap scroller. The Awaken and Share handlers read this item.
    /// </summary>
    private int                     _currentListItemIndex;
    /// <summary>
    /// Item to snap to once the list is built. It counts only the spots of the current rarity, from
    /// 0 to 4 per base colour.
    /// </summary>
    private int                     _positionIndex;

    /// <summary>
    /// Gates the per-frame polling in Update. It is set at the end of RefreshListItems and cleared
    /// on deactivation, so the scroller is never polled before its width and count are known.
    /// </summary>
    private bool                    _listItemsPopulated;

    private List<Image>             _buttonImages;
    private List<Text>              _buttonText;

    // public functions
    public
    ScreenDragonsColoursClass()
	{

	}

    // private functions
    private void
    SetContext(int inPatternIndex, uint inPatternMask, bool inRare, int inPositionalIndex)
    {
        // Positional-only overload. The public overloads reduce their input to these four values.
        _patternIndex = inPatternIndex;
        _patternMask = inPatternMask;
        _rare = inRare;
        _positionIndex = inPositionalIndex;
    }

    // public functions
    public void
    SetContext(int inPatternIndex, uint inPatternMask, bool inRare, int inBaseColorIndex, int inSpotColorIndex)
    {
        // Rare spot colours are numbered from 4, so 4 is subtracted to get a 0 to 3 slot within
        // each base colour. Example: rare, base 2, spot 5 gives 2*4 + (5-4) = 9. Normal, base 1,
        // spot 3 gives 7.
        int position = 0;
        if(inRare)
        {
            position = (inBaseColorIndex * 4) + (inSpotColorIndex - 4);
        }
        else
        {
            position = (inBaseColorIndex * 4) + inSpotColorIndex;
        }

        // A rare context with a spot below 4 can make this negative. It is reported and clamped to
        // the first page rather than passed on.
        if(position < 0)
        {
            GameClass.HandleError("[ScreenDragonColoursClass.SetContext] Trying to set position to a negative value, this should not happen. " + inBaseColorIndex + ", " + inSpotColorIndex + ", " + inRare);
            position = 0;
        }

        SetContext(inPatternIndex, inPatternMask, inRare, position);
    }

    public void
    SetContext(ListItemDataPatternClass inContext, int inPositionalIndex)
    {
        // A null context falls back to pattern 0 with an empty mask and normal rarity.
        if(inContext == null)
            SetContext(0, 0, false, inPositionalIndex);
        else
            SetContext(inContext.Index, inContext.PatternMask, inContext.Rare, inPositionalIndex);
    }

    override public void
    SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        base.SetActive(inActive, inMode);

        if(inActive)
        {
            // Resets the list content to its origin before the scroller is reset and refilled, so
            // a new pattern does not open at the old offset.
            RectTransform component = ListCollection.GetComponent<RectTransform>();
            component.anchoredPosition3D = Vector3.zero;

            _snapScroll.RunTimeReset();

            PopuplateUsingContext();

            if(_headerProperties != null)
            {
                _headerProperties.text = _headerTitle;
            }

            // Overrides the drag threshold while this screen is up. The else branch restores it,
            // so the two calls must stay paired.
            DragThresholdAdjusterClass.Override(1);

            // Clears every indicator and selects the first one. This needs at least one indicator
            // in the list.
            for(int i = _pageToggleIndicator.Count - 1; i >= 0; --i)
            {
                _pageToggleIndicator[i].isSelected = false;
                _pageToggleIndicator[i].isCollected = false;
            }

            _pageToggleIndicator[0].isSelected = true;
            // Both buttons stay hidden until UpdateButtons finds that the selected colour is
            // collected.
            _shareButton.gameObject.SetActive(false);
            _awakenButton.gameObject.SetActive(false); // active depends on if your collection is complete
        }
        else
        {
            DragThresholdAdjusterClass.Restore();

            _listItemsPopulated = false;
        }
    }

    void
    TouchHandler(object o, EventArgs e)
    {
        // The sender is always a ToggleIndicator, because Initialise subscribes this handler only
        // to indicators. Its Index was set from its list position.
        ToggleIndicator target = (ToggleIndicator)o;

        _snapScroll.AccelerateToIndex(target.Index);
    }

    override protected void
    Initialise()
    {
        base.Initialise();

        _shareButton.onClick.AddListener(ShareButtonTriggeredHandler);

        _scrollRect = GetComponentInChildren<ScrollRect>();
        // The snap behaviour is added at runtime to the child ScrollRect's object, so it needs a
        // ScrollRect under this screen.
        _snapScroll = _scrollRect.gameObject.AddComponent<SnapScrollViewClass>();

        _awakenButton.GetComponentInChildren<Text>().text = Loc.T("Awaken", "IDS_AWAKEN");

        // Awaken works on the centred item. Its ColourIndex is split back into base (index / 8)
        // and spot (index % 8), so 14 gives base 1 and spot 6. Without an Awaken Orb only an alert
        // is shown.
        _awakenButton.onClick.AddListener(delegate
        {
            if(GameClass.Obj.GameData.Awakens > 0)
            {
                ListItemDataColourClass thisData = (ListCollection.GetItem(_currentListItemIndex).Data as ListItemDataColourClass);
                int baseColourIndex = (int)Mathf.Floor(thisData.ColourIndex / 8);
                int spotColourIndex = thisData.ColourIndex % 8;

                ScreenDragonPondClass dragonPond = GameController.Obj.GetScreen<ScreenDragonPondClass>();
                dragonPond.PlayAwakenDragonCutscene(thisData.PatternIndex, baseColourIndex, spotColourIndex);
            }
            else
            {
                string AWAKEN_MESSAGE = Loc.T("You do not have an Awaken Orb to wake your dragon, you get more Awaken Orbs over time, and by ascending your koi.", "IDS_INSUFFICIENT_AWAKEN_ORB");
                AlertManager.ShowAlertOk(AWAKEN_MESSAGE, Loc.T("You need more Awaken Orbs", "IDS_INSUFFICIENT_AWAKEN_ORB_TITLE"));
            }
        } );

        // Each indicator is given its position as its Index, which TouchHandler later scrolls to.
        for(int i = _pageToggleIndicator.Count - 1; i >= 0; --i)
        {
            _pageToggleIndicator[i].Initialise(i);
            _pageToggleIndicator[i].TouchEvent += TouchHandler;
        }

        // Caches the Awaken texts and the images of both buttons so
        // UpdateAwakenAndShareButtonsStatus can fade them every frame without searching again.
        _buttonText      = new List<Text>(_awakenButton.GetComponentsInChildren<Text>());
        _buttonImages    = new List<Image>(_awakenButton.GetComponentsInChildren<Image>());
        _buttonImages.AddRange(_shareButton.GetComponentsInChildren<Image>());
    }

    override protected IEnumerator
    RefreshListItems(float inDelayTime)
    {
        _currentListItemIndex = 0;
        _nextAddListItemIndex = 0;
        while(_nextAddListItemIndex < _maxColourCombos)
		{
			// Maps a list item to a colour pair, then to the bit index used in the mask. Example,
			// if NUMBER_BASE_COLOR were 4: item 6 gives base 1, spot 2 (or 6 if rare), and
			// colourIndex 10 (or 14).
			int baseColourIndex = (int)Mathf.Floor((float)_nextAddListItemIndex / GeneticsClass.NUMBER_BASE_COLOR);
			int spotColourIndex = (_nextAddListItemIndex % GeneticsClass.NUMBER_BASE_COLOR) + (_rare ? 4 : 0);
            int colourIndex     = (baseColourIndex * 8) + spotColourIndex;

            // Attained means the koi colour bit is set. Ascended comes from the game data.
            // Ascended takes priority when both hold.
            bool attained = ((_patternMask & (1 << colourIndex)) != 0);
            bool ascended = GameClass.Obj.GameData.HasKoiPatternBeenAscendedToDragonBefore(_patternIndex, baseColourIndex, spotColourIndex);

            ListItemDataColourClass.CollectionStatus collectionStatus;

            if(ascended)
                collectionStatus = ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED;
            else if(attained)
                collectionStatus = ListItemDataColourClass.CollectionStatus.KOI_COLLECTED;
            else
                collectionStatus = ListItemDataColourClass.CollectionStatus.NONE;

            ListItemDataColourClass data = new ListItemDataColourClass(_patternIndex, colourIndex, collectionStatus);
	        // Items are pooled. A new prefab is made only when this index is past the existing
	        // items; otherwise the existing item gets new data and is shown again.
	        if(_nextAddListItemIndex == ListCollection.Count)
			{
                // instantiate new one
                GameObject c = PrefabInstantiator.Obj.MakeListItemDragonColour();
                ListItemDragonColourClass listItemDragonColour = c.GetComponent<ListItemDragonColourClass>();
				listItemDragonColour.transform.SetParent(ListCollection.transform);
				listItemDragonColour.Data = data;
				ListCollection.AddItem(listItemDragonColour, false, false);
			}
			else
			{
				ListCollection.ReplaceData(_nextAddListItemIndex, data);
				ListCollection.ShowItem(_nextAddListItemIndex);
			}

            // The indicator's collected mark follows the koi mask only, not ascension.
            _pageToggleIndicator[_nextAddListItemIndex].isCollected = attained;

			// Selecting item 0 here also runs UpdateButtons for it, which gives the buttons their
			// initial visibility.
			UpdatePageToggleIndicator(_nextAddListItemIndex, _nextAddListItemIndex == 0);

            _nextAddListItemIndex++;
         }

        // Waits for the end of the frame so layout has sized the items before their widths and
        // positions are read.
        yield return new WaitForEndOfFrame();

        int lastAddedItemIndex = _nextAddListItemIndex - 1;
        ListItemDragonColourClass firstItem = (ListItemDragonColourClass) ListCollection.GetItem(0);
        RectTransform rectTransform = firstItem.transform.GetComponent<RectTransform>();
        // The scroll span runs from the first item to the last. For example, 4 items 200 wide give
        // 200 * 3 = 600.
        _snapScroll.ScrollWidth = rectTransform.rect.width * lastAddedItemIndex;
        _snapScroll.ScrollCount = _nextAddListItemIndex;
        // Subtracting half an item width lines the start position up with the item's left edge
        // relative to the scroller.
        _snapScroll.SnapToX(ListCollection.GetItem(_positionIndex).transform.localPosition.x - rectTransform.rect.width / 2);

        _listItemsPopulated = true;
    }


    void
    Update()
    {
        if(_listItemsPopulated)
        {
            bool isMoving;
            // FrameUpdate reports the snapped item and whether the view is moving. Only a
            // non-negative index that differs from the current one moves the selection.
            int updatedItemIndex = _snapScroll.FrameUpdate(out isMoving);

            if(updatedItemIndex >= 0 && _currentListItemIndex != updatedItemIndex)
            {
                UpdatePageToggleIndicator(_currentListItemIndex, false);

                _currentListItemIndex = updatedItemIndex;

                UpdatePageToggleIndicator(_currentListItemIndex, true);
            }
            
            // Runs every frame, so the buttons return to full opacity and become clickable as soon
            // as scrolling stops.
            UpdateAwakenAndShareButtonsStatus(isMoving);
        }
    }

    void
    UpdateAwakenAndShareButtonsStatus(bool inIsMoving)
    {                
        // Buttons go to half opacity and cannot be clicked while the list moves, which keeps
        // Awaken or Share from acting on an item passing by.
        float alphaMultipler = inIsMoving? 0.5f : 1.0f;

        _awakenButton.enabled = !inIsMoving;
        _shareButton.enabled = !inIsMoving;

        // Starts from the first cached image's colour and changes only the alpha. Every image and
        // text therefore takes that image's RGB. This needs at least one cached image.
        Color alphaColor = _buttonImages[0].color;
        alphaColor.a = alphaMultipler;

        for(int i = _buttonImages.Count - 1; i >= 0; --i)
        {
            _buttonImages[i].color = alphaColor;
        }

        for(int i = _buttonText.Count - 1; i >= 0; --i)
        {
            _buttonText[i].color = alphaColor;
        }
    }

    void
    UpdatePageToggleIndicator(int inIndex, bool inSelected)
    {
	    // Indexes outside the indicator list are ignored. Selecting a valid index also refreshes
	    // the buttons for that item.
	    if(inIndex >= 0 && inIndex < _pageToggleIndicator.Count)
        {
            _pageToggleIndicator[inIndex].isSelected = inSelected;

            if(inSelected)
            {
                UpdateButtons(inIndex);
            }
        }
    }

    void
    PopuplateUsingContext()
    {
        _headerTitle = FishNamesClass.PatternName(_patternIndex);

        // A completed collection is keyed as pattern * 2 plus 1 if rare. The entry is removed, so
        // the recently completed state is used up by the first visit.
        int itemIndex = GameClass.Obj.GameData.DragonCollectionsRecentlyCompleted.IndexOf((_patternIndex * 2) + (_rare ? 1 : 0));
        _collectionRecentlyCompleted = (itemIndex >= 0);

		if(_collectionRecentlyCompleted)
		{
	        GameClass.Obj.GameData.DragonCollectionsRecentlyCompleted.RemoveAt(itemIndex);
		}

		// calc num colour combos
		int numBase                 = GeneticsClass.NUMBER_BASE_COLOR;
		int numSpotNormal           = 4;
		int numSpotRare             = GeneticsClass.NUMBER_SPOT_COLOR - numSpotNormal;

        // Pages equal base colours times the spot colours of one rarity: 4 normal spots, or the
        // rest of NUMBER_SPOT_COLOR when rare.
        _maxColourCombos = numBase * (_rare ? numSpotRare : numSpotNormal);
	}

    public void
    UpdateButtons(int inIndex)
    {
        // Both buttons show for a colour collected as a koi or as a dragon, and are hidden only
        // for NONE.
        bool hasAscended = (((ListItemDataColourClass)ListCollection.GetItem(inIndex).Data).CollectStatus != ListItemDataColourClass.CollectionStatus.NONE);
        _shareButton.gameObject.SetActive(hasAscended);
        _awakenButton.gameObject.SetActive(hasAscended);
    }

    void  ShareButtonTriggeredHandler()
    {
		ListItemDataColourClass data = (ListCollection.GetItem(_currentListItemIndex).Data as ListItemDataColourClass);

        // Guards against sharing an uncollected colour. The hidden button should already prevent
        // this.
        if(data.CollectStatus == ListItemDataColourClass.CollectionStatus.NONE)
		{
			return;
		}

        // Same base/spot split of ColourIndex as the Awaken handler.
        int baseColourIndex = (int)Mathf.Floor(data.ColourIndex / 8);
        int spotColourIndex = data.ColourIndex % 8;

        ZKNativeShare.Obj.ShareDragon( _patternIndex, baseColourIndex, spotColourIndex, false, "ScreenDragonColours");
    }
}
