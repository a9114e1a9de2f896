/*
 * Lists news items fetched from the game server for the current language. The first refresh with
 * an empty list starts a URL load. On success, http: links become https:, <br /> becomes a
 * newline, and the body of each <div> becomes one list entry, with its data kept in _dataList.
 * Later refreshes rebind that cached data instead of loading again. A failed load shows an alert
 * that pops this screen, but only while it is the active screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.Events;


public class ScreenNewsClass : ScreenPanelListClass
{

    /// <summary>
    /// Built in Initialise from the server root and the current language; a language value of en
    /// would give the path news/News_en.php.
    /// </summary>
    private string _url;
    /// <summary>
    /// Stops a second request from starting while one is outstanding; both handlers clear it.
    /// </summary>
    private bool _isLoadingURL;
    /// <summary>
    /// Item data in the same order as the ListCollection entries, so RefreshListItems can rebind by
    /// index.
    /// </summary>
    private List<ListItemDataNewsClass> _dataList;

    protected override void Initialise()
    {
        // Set before base.Initialise, which copies _headerTitle into the header text.
        _headerTitle = lib.locale.Loc.T("News", "IDS_NEWS_HEADER");
        _url = ServerInterfaceClass.RootURL + "news/News_" + lib.locale.Loc.Language + ".php";
        base.Initialise();
    }

    private void UrlLoadSucceededHandler(object sender, System.EventArgs e)
    {
        _isLoadingURL = false;
        URLLoader loader = sender as URLLoader;
        if (loader != null && loader.www != null)
        {
            string result = loader.www.text.Replace("http:", "https:");
            result = result.Replace("<br />", "\n");

            // Singleline lets . match newlines so a div can span lines, and the lazy quantifiers
            // stop at the first </div>. Example: <div class=item>Hello\nworld</div> gives
            // Hello\nworld as one item.
            Regex r = new Regex("<div.*?>(.+?)</div>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            MatchCollection mc = r.Matches(result);

            // Each successful load starts a new data list and appends new list entries.
            _dataList = new List<ListItemDataNewsClass>();
            for (int i = 0, imax = mc.Count; i < imax; i++)
            {
                string data = mc[i].Groups[1].Value;
                data = data.Replace("\r", string.Empty);
                ListItemNewsItemClass obj;
                var itemData = new ListItemDataNewsClass(data);
                _dataList.Add(itemData);
                obj = PrefabInstantiator.Obj.MakeListItemNewsItem().GetComponent<ListItemNewsItemClass>();
                obj.transform.SetParent(ListCollection.transform, false);
                obj.Data = itemData;
                ListCollection.AddItem(obj, false, true);
            }
        }
    }

    private void UrlFailedToLoadHandler(object sender, System.EventArgs e)
    {
        _isLoadingURL = false;
        URLLoader loader = sender as URLLoader;
        if (loader != null)
        {
            loader.LoadFailedEvent -= UrlFailedToLoadHandler;
        }
        // The alert appears only while this screen is on top, so a failure after the user has left
        // shows nothing.
        if (GameController.Obj.screenNavigator.activeScreen == this)
        {
            AlertManager.ShowAlertOk(lib.locale.Loc.T("There is no connection to the Server at the moment. Please try again when you have a connection.", "IDS_SUPPORT_NO_CONNECTION_MESSAGE"),
                    lib.locale.Loc.T("Connection failed", "IDS_CONNECTION_FAILED"), AlertClass.Type.ALERT_INFO, BackToPreviousScreen);
        }
    }

    protected override IEnumerator RefreshListItems(float inDelayTime)
    {
        // Loads only when no load is running and the list is empty; while a load is still running
        // on an empty list, the refresh does nothing.
        if (!_isLoadingURL && ListCollection.Count == 0)
        {
            _isLoadingURL = true;
            var loader = URLLoader.Make();
            loader.LoadFailedEvent += UrlFailedToLoadHandler;
            loader.LoadSucceededEvent += UrlLoadSucceededHandler;
            loader.Load(_url);
        } else if (ListCollection.Count > 0)
        {
            // Rebinds each existing entry with its cached data, which needs one _dataList element
            // per entry.
            for (int i = ListCollection.Count - 1; i >= 0; i--)
            {
                ListCollection.ReplaceData(i, _dataList[i]);
                ListCollection.ShowItem(i);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Alert callback that removes this screen with an animated pop.
    /// </summary>
    private void BackToPreviousScreen()
    {
        GameController.Obj.screenNavigator.Pop(this);
    }

}
