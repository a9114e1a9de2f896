/*
 * Shows the level-unlock crafting popup. Each row of the current portal level's gem progress data
 * becomes an equation: one or two ingredient slots, a result slot and a craft or activate button.
 * Show caches the fish's gem data and portal level, then builds the rows. A button press goes
 * through CraftButtonTriggeredHandler to ProcessCraftButtonPress, which crafts in the data, plays
 * a sound and starts a coroutine that flies a translucent copy of the result into the row that
 * uses it, then refreshes counters. Fade-in shows or waits for a banner ad; StartHide clears
 * flying copies, may show an interstitial and hides the banner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;
using lib.utils;
using SimpleJSON;

public class PopupLevelUnlockClass : PopupBaseClass
{
    /// <summary>
    /// One duration shared by three things: the flight of a crafted copy, the scale pulse when it
    /// lands, and the wait before the copy is destroyed.
    /// </summary>
    private const float PULSE_TIME = 0.5f;
    /// <summary>
    /// Indexed by gem row index in UpdateEquationRows, so it needs at least as many entries as the
    /// progress data has rows.
    /// </summary>
    [SerializeField]
    private List<CraftPanelClass> _unlockEquationRowList;
    
    /// <summary>
    /// Portal level taken from genetics in Show; it keys the GemsData goal lookup and forms the
    /// portal sprite name.
    /// </summary>
    private int _levelToShow;
    /// <summary>
    /// Flying copies created in AnimateCraftGemPart1; each coroutine removes and destroys its own
    /// copy, and StartHide destroys any still in flight.
    /// </summary>
    private List<RectTransform> _gemCloneList;
    private GemProgressDataClass _gemProgressData;
    /// <summary>
    /// Local copy of the data's PortalCrafted flag taken at Show. ProcessCraftButtonPress compares
    /// the two after crafting, so the portal-crafted steps run only once even if the button is
    /// pressed again while the popup fades.
    /// </summary>
    private bool _portalCrafted;

    protected override void Initialise()
    {
        _title.text = Loc.T("Catch prey, craft them into gems,\nactivate the symbol and expand the pond", "IDS_UNLOCK_NEXT_LEVEL_TITLE");
        base.Initialise();
        _gemCloneList = new List<RectTransform>();

        // Listeners are bound once here. The button is declared inside the loop, so each lambda
        // captures its own button, and the handler reads the row from the parent panel's Index
        // rather than from this loop.
        for (int i = 0; i < _unlockEquationRowList.Count; i++)
        {
            Button button = _unlockEquationRowList[i].CraftButton;
            button.onClick.AddListener(() => { CraftButtonTriggeredHandler(button); });
        }
    }

    protected override void OnFadeInComplete()
    {
        // Paying players have the banner destroyed. For others it is shown if available; otherwise
        // a reload is requested if loading failed, and AdLoadedHandler is subscribed to show it
        // later. StartHide removes that subscription.
        if (GameClass.Obj.FlagPayingPlayer)
        {
            AdsManager.Obj.BannerDestroy();
        }
        else
        {
            AdsManager ads = AdsManager.Obj;
            Common.OutputAppendText("TryShowBannerAd()", 4096u);
            if (ads.IsBannerAvailable())
            {
                ShowBannerAd();
            }
            else
            {
                if (ads.BannerFailedToLoad())
                {
                    Common.OutputAppendText("TryShowBannerAd() _adBanner == null", 4096u);
                    AdsManager.Obj.BannerLoadAd();
                }
                AdsManager.Obj.OnBannerLoaded += new EventHandler(AdLoadedHandler);
            }
        }
        base.OnFadeInComplete();
    }


    protected override void OnFadeOutComplete(Mode inMode)
    {
        // Tear-down runs only on Remove. Images made by GetPrefabBase are destroyed and SlotImages
        // cleared so the next Show does not stack new images on old ones; UpdateEquationRows
        // reactivates the rows it uses.
        if (inMode == Mode.Remove)
        {
            for (int i = 0; i < _unlockEquationRowList.Count; i++)
            {
                CraftPanelClass p = _unlockEquationRowList[i];
                for (int j = p.SlotImages.Count - 1; j >=0; --j)
                {
                    Destroy(p.SlotImages[j]);
                }
                p.SlotImages.Clear();
                _unlockEquationRowList[i].gameObject.SetActive(false);
            }

            // _portalCrafted is also true when the portal was already crafted before the popup
            // opened, since Show copies it from the data.
            if (_portalCrafted)
            {
                PondClass.Obj.GemPortalCreated();
            }
            ScreenPondClass.Obj.header.DelayedChoosePreyHint(1f);
        }

        base.OnFadeOutComplete(inMode);
    }

    public override void Show()
    {
        base.Show();
        // The data and level must be cached before UpdateEquationRows, because both it and
        // GetPrefabBase read _gemProgressData and _levelToShow.
        GeneticsClass genetics = PondClass.Obj.Fish.Genetics;
        _gemProgressData = genetics.Gems;
        _portalCrafted = _gemProgressData.PortalCrafted;
        _levelToShow = genetics.PortalLevel;
        // StartHide leaves buttons non-interactable, so they are re-enabled here;
        // CheckRowCompleted then hides the buttons of completed rows.
        SetButtonsActive(true);
        SetButtonsInteractable(true);
        UpdateEquationRows();
    }

    public override void StartHide()
    {
        foreach (RectTransform r in _gemCloneList)
        {
            Destroy(r.gameObject);
        }
        _gemCloneList.Clear();
        SetButtonsInteractable(false);

        // Unsubscribing with a new delegate works because delegates compare equal by target and
        // method.
        AdsManager.Obj.OnBannerLoaded -= new EventHandler(AdLoadedHandler);
        TryShowAdInterstitial();
        HideBannerAd();
        base.StartHide();
    }
    
    private void SetButtonsActive(bool inIsActive)
    {
        for (int i = 0; i < _unlockEquationRowList.Count; i++)
        {
            _unlockEquationRowList[i].CraftButton.gameObject.SetActive(inIsActive);
        }
    }

    private void SetButtonsInteractable(bool inIsInteractable)
    {
        for (int i = 0; i < _unlockEquationRowList.Count; i++)
        {
            _unlockEquationRowList[i].CraftButton.interactable = inIsInteractable;
        }
    }

    private void UpdateEquationRows()
    {
        // Layout per row: two ingredients use Slot01 with Count01 for the first and Slot02 with
        // Count02 for the second; one ingredient goes in Slot02 with Count02, and Slot01 and the
        // plus sign are hidden. The result always goes in Slot03.
        int n = _gemProgressData.length;
        for (int i = 0; i < n; i++)
        {
            bool rowHasTwoIngredients = _gemProgressData.RowHasSecond(i);
            CraftPanelClass c = _unlockEquationRowList[i];
            c.gameObject.SetActive(true);
            c.Index = i;
            // The glow line is turned off only on the last row.
            c.Glowline.enabled = (i == n - 1) ? false : true;
            GameObject targetSlot = rowHasTwoIngredients ? c.Slot01 : c.Slot02;
            GameObject p = GetPrefabBase(_gemProgressData.ItemTypeForRow(i, true), _gemProgressData.ItemIDForRow(i, true), targetSlot.transform);
            c.SlotImages.Add(p); 
            c.ImagePlus.SetActive(rowHasTwoIngredients);
            c.Slot01.SetActive(rowHasTwoIngredients);

            // Counts show as collected over required: 3 of 5 gives "3/5" in the below-target
            // colour, 5 of 5 in the other colour.
            int count = _gemProgressData.ItemCollectedForRow(i, true);
            int maxCount = _gemProgressData.ItemCountForRow(i, true);

            if (rowHasTwoIngredients)
            {
                c.Data01 = p;
                c.Count01.text = count + "/" + maxCount;
                c.Count01.color = GetRowLabelColour(count < maxCount);
                p = GetPrefabBase(_gemProgressData.ItemTypeForRow(i, false), _gemProgressData.ItemIDForRow(i, false), c.Slot02.transform);
                c.SlotImages.Add(p);
                c.Data02 = p;

                int count2 = _gemProgressData.ItemCollectedForRow(i, false);
                int maxCount2 = _gemProgressData.ItemCountForRow(i, false);
                c.Count02.text = count2 + "/" + maxCount2;
                c.Count02.color = GetRowLabelColour(count2 < maxCount2);
            }
            else
            {
                c.Data02 = p;
                c.Count02.text = count + "/" + maxCount;
                c.Count02.color = GetRowLabelColour(count < maxCount);
            }

            // Data03 holds the result image and is the source that AnimateCraftGemPart1 clones for
            // the flying copy.
            GemLevelRowResultDataClass resultData = _gemProgressData.ResultDataForRow(i);
            p = GetPrefabBase(resultData.type, resultData.id, c.Slot03.transform);
            c.SlotImages.Add(p);
            c.Data03 = p;

            PulsingButtonClass b = c.CraftButton;
            // A portal result gets an "Activate" label and the object name "Activate";
            // CraftButtonTriggeredHandler checks that name before the final-portal warning.
            if (resultData != null && resultData.type == GemItemType.portal) 
            {
                b.GetComponentInChildren<Text>().text = Loc.T("Activate", "IDS_UNLOCK_LEVEL_ACTIVATE_BUTTON");
                b.name = "Activate";
            }
            else
            {
                b.GetComponentInChildren<Text>().text = Loc.T("Craft", "IDS_UNLOCK_LEVEL_CRAFT_BUTTON");
                b.name = "Craft";
            }

            // The button pulses only when the row can be crafted and no portal has been crafted.
            b.SetPulsing(_gemProgressData.CanCraftRow(i) && !_portalCrafted);

            CheckRowCompleted(i);
        }
    }

    /// <summary>
    /// Creates the UI image for one item, loads its sprite from an asset bundle, parents it to the
    /// slot and centres it. A result is assigned only for the prey, gem and portal types.
    /// </summary>
    private GameObject GetPrefabBase(GemItemType inType, int inID, Transform inParent)
    {
        GameObject p = null;
        if (inType == GemItemType.prey)
        {
            p = PrefabInstantiator.Obj.MakeUnlockPreyUI();
            string file = "taskEat" + PreyManagerClass.PreyNameFromPreyID(inID);
            p.GetComponent<Image>().sprite = AssetBundles.AssetBundleManager.LoadSprite("zkassets", file);
        }
        else if (inType == GemItemType.gem)
        {
            p = PrefabInstantiator.Obj.MakeUnlockGemUI();

            // Colourless gem IDs are first mapped by the progress data to a concrete gem ID, so
            // the texture lookups below get a coloured ID.
            if (GemDataClass.GemHasNoColour(inID))
            {
                inID = _gemProgressData.AssignGemIDFromPreyEquation(inID);
            }

            string colour = GemDataClass.GemColourTextureNameFromID(inID);
            // With no colour name the prefab keeps its default sprites. Index 1 is the first Image
            // below the root, because GetComponentsInChildren lists the root's own Image first; it
            // is hidden when the gem has no symbol.
            if (!string.IsNullOrEmpty(colour))
            {
                p.GetComponent<UnityEngine.UI.Image>().sprite = AssetBundles.AssetBundleManager.LoadSprite("zkpond", colour);
                string symbol = GemDataClass.GemSymbolTextureNameFromID(inID);
                if (symbol == string.Empty)
                {
                    p.GetComponentsInChildren<UnityEngine.UI.Image>()[1].enabled = false;
                }
                else
                {
                    p.GetComponentsInChildren<UnityEngine.UI.Image>()[1].sprite = AssetBundles.AssetBundleManager.LoadSprite("zkpond", symbol);
                }
            }
        }
        else if (inType == GemItemType.portal)
        {
            // Level 3, for example, gives "symbol-portal-3-on".
            string file = "symbol-portal-" + _levelToShow + "-on";
            
            p = PrefabInstantiator.Obj.MakeUnlockPortalUI();
            p.GetComponent<Image>().sprite = AssetBundles.AssetBundleManager.LoadSprite("zkassets", file);
        }

        p.transform.SetParent(inParent);
        p.transform.localPosition = new Vector3(0, 0, 0);
        
        return p;
    }
    
    /// <summary>
    /// All rows are rechecked after a craft, since crafting one row changes the counts of the rows
    /// that use its result.
    /// </summary>
    private void CheckAllRowsForCompletion()
    {
        for (int i = 0; i < _gemProgressData.length; i++)
        {
            CheckRowCompleted(i);
        }
    }

    private void CheckRowCompleted(int inRow)
    {
        // Once the portal is crafted, every row shows a tick instead of its button and counters.
        bool completed = _gemProgressData.PortalCrafted || _gemProgressData.IsRowCompleted(inRow);
        _unlockEquationRowList[inRow].CraftButton.gameObject.SetActive(!completed);
        _unlockEquationRowList[inRow].ImageTick.SetActive(completed);

        // Data01 is set only in two-ingredient rows, so Count01 is toggled only for rows that show
        // it.
        if (_unlockEquationRowList[inRow].Data01 != null)
        {
            _unlockEquationRowList[inRow].Count01.enabled = !completed;
        }
        _unlockEquationRowList[inRow].Count02.enabled = !completed;
    }
    
    private void CraftButtonTriggeredHandler(Button inButton)
    {
        int rowIndex = inButton.transform.parent.GetComponent<CraftPanelClass>().Index;          
        // The raw goal JSON for the row is used only to word the alert when crafting is not
        // possible.
        JSONArray goals = GameClass.Obj.GemsData[_levelToShow.ToString()].AsArray;
        JSONClass goal = goals[rowIndex] as JSONClass;
        
        if (_gemProgressData.CanCraftRow(rowIndex))
        {
            if (rowIndex >= 0)
            {
                // Activating the final portal while a partner fish is present and has not started
                // mating first asks for confirmation. Yes crafts; no closes the popup.
                if (inButton.name == "Activate" && _gemProgressData.PortalLevel == PondClass.Obj.NumPortalsToAscend && PondClass.Obj.PartnerFish != null && !PondClass.Obj.PartnerFish.MatingTriggered)
                {
                    AlertManager.ShowAlertYesNo(Loc.T("You are about to Activate the final portal. This will remove any koi mate that might be in the pond. Do you wish to continue?", "IDS_LAST_PORTAL_MATE_WARNING"), null, AlertClass.Type.ALERT_WARNING, () =>
                        {
                            ProcessCraftButtonPress(rowIndex);
                        }, () =>
                        {
                            StartHide();
                        });
                }
                else
                {
                    ProcessCraftButtonPress(rowIndex);
                }
            }
        }
        else
        {

            string title;
            // The title depends on whether the result type is "gem"; the message says prey are
            // missing if either ingredient is prey, and gems otherwise.
            if ((goal["result"]["type"].Value == "gem"))
            {
                title = Loc.T("Cannot craft gem", "IDS_UNLOCK_LEVEL_CANNOT_CRAFT_TITLE");
            }
            else
            {
                title = Loc.T("Cannot activate symbol", "IDS_UNLOCK_LEVEL_CANNOT_ACTIVATE_TITLE");
            }

            string message;
            if ((goal.ContainsKey("first") && goal["first"]["type"].Value == "prey") || (goal.ContainsKey("second") && goal["second"]["type"].Value == "prey"))
            {
                message = Loc.T("You need to catch more prey", "IDS_UNLOCK_LEVEL_PREYS");
            }
            else
            {
                message = Loc.T("You need to craft more gems", "IDS_UNLOCK_LEVEL_GEMS");
            }

            AlertManager.ShowAlertOk(message, title, AlertClass.Type.ALERT_STOP);
        }
    }

    private void ProcessCraftButtonPress(int rowIndex)
    {
        // The action is recorded in the session before crafting, for example "CRAFT|2" for row 2.
        GameClass.Obj.GameData.CurrentSession.AddAction("CRAFT|" + rowIndex);
        
        _gemProgressData.CraftGem(rowIndex);
        
        // After CraftGem the data flag is true whether the portal was crafted now or earlier; the
        // local flag tells the two cases apart.
        if (_gemProgressData.PortalCrafted)
        {
            if (!_portalCrafted)
            {
                AudioClass.Play("Zen_SFX_Activate");
                TreasureManagerClass.Obj.GemPortalCraftedHandler();
                _portalCrafted = true;

                //Final portal crafted remove any mate
                if (_gemProgressData.PortalLevel == PondClass.Obj.NumPortalsToAscend && PondClass.Obj.PartnerFish != null && !PondClass.Obj.PartnerFish.MatingTriggered)
                {
                    PondClass.Obj.RemovePartnerFish();
                }

                StartHide(); 
            }
            //NOTE - when a second press is done before the popup is finished, don't do anything else
        }
        else
        {
            // The sound index is the gem's colour index minus one, kept at zero or above: colour
            // index 3 plays CraftingSounds[2], and 0 or 1 play CraftingSounds[0].
            int gemID = _gemProgressData.ResultDataForRow(rowIndex).id;
            int colourIndex = GemDataClass.GemColourIndexFromID(gemID) - 1;
            colourIndex = colourIndex > 0? colourIndex : 0;
            AudioClass.Play(GameClass.CraftingSounds[colourIndex]);
        }

        // The animation and completion check run even after the portal branch has started hiding.
        AnimateCraftGemPart1(rowIndex);
        CheckAllRowsForCompletion();
    }

    /// <summary>
    /// Refreshes the source row's labels, then asks the data where the crafted result lands. A
    /// negative slot or row means no row receives it, and nothing is animated.
    /// </summary>
    private void AnimateCraftGemPart1(int inRowIndex)
    {
        //Update the appropriate ingredient counter
        UpdateRowLabels(inRowIndex);

        int craftedSlot;
        int targetRowIndex;
        _gemProgressData.FindCraftedGemTargetPoint(inRowIndex, out craftedSlot, out targetRowIndex);
        
        if(craftedSlot >= 0 && targetRowIndex >= 0)
        {
            // The copy aims at Slot01 only when it fills slot 0 of a two-ingredient row; otherwise
            // at Slot02, matching where UpdateEquationRows puts a single ingredient.
            bool useFront = ((craftedSlot == 0) && (_gemProgressData.RowHasSecond(targetRowIndex))) ? true : false;
            RectTransform slot01 = (RectTransform)_unlockEquationRowList[targetRowIndex].Slot01.GetComponent<RectTransform>();
            RectTransform slot02 = (RectTransform)_unlockEquationRowList[targetRowIndex].Slot02.GetComponent<RectTransform>();
            float posX = useFront ? slot01.position.x : slot02.position.x;
            float posY = useFront ? slot01.position.y : slot02.position.y;

            // The copy is tinted white at 0.8 alpha and placed over the original. ignoreLayout
            // keeps layout groups from moving it, and reparenting to the popup root lets it cross
            // rows.
            RectTransform p = Instantiate(_unlockEquationRowList[inRowIndex].Data03).GetComponent<RectTransform>();
			Color c = Color.white;
			c.a = 0.8f;
            p.transform.SetParent(_unlockEquationRowList[inRowIndex].Slot03.transform);
			p.position = _unlockEquationRowList[inRowIndex].Data03.GetComponent<RectTransform>().position;
            ((Image)(p.GetComponent<Image>())).color = c;
            if(p.GetComponentsInChildren<Image>().Length > 1)
            {
                ((Image)(p.GetComponentsInChildren<Image>()[1])).color = c;
            }
            p.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            p.transform.SetParent(transform);
            
            if (craftedSlot == 0)
            {
                _gemProgressData.ItemCollectedForRow(targetRowIndex, true);
            }
            else
            {
                _gemProgressData.ItemCollectedForRow(targetRowIndex, false);
            }

            StartCoroutine(AnimateCraftedGem(p, posX, posY, inRowIndex, targetRowIndex));
            _gemCloneList.Add(p);
        }
    }

    /// <summary>
    /// Moves the copy for PULSE_TIME seconds. Each step adds deltaTime capped at maximumDeltaTime,
    /// and Transition gets the copy's current position, re-read every step, as its start value.
    /// Then the copy pulses, the target row's labels update and the copy is destroyed after one
    /// more PULSE_TIME.
    /// </summary>
    private IEnumerator AnimateCraftedGem(RectTransform inGem, float inPosX, float inPosY, int inRowIndex, int inTargetRowIndex)
    {
        Vector3 finalPos = inGem.position;
        finalPos.x = inPosX;
        finalPos.y = inPosY;
        Vector3 currentPos = inGem.position;
        float duration = PULSE_TIME;
        
        float elapsedTime = 0;
        while (elapsedTime < duration)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            elapsedTime += Mathf.Min(Time.maximumDeltaTime, Time.deltaTime);
            currentPos.x = Common.Transition(elapsedTime, inGem.position.x, inPosX, duration, Common.Transitions.EASE_IN);
            currentPos.y = Common.Transition(elapsedTime, inGem.position.y, inPosY, duration, Common.Transitions.LINEAR);
            inGem.position = currentPos;
        }

        // The target counter changes only when the copy arrives, not at the moment of crafting.
        PulseImage(inGem.GetComponent<Image>());
        UpdateRowLabels(inTargetRowIndex);

        yield return new WaitForSeconds(PULSE_TIME);

        _gemCloneList.Remove(inGem);
        Destroy(inGem.gameObject);
    }

    /// <summary>
    /// Rewrites the counters and the pulse state from the data. In a two-ingredient row the second
    /// ingredient goes to Count02 and the first to Count01; in a one-ingredient row the first
    /// ingredient uses Count02.
    /// </summary>
    private void UpdateRowLabels(int inRow)
    {
        Text t;
        int amount = _gemProgressData.ItemCollectedForRow(inRow, true);
        int maxAmount = _gemProgressData.ItemCountForRow(inRow, true);

        if (_gemProgressData.RowHasSecond(inRow))
        {
            int amount2 = _gemProgressData.ItemCollectedForRow(inRow, false);
            int maxAmount2 = _gemProgressData.ItemCountForRow(inRow, false);
            t = _unlockEquationRowList[inRow].Count02;
            t.color = GetRowLabelColour(amount2 < maxAmount2);
            t.text = amount2 + "/" + maxAmount2;

            t = _unlockEquationRowList[inRow].Count01;
        }
        else
        {
            t = _unlockEquationRowList[inRow].Count02;
        }

        t.color = GetRowLabelColour(amount < maxAmount);
        t.text = amount + "/" + maxAmount;
        _unlockEquationRowList[inRow].CraftButton.SetPulsing(_gemProgressData.CanCraftRow(inRow) && !_portalCrafted);
    }

    /// <summary>
    /// Returns one fixed colour for counts still below target and another for counts that have
    /// reached it; both are parsed from constant hex strings.
    /// </summary>
    private Color GetRowLabelColour(bool inLessThan)
    {
        Color c;
        if(inLessThan)
        {
            ColorUtility.TryParseHtmlString("#973434", out c);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#013467", out c);
        }
        return c;
    }

    /// <summary>
    /// Sets the image's scale to 1.25 and tweens it back to 1 over PULSE_TIME with EASE_OUT_BACK.
    /// The EasyMonoBehaviour is added first if the image has none.
    /// </summary>
    private void PulseImage(Image inImage)
    {
        EasyMonoBehaviour emb = inImage.GetComponent<EasyMonoBehaviour>();
        if (emb == null)
        {
            emb = inImage.gameObject.AddComponent<EasyMonoBehaviour>();
        }
        emb.scaleX = 1.25f;
        emb.scaleY = 1.25f;
        Tween scaleUp = new Tween(emb, PULSE_TIME, Common.Transitions.EASE_OUT_BACK, true);
        scaleUp.scaleTo(1);
        scaleUp.Activate();
    }

    private void ShowBannerAd()
    {
        Common.OutputAppendText("ShowBannerAd() !FlagPayingPlayer -> delayCall(ShowBannerAd)", 4096u);
        // Even once the banner is loaded, it shows only after enough login days have passed.
        if (GameClass.Obj.HaveEnoughLoginDaysPassedForBannerAds)
        {
            AdsManager.Obj.BannerShow();
        }
    }

    private void HideBannerAd()
    {
        AdsManager ads = AdsManager.Obj;
        if (ads.IsBannerAvailable())
        {
            ads.BannerHide();
        }
    }

    private void AdLoadedHandler(object sender, EventArgs Args)
    {
        ShowBannerAd();
    }

    /// <summary>
    /// An interstitial needs all of these: a non-paying player; more than one fish or a current
    /// fish whose Fid is not 1; DragonPoints at or above the ItemData threshold, when that key
    /// exists; enough login days; and TimeToShowInterstitial.
    /// </summary>
    private void TryShowAdInterstitial()
    {
        bool useInterstitials = !GameClass.Obj.FlagPayingPlayer;
        useInterstitials = useInterstitials && (GameClass.Obj.GameData.FishList.Count > 1 || GameClass.Obj.GameData.CurrentPondFish.Fid != 1);
        useInterstitials = useInterstitials && GameClass.Obj.ItemData.ContainsKey("DragonPointsNeededToSeeInterstitials") && GameClass.Obj.GameData.DragonPoints >= GameClass.Obj.ItemData["DragonPointsNeededToSeeInterstitials"].AsInt;
        useInterstitials = useInterstitials && GameClass.Obj.HaveEnoughLoginDaysPassedForInterstitialAds;

        if (useInterstitials && GameClass.Obj.TimeToShowInterstitial())
        {
            // The interval index moves on only when ShowOrRequestInterstitial returns true.
            if (AdsManager.Obj.ShowOrRequestInterstitial())
            {
                GameClass.Obj.TryIncrementInterstitialIntervalIndex();
            }
        }
    }
}
