/*
 * Shows a list row for one saved account, with its dragon points, pearls and time since last
 * played, and offers to restore it. Initialise wires the row's button to a confirmation alert
 * built from the texts that RunTimeReset filled in. Confirming passes the account's uid to
 * GameClass.RestoreAccount.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ListItemAccountClass : ListItemBaseClass
{
    #region DATA_MEMBERS

    [SerializeField]
    private RipplingButtonClass _listItemButton;
    [SerializeField]
    private Text _lastPlayedText;
    [SerializeField]
    private Text _pearlCountText;
    [SerializeField]
    private Text _dragonPointCountText;

    #endregion DATA_MEMBERS

    #region MONO_BEHAVIOUR

    public override void Initialise()
    {
        base.Initialise();
        // Assigned rather than added, so calling Initialise again replaces the handler instead of
        // stacking it.
        _listItemButton.RippleEndEvent = ListItemTriggeredHandler;
        _listItemButton.GetComponentInChildren<Text>(true).text = lib.locale.Loc.T("Restore", "IDS_RESTORE");
    }

    #endregion MONO_BEHAVIOUR


    #region PUBLIC_FUNCTIONS

    public override void RunTimeReset()
    {
        base.RunTimeReset();
        
        if (Data != null)
        {
            ListItemDataAccountClass accountData = Data as ListItemDataAccountClass;
            
            // The English fallback embeds the formatted delay, and the same text is passed as the
            // insert for the localized string.
            string lastPlayedToLabel = lib.utils.Common.DelayToString(accountData.LastPlayedFromNowInSeconds);
            _lastPlayedText.text = lib.locale.Loc.T("Last played " + lastPlayedToLabel + " ago.", "IDS_LAST_PLAYED", lastPlayedToLabel);
            
            _pearlCountText.text = accountData.PremiumCurrency.ToString();
            _dragonPointCountText.text = accountData.DragonPoints.ToString();
        }
    }

    #endregion PUBLIC_FUNCTIONS


    #region PRIVATE_FUNCTIONS

    private void ListItemTriggeredHandler()
    {
        String pearls = lib.locale.Loc.T("Pearls", "IDS_PEARLS_LABEL");
        String dragonPoints = lib.locale.Loc.T("Dragon Points", "IDS_DRAGON_POINTS");
        // The values are read back from the labels, so RunTimeReset must have run for the alert to
        // show the current figures.
        string warningText = dragonPoints + ": " + _dragonPointCountText.text + "\n" + pearls + ": " + _pearlCountText.text + "\n" + _lastPlayedText.text;

        AlertManager.ShowAlertYesNo(warningText, lib.locale.Loc.T("Restore this game?", "IDS_CONFIRM_GAME_RESTORE"),
                                    AlertClass.Type.ALERT_WARNING, RestoreDataHandler);
    }

    private void RestoreDataHandler()
    {
        String dataUid = (Data as ListItemDataAccountClass).Uid;
        GameClass.Obj.RestoreAccount(dataUid);
    }

    #endregion PRIVATE_FUNCTIONS
}
