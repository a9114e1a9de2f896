/*
 * Drives the header bar, which shows either the game-name label or a prey hint made of an icon and
 * a collected/needed count. ChoosePreyHint scans the gem rows of the current portal level for an
 * unmet prey requirement and passes it to UpdatePreyHint. UpdatePreyHint looks up the needed count
 * in the gems JSON and calls ShowPreyHint. When a shown requirement is already met or its prey is
 * complete, ShowPreyHint starts a coroutine that calls ChoosePreyHint again after a delay, so the
 * header moves on to another prey. _lastHintedPreyId is the state carried around this loop;
 * ChoosePreyHint prefers that prey, and ShowGameName resets it. When no unmet prey remains and the
 * portal is not crafted, the pond is told that gems need crafting.
 */
using System;
using System.Collections;
using AssetBundles;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;


public class HeaderPreyHintClass : MonoBehaviour
{
    /// <summary>
    /// Default delay before DelayedChoosePreyHint runs the prey choice again.
    /// </summary>
    public const float               CHANGE_PREY_HINT_TIME_SECONDS = 1f;

    [SerializeField]
    private Image                   _preyIcon = null;
    [SerializeField]
    private Text                    _preyLabel = null;
    [SerializeField]
    private Text                    _gameNameLabel = null;

    /// <summary>
    /// Backing flag for PreyHintVisible; it is set by ShowPreyHint and cleared by ShowGameName.
    /// </summary>
    private bool                    _preyHintVisible = false;
    /// <summary>
    /// Prey currently hinted, or -1 while the game name shows; ChoosePreyHint uses it to keep
    /// hinting the same prey for as long as that prey is still unmet.
    /// </summary>
    private int                     _lastHintedPreyId = -1;
    /// <summary>
    /// Handle of the pending delayed re-choose coroutine, kept so StopPreyHintTimer can cancel it;
    /// null when none is pending.
    /// </summary>
    private IEnumerator             _changePreyHintTimer;


    public Boolean                  PreyHintVisible     { get { return _preyHintVisible; } }


    /// <summary>
    /// Starts with the game name showing, then enables the icon's Image component. ShowGameName
    /// only deactivates the icon's GameObject, so a later ShowPreyHint can make it visible again.
    /// </summary>
    public void Initialise()
    {
        ShowGameName();
        if (_preyIcon != null)
            _preyIcon.enabled = true;
    }

    /// <summary>
    /// Returns the header to the game name and forgets the hinted prey, so the next ChoosePreyHint
    /// has no prey to prefer.
    /// </summary>
    public void ShowGameName()
    {
        _preyHintVisible = false;
        _lastHintedPreyId = -1;

        if (_preyIcon != null)
            _preyIcon.gameObject.SetActive(false);

        if (_preyLabel != null)
            _preyLabel.gameObject.SetActive(false);

        if (_gameNameLabel != null)
            _gameNameLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// The sprite name is header-prey- followed by the prey's name. If that sprite can't be loaded,
    /// the icon and label are hidden again, which leaves the header blank rather than falling back
    /// to the game name.
    /// </summary>
    public void ShowPreyHint(int inPreyId, int inAccumulated, int inNeeded, Boolean inPreyCompleted)
    {
        _preyHintVisible = true;
        _lastHintedPreyId = inPreyId;

        if (_preyIcon != null)
            _preyIcon.gameObject.SetActive(true);

        if (_preyLabel != null)
            _preyLabel.gameObject.SetActive(true);

        if (_gameNameLabel != null)
            _gameNameLabel.gameObject.SetActive(false);
        
        string nameString = "header-prey-" + PreyManagerClass.PreyNameFromPreyID(inPreyId);
        Sprite imageSprite = AssetBundleManager.LoadSprite("zkassets", nameString, false);
        if (imageSprite == null)
        {
            if (_preyIcon != null)
                _preyIcon.gameObject.SetActive(false);

            if (_preyLabel != null)
                _preyLabel.gameObject.SetActive(false);
        }
        else
        {
            if (_preyIcon.sprite != imageSprite)
                _preyIcon.sprite = imageSprite;       
        }

        // The label reads accumulated/needed, so 3 and 5 give "3/5"; the text is assigned only
        // when it changes.
        String newString = inAccumulated.ToString() + "/" + inNeeded.ToString();
        if (_preyLabel.text != newString)
            _preyLabel.text = newString;

        // A met requirement such as 5/5, or a completed prey, schedules a move to another prey
        // after the delay; otherwise any pending move is cancelled so this hint stays.
        if (inAccumulated >= inNeeded || inPreyCompleted == true)
            DelayedChoosePreyHint();
        else if (_changePreyHintTimer != null)
            StopPreyHintTimer();
    }
    
    /// <summary>
    /// The needed count comes from the gems JSON keyed by the portal level as a string, then the
    /// row at inRowIndex, then the first or second slot as chosen by inFirst.
    /// </summary>
    public void UpdatePreyHint(int inPreyId, int inAccumulated, int inRowIndex, Boolean inFirst, Boolean inVisible = true)
    {
        GemProgressDataClass    gemData = PondClass.Obj.Fish.Genetics.Gems;

        // Once the portal is crafted, no prey hint is shown at all.
        if (gemData.PortalCrafted == true)
        {
            ShowGameName();
            return;
        }
        
        if (inVisible == true)
        {
            JSONArray   portalLevel = (GameClass.Obj.GemsData[gemData.PortalLevel.ToString()] as JSONArray);
            JSONClass   gemRow = portalLevel[inRowIndex].AsObject;
            int         gemsNeeded = gemRow[inFirst? "first": "second"]["count"].AsInt;
            int         preyRemaining = gemData.CountPreysRemaining(inPreyId);
            Boolean     preyCompleted = preyRemaining <= 0;

            // An accumulated value outside 0..needed, such as 7 of 5, is not displayed; another
            // prey is chosen after the delay instead.
            if (inAccumulated >= 0 && inAccumulated <= gemsNeeded)
                ShowPreyHint(inPreyId, inAccumulated, gemsNeeded, preyCompleted);
            else
                DelayedChoosePreyHint();
        }
        else
            ShowGameName();
    }

    /// <summary>
    /// Starts the timer only while this component is active and enabled, because Unity can't start
    /// coroutines otherwise; a call made while inactive does nothing.
    /// </summary>
    public void DelayedChoosePreyHint(float inDelaySeconds = CHANGE_PREY_HINT_TIME_SECONDS)
    {
        if (isActiveAndEnabled == true)
            StartCoroutine(_changePreyHintTimer = InternalDelayedChoosePreyHint(inDelaySeconds));
    }

    public void StopPreyHintTimer()
    {
        if (_changePreyHintTimer != null)
        {
            StopCoroutine(_changePreyHintTimer);
            _changePreyHintTimer = null;
        }
    }

    private IEnumerator InternalDelayedChoosePreyHint(float inDelaySeconds)
    {
        yield return new WaitForSeconds(inDelaySeconds);
        ChoosePreyHint();
        _changePreyHintTimer = null;
    }

    /// <summary>
    /// Rows are walked in order. In each incomplete row the first slot, then the second, is checked
    /// for a prey-type requirement whose collected count is below the JSON count. The first such
    /// requirement found is kept. A later one whose prey matches _lastHintedPreyId replaces it and
    /// ends the search.
    /// </summary>
    public void ChoosePreyHint()
    {
        // Cancels any pending delayed re-choose, because this call makes the choice now.
        StopPreyHintTimer();

        GeneticsClass              currentGenetics = PondClass.Obj.Fish.Genetics;
        GemProgressDataClass       gemData = currentGenetics.Gems;
        JSONArray                  portalLevel = GameClass.Obj.GemsData[gemData.PortalLevel.ToString()].AsArray;
        PreyHintResultClass        choseResult = null;

        for (int rowIndex = 0; rowIndex < gemData.length; rowIndex++)
        {
            if (gemData.IsRowCompleted(rowIndex) == false)
            {
                JSONClass   gemRow = portalLevel[rowIndex].AsObject;

                if (gemRow.ContainsKey("first") == true && gemRow["first"]["type"].Value == "prey")
                {
                    if (gemData.ItemCollectedForRow(rowIndex, true) < gemRow["first"]["count"].AsInt)
                    {
                        int     preyId = gemData.ItemIDForRow(rowIndex, true);

                        // Example: unmet prey 4 in row 0 and unmet prey 9 in row 2, with 9 hinted
                        // last. Row 0 sets the result to 4, then row 2 replaces it with 9 and the
                        // loop stops.
                        if (choseResult == null || _lastHintedPreyId == preyId)
                        {
                            choseResult = new PreyHintResultClass(preyId, gemData.ItemCollectedForRow(rowIndex, true), rowIndex, true);

                            if (_lastHintedPreyId == preyId)
                                break;
                        }
                    }
                }

                if (gemRow.ContainsKey("second") == true && gemRow["second"]["type"].Value == "prey")
                {
                    if (gemData.ItemCollectedForRow(rowIndex, false) < gemRow["second"]["count"].AsInt)
                    {
                        int     preyId = gemData.ItemIDForRow(rowIndex, false);

                        if (choseResult == null || _lastHintedPreyId == preyId)
                        {
                            choseResult = new PreyHintResultClass(preyId, gemData.ItemCollectedForRow(rowIndex, false), rowIndex, false);

                            if (_lastHintedPreyId == preyId)
                                break;
                        }
                    }
                }
            }
        }

        Boolean     gemsNeedToBeCrafted = false;
        // No unmet prey requirement is left, so the header shows the game name. If the portal
        // isn't crafted yet, the pond is told that gems need crafting.
        if (choseResult == null)
        {
            ShowGameName();
            if (gemData.PortalCrafted == false)
            {
                PondClass.Obj.GemsNeedToBeCrafted(gemData);
                gemsNeedToBeCrafted = true;
            }
        }
        else
            UpdatePreyHint(choseResult.preyId, choseResult.accumulated, choseResult.rowIndex, choseResult.first, true);

        // The crafting button flag is written on every call, so it is cleared whenever a prey is
        // found or the portal is already crafted.
        PondClass.Obj.GemCraftingButtonController.GemsNeedToBeCrafted = gemsNeedToBeCrafted;
    }
    
    /// <summary>
    /// The chosen requirement: prey id, collected count, gem row, and whether it is the row's first
    /// slot.
    /// </summary>
    private class PreyHintResultClass
    {
        public int preyId;
        public int accumulated;
        public int rowIndex;
        public Boolean first;

        public PreyHintResultClass(int inPreyId, int inAccumulated, int inRowIndex, Boolean inFirst)
        {
            preyId = inPreyId;
            accumulated = inAccumulated;
            rowIndex = inRowIndex;
            first = inFirst;
        }
    }
}
