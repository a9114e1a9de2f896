/*
 * Static wrapper over Google Play Games for Unity. It signs the player in, raises static events
 * with a null sender on the outcome, and reports achievements and leaderboard scores through
 * Unity's Social API. Initialise activates the platform once and tries a silent sign-in if nobody
 * is authenticated. Connect sets a connecting flag around the asynchronous authenticate call and
 * runs an optional callback on success. ShowLeaderboard and ShowAchievements use that callback to
 * open their screens after a sign-in.
 */
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using UnityEngine;
using lib.utils;

public static class GameServicesClass
{
    /// <summary>
    /// Guards activation. PlayGamesPlatform.Activate makes Play Games the active Social platform,
    /// so the Social calls below go to it.
    /// </summary>
    private static bool _initialised = false;
    private static bool _connecting = false;
    
    public static event EventHandler ServiceConnectedEvent;
    public static event EventHandler ServiceDisconnectedEvent;
    public static event EventHandler ServiceConnectionFailedEvent;

    //Initialise and automatically sign in to play services
    public static void Initialise()
    {
        if (!_initialised)
        {
            _initialised = true;

            PlayGamesPlatform.Activate();
            PlayGamesPlatform.DebugLogEnabled = true;
            
            if (!Social.localUser.authenticated)
            {
                Connect(null, inSilent: true);
            }
        }
    }

    //inSilent = if true, only connect automatically if the user has logged in before
    public static void Connect(ServiceConnectedCallback inCallback = null, bool inSilent = false)
    {
        _connecting = true;

        PlayGamesPlatform.Instance.Authenticate(success =>
        {
            _connecting = false;

            if (success)
            {
                Common.OutputAppendText("Game Services Login Success", 64u);

                if (ServiceConnectedEvent != null)
                {
                    ServiceConnectedEvent(null, EventArgs.Empty);
                }
                
                if (inCallback != null)
                {
                    inCallback();
                }
            }
            else
            {
                Common.OutputAppendText("Game Services Login Failed", 64u);

                if (ServiceConnectionFailedEvent != null)
                {
                    ServiceConnectionFailedEvent(null, EventArgs.Empty);
                }		
            }
        }, inSilent);
    }
    
    /// <summary>
    /// Signs out, then raises the disconnected event. The connecting flag is left as it is.
    /// </summary>
    public static void Disconnect()
    {
        PlayGamesPlatform.Instance.SignOut();
        
        if (ServiceDisconnectedEvent != null)
        {
            ServiceDisconnectedEvent(null, EventArgs.Empty);
        }
    }

    //Check this for avaiable calls
    //https://github.com/playgameservices/play-games-plugin-for-unity/blob/master/current-build/PlayGamesPlatform.cs
    static public void UnlockAchievement(string inAchievementID)
    {
        // Creates an achievement at 100 percent and reports it. The outcome is only logged.
        IAchievement achievement = Social.CreateAchievement();
        achievement.id = inAchievementID;
        achievement.percentCompleted = 100;
        
        achievement.ReportProgress(result =>
                                   {
            if (result)
            {
                Common.OutputAppendText("Successfully submitted achievement " + inAchievementID, 64u);
            }
            else
            {
                Common.OutputAppendText("Failed to submit achievement " + inAchievementID, 64u);
            }
        }
                                   );
    }

    /// <summary>
    /// inProgress is a fraction: 0.4 is sent to Social.ReportProgress as 40 percent.
    /// </summary>
    static public void UpdateAchievementProgress(string inAchievementID, float inProgress)
    {
        Social.ReportProgress(inAchievementID, inProgress * 100f, result =>
                              {
            if (result)
            {
                Common.OutputAppendText("Successfully reported achievement progress " + inAchievementID, 64u);
            }
            else
            {
                Common.OutputAppendText("Failed to reported achievement progress " + inAchievementID, 64u);
            }
        }
                              );
    }

    /// <summary>
    /// Convert.ToInt64 rounds to the nearest whole number and sends halves to the even one, so 12.5
    /// becomes 12 and 13.5 becomes 14.
    /// </summary>
    static public void UpdateLeaderboardScore(string inLeaderboardID, float inLeaderboardScore)
    {
        Social.ReportScore(Convert.ToInt64(inLeaderboardScore), inLeaderboardID, success =>
                           {
            if (success)
            {
                Common.OutputAppendText("Successfully reported score " + inLeaderboardScore, 64u);
            }
            else
            {
                Common.OutputAppendText("Failed to reported score " + inLeaderboardScore, 64u);
            }
        }
                           );
    }
    
    /// <summary>
    /// Reflects Social.localUser of the active platform, so it reads false before Initialise
    /// activates Play Games.
    /// </summary>
    static public bool Authenticated { get { return Social.localUser.authenticated; } }

    static public bool Connecting { get { return _connecting; } }
    
    static public string Id { get { return PlayGamesPlatform.Instance.localUser.id; } }
    
   static public bool Initialised { get { return _initialised; } }
    
    /// <summary>
    /// When not signed in, it starts a non-silent sign-in, and the leaderboard UI opens only if
    /// that succeeds.
    /// </summary>
    static public void ShowLeaderboard()
    {
        if (Authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            Connect(Social.ShowLeaderboardUI);
        }
    }

    static public void ShowAchievements()
    {
        if (Authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            Connect(Social.ShowAchievementsUI);
        }
    }
}
