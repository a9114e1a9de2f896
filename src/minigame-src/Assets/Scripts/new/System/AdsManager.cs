/*
 * Wraps GoogleMobileAdsManager behind a singleton. The first instance stores itself in _obj,
 * creates the wrapped manager and re-raises its ad events through its own public delegates, while
 * any later instance returns early with no wrapped manager. Reward video, banner and interstitial
 * calls pass straight through. A static flag records a video load failure that happened without
 * write-external-file permission for a reason other than no fill or network error, and a
 * successful load clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class AdsManager
{
	private GoogleMobileAdsManager _googleMobileAdsManager;
	
	//event proxy
	public System.EventHandler		OnVideoRewarded;
	public System.EventHandler		OnVideoLoaded;
	public VideoFailedToLoadHandler OnVideoFailedToLoad;
	public System.EventHandler		OnVideoOpening;
	public System.EventHandler		OnVideoClosed;
	public System.EventHandler		OnInterstitialAboutToOpen;
	public System.EventHandler		OnInterstitialClosed;
	public System.EventHandler		OnBannerLoaded;

	private static bool _videoAdsFailedPotentiallyCuzOfPermissions = false;

	public AdsManager(string inUserTag, Dictionary<string, object> inParameters)
	{
		// Later constructions stop here with no wrapped manager, and on such an instance only
		// FrameUpdate and ShowOrRequestInterstitial check for that.
		if( _obj != null )
		{
			return;
		}

		_obj = this;
		
		_googleMobileAdsManager = new GoogleMobileAdsManager( inUserTag, inParameters );
		// Load and failure go through named handlers because they also update the permission flag;
		// the lambdas below forward the other events unchanged.
		_googleMobileAdsManager.OnVideoLoaded += OnVideoAdLoadedHandler;
		_googleMobileAdsManager.OnVideoFailedToLoad += OnVideoFailedToLoadHandler;
		
		// Each lambda reads the public delegate only when the event fires, so handlers added to
		// this wrapper after construction still receive it.
		_googleMobileAdsManager.OnVideoRewarded += (o,e) =>
		{
			if( OnVideoRewarded != null )
			{
				OnVideoRewarded(o, e);
			}
		};
		_googleMobileAdsManager.OnVideoClosed += (o,e) =>
		{
			if( OnVideoClosed != null )
			{
				OnVideoClosed(o, e);
			}
		};
		_googleMobileAdsManager.OnInterstitialClosed += (o,e) =>
		{
			if( OnInterstitialClosed != null )
			{
				OnInterstitialClosed(o, e);
			}
		};
		_googleMobileAdsManager.OnInterstitialAboutToOpen += (o,e) =>
		{
			if( OnInterstitialAboutToOpen != null )
			{
				OnInterstitialAboutToOpen(o, e);
			}
		};
		_googleMobileAdsManager.OnBannerLoaded +=  (o,e) =>
		{
			if( OnBannerLoaded != null )
			{
				OnBannerLoaded(o, e);
			}
		};
	}
	
	public static AdsManager Obj
	{
		get { return _obj; }
	}
	
	public void FrameUpdate(bool inIsOnline)
	{
		if (_googleMobileAdsManager != null)
		{
			_googleMobileAdsManager.FrameUpdate(inIsOnline);
		}	
	}
	
	public void ForceLoadRewardVideo()
	{
		_googleMobileAdsManager.ForceLoadRewardVideo();
	}
	
	public bool RewardVideoAvailable()
	{
		return _googleMobileAdsManager.RewardVideoAvailable();
	}
	
	/// <summary>
	/// Raises OnVideoOpening before the video is shown; when no video is ready, it returns false
	/// and raises nothing.
	/// </summary>
	public bool TryShowRewardVideo()
	{
		if( RewardVideoAvailable() )
		{
			if( OnVideoOpening != null )
			{
				OnVideoOpening( this, EventArgs.Empty );
			}
			_googleMobileAdsManager.RewardVideoShow();
			return true;
		}
		return false;
	}
	
	private void OnVideoAdLoadedHandler(object o, EventArgs e)
	{
		_videoAdsFailedPotentiallyCuzOfPermissions = false;
		
		if ( OnVideoLoaded != null )
		{
			OnVideoLoaded(o, e);
		}
	}
	
	private void OnVideoFailedToLoadHandler(AdRequestError inError)
	{
		// NO_FILL and NETWORK_ERROR never set the flag, and once set it stays set until a later
		// successful load.
		if( inError != AdRequestError.NO_FILL && inError != AdRequestError.NETWORK_ERROR && !NoodlePermissionGranter.IsPermissionGranted (NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_FILE))
		{
			_videoAdsFailedPotentiallyCuzOfPermissions = true;
		}
		
		if ( OnVideoFailedToLoad != null )
		{
			OnVideoFailedToLoad(inError);
		}
	}

	public static bool DidVideoAdsFailPotentiallyCuzOfPermissions
	{
		get
		{
			return _videoAdsFailedPotentiallyCuzOfPermissions;
		}
	}
	
	// interstitial
	
	public void LoadBannerAndInterstitial()
	{
		_googleMobileAdsManager.LoadBannerAndInterstitial();
	}
	
	// Banners

	public void BannerLoadAd()
	{
		_googleMobileAdsManager.BannerLoadAd ();
	}
	
	public bool IsBannerAvailable()
	{
		return _googleMobileAdsManager.IsBannerAvailable ();
	}
	
	public void BannerShow()
	{
		_googleMobileAdsManager.BannerShow ();
	}
	
	public void BannerHide()
	{
		_googleMobileAdsManager.BannerHide ();
	}
	
	public void BannerDestroy()
	{
		_googleMobileAdsManager.BannerDestroy ();
	}
	
	public bool BannerFailedToLoad()
	{
		return _googleMobileAdsManager.BannerFailedToLoad ();
	}
	
	/// <summary>
	/// Returns true only when an interstitial was ready and shown; otherwise it requests one so a
	/// later call can show it, and returns false.
	/// </summary>
	public bool ShowOrRequestInterstitial()
	{
		bool showSuccess = false;
		if( _googleMobileAdsManager != null )
		{
			if( _googleMobileAdsManager.IsInterstitialAvailable() )
			{	
				showSuccess = true;
				_googleMobileAdsManager.ShowInterstitial();
			}
			else
			{
				_googleMobileAdsManager.RequestInterstitial();
			}
		}
		
		return showSuccess;
	}
	
	private static AdsManager _obj = null;
}
