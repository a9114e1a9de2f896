/*
 * Wraps one Google Mobile Ads banner, one interstitial and the rewarded video ad, and turns their
 * SDK callbacks into this class's public events. Reward video and interstitial-close callbacks
 * only set flags. FrameUpdate, which the owner must call every frame, raises the matching events
 * and clears the flags; it also reloads the reward video on a timer while online.
 * LoadBannerAndInterstitial creates the banner and interstitial and must run before any banner
 * show or hide call. A closed interstitial loads its replacement right away.
 */
using System.Collections.Generic;
using UnityEngine;

using GoogleMobileAds;
using GoogleMobileAds.Api;


public class GoogleMobileAdsManager {
	/// <summary>
	/// Seconds from opening a reward video until the next automatic load. It is 180 unless the
	/// parameters supply a value, which must be a boxed float for the unboxing cast to succeed.
	/// </summary>
	float _rewardedVideoInterval;
	private const float REWARD_VIDEO_FAILED_INTERVAL = 30;

	public System.EventHandler OnVideoRewarded;
	public System.EventHandler OnVideoLoaded;

	private const string ERROR_CODE_INTERNAL_ERROR = "Internal error";
	private const string ERROR_CODE_INVALID_REQUEST = "Invalid request";
	private const string ERROR_CODE_NETWORK_ERROR = "Network Error";
	private const string ERROR_CODE_NO_FILL = "No fill";
	public VideoFailedToLoadHandler OnVideoFailedToLoad;
	public System.EventHandler OnVideoOpening;
	public System.EventHandler OnVideoClosed;
	public System.EventHandler OnInterstitialAboutToOpen;
	public System.EventHandler OnInterstitialClosed;
	public System.EventHandler OnBannerLoaded;

	private BannerView _bannerView;
	private InterstitialAd _interstitial;
	private RewardBasedVideoAd _rewardVideo;

	private string _bannerUnitId;
	private string _interstitialUnitId;
	private string _rewardVideoUnitId;
	/// <summary>
	/// Time.time after which FrameUpdate may load a reward video. It starts at 0, so the first
	/// online frame loads one.
	/// </summary>
	private float _nextRewardVideoLoadTime;
	private bool _failedToLoadAd = false;
	private bool _bannerAvailable = false;
	private bool _videoViewRewarded = false;
	private bool _justOpenedRewardVideo = false;
	private bool _justLoadedRewardVideo = false;
	private AdRequestError _videoFailedError;
	private bool _justFailedToLoadRewardVideo = false;
	private bool _justClosededRewardVideo = false;
	private bool _justClosedInterstitial = false;

	/// <summary>
	/// Loading blocks new loads and Loaded makes RewardVideoAvailable true. Both the failure
	/// handler and the close handler return the state to Idle.
	/// </summary>
	enum RewardVideoStatus {
		Idle,
		Loading,
		Loaded
	}
	private RewardVideoStatus _rewardVideoState;
	private string _adsExtraUserTag;

	public GoogleMobileAdsManager(string inUserTag, Dictionary<string, object> inParameters) {
		_adsExtraUserTag = inUserTag;
		_rewardedVideoInterval = 180f;
		if (inParameters.ContainsKey("rewardedVideoInterval")) {
			_rewardedVideoInterval = (float) inParameters["rewardedVideoInterval"];
		}
		_bannerUnitId = "ca-app-pub-0000000000000000/1111111111";
		_interstitialUnitId = "ca-app-pub-0000000000000000/2222222222";
		// A missing Android unit ID is reported through GameClass.HandleError, and a built-in ID
		// is used instead.
		if (inParameters.ContainsKey("AdMobRewardVideoUnitIdAndroid")) {
			_rewardVideoUnitId = (string)inParameters["AdMobRewardVideoUnitIdAndroid"];
		} else {
			GameClass.HandleError("inParameters key: \"AdMobRewardVideoUnitIdAndroid\" not found. Defaulting to live Android Ad unit ID.");
			_rewardVideoUnitId = "ca-app-pub-0000000000000000/3333333333";
		}

		// All seven reward video callbacks are attached here, so handlers exist before the first
		// load from FrameUpdate.
		_rewardVideo = RewardBasedVideoAd.Instance;
		// Called when an ad request has successfully loaded.
		_rewardVideo.OnAdLoaded += HandleRewardVideoLoaded;
		// Called when an ad request failed to load.
		_rewardVideo.OnAdFailedToLoad += HandleRewardVideoFailedToLoad;
		// Called when an ad is shown.
		_rewardVideo.OnAdOpening += HandleRewardVideoOpened;
		// Called when the ad begins playing.
		_rewardVideo.OnAdStarted += HandleRewardVideoStarted;
		// Called when the user should be rewarded for watching a video.
		_rewardVideo.OnAdRewarded += HandleRewardVideoRewarded;
		// Called when the ad is closed.
		_rewardVideo.OnAdClosed += HandleRewardVideoClosed;
		// Called when the ad click caused the user to leave the application.
		_rewardVideo.OnAdLeavingApplication += HandleRewardVideoLeftApplication;
	}
	/// <summary>
	/// Every request built here carries the user tag as the "userId" extra. Callers in this class
	/// pass an empty keyword.
	/// </summary>
	private AdRequest createAdRequest(bool inIncludeTestDevices = true, Gender inGender = Gender.Unknown, bool inForChild = false, string inKeyword = "") {
		AdRequest.Builder bld = new AdRequest.Builder();
		bld.AddKeyword(inKeyword).SetGender(inGender).TagForChildDirectedTreatment(inForChild).AddExtra("userId", _adsExtraUserTag);
		return bld.Build();
	}
	public void LoadBannerAndInterstitial() {
		RequestBanner(AdPosition.Bottom);
		// The banner is hidden right after the request, so it stays off screen until BannerShow is
		// called.
		BannerHide();
		RequestInterstitial();
	}

	//FOR GENERAL USE
	public void FrameUpdate(bool inIsOnline) {
		if (_videoViewRewarded == true) {
			if (OnVideoRewarded != null) {
				OnVideoRewarded(this, System.EventArgs.Empty);
			}
			_videoViewRewarded = false;
		}
		if (_justLoadedRewardVideo == true) {
			if (OnVideoLoaded != null) {
				OnVideoLoaded(this, System.EventArgs.Empty);
			}
			_justLoadedRewardVideo = false;
		}
		if (_justFailedToLoadRewardVideo == true) {
			if (OnVideoFailedToLoad != null) {
				OnVideoFailedToLoad(_videoFailedError);
			}
			_justFailedToLoadRewardVideo = false;
		}
		if (_justOpenedRewardVideo == true) {
			// Opening pushes the next automatic load a full interval ahead and skips the load
			// check this frame.
			_nextRewardVideoLoadTime = Time.time + _rewardedVideoInterval;
			if (OnVideoOpening != null) {
				OnVideoOpening(this, System.EventArgs.Empty);
			}
			_justOpenedRewardVideo = false;
		} else if ((inIsOnline == true) && (Time.time > _nextRewardVideoLoadTime) && (_rewardVideoState == RewardVideoStatus.Idle)) {
			LoadRewardVideo();
		}
		if (_justClosededRewardVideo == true) {
			_justClosededRewardVideo = false;
			if (OnVideoClosed != null) {
				OnVideoClosed(this, System.EventArgs.Empty);
			}
		}
		if (_justClosedInterstitial == true) {
			_justClosedInterstitial = false;
			if (OnInterstitialClosed != null) {
				OnInterstitialClosed(this, System.EventArgs.Empty);
			}
		}
	}

	private void RequestBanner(AdPosition inPos = AdPosition.Bottom) {
		// The view and its handlers are made once and reused. A later call only reloads when no
		// banner has loaded yet.
		if (this._bannerView == null) {
			this._bannerView = new BannerView(this._bannerUnitId, AdSize.SmartBanner, inPos);
			this._bannerView.OnAdLoaded += HandleBannerAdLoaded;
			this._bannerView.OnAdFailedToLoad += HandleBannerAdFailedToLoad;
			this._bannerView.OnAdLoaded += HandleBannerAdOpened;
			this._bannerView.OnAdClosed += HandleBannerAdClosed;
			this._bannerView.OnAdLeavingApplication += HandleBannerAdLeftApplication;
		}
		if (this._bannerAvailable == false) {
			BannerLoadAd();
		}
	}

	/// <summary>
	/// Both flags are cleared before loading, so IsBannerAvailable and BannerFailedToLoad report
	/// false until a banner callback arrives.
	/// </summary>
	public void BannerLoadAd() {
		this._bannerAvailable = false;
		this._failedToLoadAd = false;
		this._bannerView.LoadAd(createAdRequest(true, Gender.Unknown, false, string.Empty));
	}
	public void BannerShow() {
		this._bannerView.Show();
	}
	public void BannerHide() {
		this._bannerView.Hide();
	}
	public void BannerDestroy() {
		if (this._bannerView != null) {
			this._bannerView.Destroy();
		}
	}
	public bool IsBannerAvailable() {
		return this._bannerAvailable;
	}
	public bool BannerFailedToLoad() {
		return this._failedToLoadAd;
	}

	public void RequestInterstitial() {
		// The old interstitial is destroyed before a new one is built and loaded, so only one
		// exists at a time.
		if (_interstitial != null) {
			_interstitial.Destroy();
			_interstitial = null;
		}
		this._interstitial = new InterstitialAd(this._interstitialUnitId);
		this._interstitial.OnAdLoaded += this.HandleInterstitialLoaded;
		this._interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
		this._interstitial.OnAdOpening += HandleInterstitialOpened;
		this._interstitial.OnAdClosed += HandleInterstitialClosed;
		this._interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;
		this._interstitial.LoadAd(createAdRequest(true, Gender.Unknown, false, string.Empty));
	}
	public void ShowInterstitial() {
		// OnInterstitialAboutToOpen is raised only when an ad is loaded, and just before it is
		// shown.
		if (IsInterstitialAvailable() == true) {
			if (OnInterstitialAboutToOpen != null) {
				OnInterstitialAboutToOpen(this, System.EventArgs.Empty);
			}
			this._interstitial.Show();
		}
	}
	public bool IsInterstitialAvailable() {
		return ((this._interstitial != null) && (this._interstitial.IsLoaded() == true));
	}

	public void ForceLoadRewardVideo() {
		if (_rewardVideoState == RewardVideoStatus.Idle) {
			LoadRewardVideo();
		}
	}
	/// <summary>
	/// The error is reset to UNKNOWN and the state set to Loading before the request. A second load
	/// cannot start until a callback returns the state to Idle.
	/// </summary>
	private void LoadRewardVideo() {
		_videoFailedError = AdRequestError.UNKNOWN;
		_rewardVideoState = RewardVideoStatus.Loading;
		_rewardVideo.LoadAd(createAdRequest(false, Gender.Unknown, false, string.Empty), _rewardVideoUnitId);
	}
	/// <summary>
	/// Checks the SDK's own loaded flag rather than _rewardVideoState.
	/// </summary>
	public void RewardVideoShow() {
		if (_rewardVideo.IsLoaded()) {
			_rewardVideo.Show();
		}
	}
	public bool RewardVideoAvailable() {
		return _rewardVideoState == RewardVideoStatus.Loaded;
	}

	public RewardBasedVideoAd RewardVideo {
		get {return _rewardVideo;}
	}


	//EVENT HANDLERS
	public void HandleBannerAdLoaded(object sender, System.EventArgs args) {
		_bannerAvailable = true;
		this._failedToLoadAd = false;
		if (OnBannerLoaded != null) {
			OnBannerLoaded(this, null);
		}
	}
	public void HandleBannerAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
		this._failedToLoadAd = true;
	}
	public void HandleBannerAdOpened(object sender, System.EventArgs args) {
	}
	public void HandleBannerAdClosed(object sender, System.EventArgs args) {
	}
	public void HandleBannerAdLeftApplication(object sender, System.EventArgs args) {
	}
	public void HandleInterstitialLoaded(object sender, System.EventArgs args) {
	}
	public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
	}
	public void HandleInterstitialOpened(object sender, System.EventArgs args) {
	}
	/// <summary>
	/// Sets the flag for FrameUpdate and at once requests the next interstitial.
	/// </summary>
	public void HandleInterstitialClosed(object sender, System.EventArgs args) {
		_justClosedInterstitial = true;
		RequestInterstitial();
	}
	public void HandleInterstitialLeftApplication(object sender, System.EventArgs args) {
	}

	public void HandleRewardVideoLoaded(object sender, System.EventArgs args) {
		_rewardVideoState = RewardVideoStatus.Loaded;
		_justLoadedRewardVideo = true;
	}
	public void HandleRewardVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
		// The delay is added to the stored time, not to the current time. If the stored time is 0
		// and a failure comes at Time.time 100, the result is 30, already past, so the next online
		// frame loads again. The delay only holds when the stored time is ahead.
		_nextRewardVideoLoadTime += REWARD_VIDEO_FAILED_INTERVAL;
		_rewardVideoState = RewardVideoStatus.Idle;
		_justFailedToLoadRewardVideo = true;
		_videoFailedError = AdRequestError.UNKNOWN;
		if (args != null) {
			string m = args.Message;
			if (string.IsNullOrEmpty(m) == false) {
				// The SDK message is matched by substring in this order. A message matching none,
				// or a null or empty one, leaves UNKNOWN.
				if (m.Contains(ERROR_CODE_INTERNAL_ERROR) == true) {
					_videoFailedError = AdRequestError.INTERNAL_ERROR;
				} else if (m.Contains(ERROR_CODE_INVALID_REQUEST) == true) {
					_videoFailedError = AdRequestError.INVALID_REQUEST;
				} else if (m.Contains(ERROR_CODE_NETWORK_ERROR) == true) {
					_videoFailedError = AdRequestError.NETWORK_ERROR;
				} else if (m.Contains(ERROR_CODE_NO_FILL) == true) {
					_videoFailedError = AdRequestError.NO_FILL;
				}
			}
		}
	}
	public void HandleRewardVideoOpened(object sender, System.EventArgs args) {
		_justOpenedRewardVideo = true;
	}
	public void HandleRewardVideoStarted(object sender, System.EventArgs args) {
	}
	/// <summary>
	/// Returning to Idle lets FrameUpdate load the next video once the interval set on opening has
	/// passed.
	/// </summary>
	public void HandleRewardVideoClosed(object sender, System.EventArgs args) {
		_rewardVideoState = RewardVideoStatus.Idle;
		_justClosededRewardVideo = true;
	}
	/// <summary>
	/// Only sets a flag; OnVideoRewarded is raised on the next FrameUpdate.
	/// </summary>
	public void HandleRewardVideoRewarded(object sender, Reward args) {
		_videoViewRewarded = true;
	}
	public void HandleRewardVideoLeftApplication(object sender, System.EventArgs args) {
	}
}
