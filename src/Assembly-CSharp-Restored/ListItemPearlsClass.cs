/*
 * Pearl shop row that either defers to the premium base item or, for the "incentivisedAds" type,
 * becomes a rewarded-video button. The video row subscribes to the ads manager's load, opening,
 * close, reward and load-failure events. Each event recomputes the button through
 * RefreshRewardVideoButton. Handlers are removed before subscribing and again in OnDestroy.
 * Tapping the button, which takes effect when its ripple ends, either plays a video or starts a
 * storage permission request.
 */
using UnityEngine;
using UnityEngine.UI;
using lib.locale;

public class ListItemPearlsClass : ListItemPremiumBaseClass
{
	private enum VideoStatus
	{
		READY_TO_WATCH,
		WAITING_FOR_VIDEO,
		MAX_VIDEOS_WATCHED,
		PERMISSIONS_REQUIRED
	}

	private RipplingButtonClass _ripplingButton;
	[SerializeField]
	private Image _videoAds;
	private bool _isRewardVideoItem;

	private VideoStatus CurrentVideoStatus
	{
		get
		{ 
			// The checks run in priority order, so the daily limit wins even when permission is
			// also missing. Permission is reported only after video loads have failed in a way
			// that suggests a permission problem.
			if (GameClass.Obj.HaveMaximumDailyRewardedAdsBeenShown)
				return VideoStatus.MAX_VIDEOS_WATCHED;
			if (AdsManager.DidVideoAdsFailPotentiallyCuzOfPermissions
				&& !NoodlePermissionGranter.IsPermissionGranted(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE))
				return VideoStatus.PERMISSIONS_REQUIRED;
			if (!AdsManager.Obj.RewardVideoAvailable())
				return VideoStatus.WAITING_FOR_VIDEO;
			
			return VideoStatus.READY_TO_WATCH;
		}
	}

	private RipplingButtonClass RipplingButton
	{
		get
		{ 
			// The rippling button component is fetched once and cached.
			if (_ripplingButton == null)
				_ripplingButton = GetComponent<RipplingButtonClass>();
			return _ripplingButton;
		}
	}

	private bool IsVideoButtonActive(VideoStatus inVideoStatus)
	{
		// The permission status keeps the button active, so a tap can ask for the permission.
		return inVideoStatus != VideoStatus.MAX_VIDEOS_WATCHED
			&& inVideoStatus != VideoStatus.WAITING_FOR_VIDEO;
	}

	protected override Sprite DefaultSprite()
	{
		return AssetBundles.AssetBundleManager.LoadSprite("zkassets", "pearls-smallHandful");
	}

	protected override void SetupListItemUsingType (ListItemDataPremiumClass inData)
	{
		if (inData.Type == "incentivisedAds") {
			_isRewardVideoItem = true;
			// Removing the handlers first keeps a repeated setup on the same row from subscribing
			// twice.
			RemoveRewardVideoHandlers();
			AdsManager.Obj.OnVideoLoaded += RewardVideoStateChangedHandler;
			AdsManager.Obj.OnVideoOpening += RewardVideoOpeningHandler;
			AdsManager.Obj.OnVideoClosed += RewardVideoStateChangedHandler;
			AdsManager.Obj.OnVideoRewarded += RewardVideoStateChangedHandler;

			RipplingButton.RippleEndEvent = OnRewardVideoListItemTriggered;

			_videoAds.gameObject.SetActive(true);
			_localPrice.gameObject.SetActive(false);
			_textLongDescription.gameObject.SetActive(false);
			_textName.text = Loc.T(
				"Earn Pearls",
				"IDS_INFO_PANEL_EARN_PEARLS");
			_textDescription.text = "(" + Loc.T(
				"Watch videos",
				"IDS_INFO_PANEL_EARN_PEARLS_DESCRIPTION") + ")";

			AdsManager.Obj.OnVideoFailedToLoad += RewardVideoFailedToLoadHandler;
		} else {
			base.SetupListItemUsingType (inData);
		}
	}

	private void RefreshRewardVideoButton(bool inForceToWait)
	{
		VideoStatus newStatus;
		// A forced wait shows "Waiting for video" and disables the button. It is used while a
		// video opens and right after permission is granted and a load is forced.
		if (inForceToWait) {
			newStatus = VideoStatus.WAITING_FOR_VIDEO;
		} else {
			newStatus = CurrentVideoStatus;
		}

		bool progressiveVideoGeneration = IsVideoButtonActive(newStatus);
		string videoStatusText;
		switch (newStatus) {
		case VideoStatus.READY_TO_WATCH:
			videoStatusText = string.Empty;
			break;
		case VideoStatus.WAITING_FOR_VIDEO:
			videoStatusText = Loc.T(
				"Waiting for video",
				"IDS_WAITING_FOR_VIDEO");
			break;
		case VideoStatus.MAX_VIDEOS_WATCHED:
			videoStatusText = Loc.T(
				"Maximum videos watched today",
				"IDS_MAX_REWARD_ADS_WATCHED");
			break;
		case VideoStatus.PERMISSIONS_REQUIRED:
			videoStatusText = Loc.T(
				"Permission Required",
				"IDS_PERMS_REQUIRED");
			break;
		default:
			videoStatusText = string.Empty;
			break;
		}

		RipplingButton.interactable = progressiveVideoGeneration;
		IsEnabled = progressiveVideoGeneration;

		// The status text shows when the button is inactive or permission is required. In the
		// ready state it is hidden.
		_longPriceOrVideoStatusText.gameObject.SetActive(!progressiveVideoGeneration
		                                                 || newStatus == VideoStatus.PERMISSIONS_REQUIRED);
		_longPriceOrVideoStatusText.text = videoStatusText;
	}

	private void OnRewardVideoListItemTriggered()
	{
		bool forceToWaitAnimation = false;

		if (CurrentVideoStatus == VideoStatus.READY_TO_WATCH) {
			// The row switches to the waiting state at once while the video is shown.
			forceToWaitAnimation = true;
			AdsManager.Obj.TryShowRewardVideo();
		}
		else if (!NoodlePermissionGranter.IsPermissionGranted(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE)) {
			// The callback clears itself on first use. Granting permission puts the row into the
			// waiting state and forces a video load, while a refusal leaves it unchanged.
			NoodlePermissionGranter.PermissionRequestCallback = delegate(bool inPermissionChoice) {
				NoodlePermissionGranter.PermissionRequestCallback = null;
				if (inPermissionChoice) {
					RefreshRewardVideoButton(true);
					AdsManager.Obj.ForceLoadRewardVideo();
				}
			};
			AlertManager.ShowAlertOk(Loc.T(
				"Zen Koi 2 gives away free pearls when you watch video ads. On some devices, those ads need to be stored temporarily on the external memory card. For that to work, please allow Zen Koi permission to 'access photos, media and files'.",
				"IDS_PERMS_ALLOW_WRITE_EX_STORE"),
				Loc.T(
				"Permission Required",
				"IDS_PERMS_REQUIRED"),
				AlertClass.Type.ALERT_INFO, delegate {
					// The OK button of the explanation alert is what actually asks the platform
					// for permission.
					NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE);
				}, null, false);
		}

		// The button is refreshed on every tap. Only the ready path forces the waiting state here.
		RefreshRewardVideoButton(forceToWaitAnimation);
	}

	private void RewardVideoFailedToLoadHandler(AdRequestError inError)
	{
		RefreshRewardVideoButton(false);
	}

	private void RewardVideoStateChangedHandler(object inSender, System.EventArgs inArgs)
	{
		RefreshRewardVideoButton(false);
	}

	private void RewardVideoOpeningHandler(object inSender, System.EventArgs inArgs)
	{
		RefreshRewardVideoButton(true);
	}

	private void RemoveRewardVideoHandlers()
	{
		AdsManager.Obj.OnVideoLoaded -= RewardVideoStateChangedHandler;
		AdsManager.Obj.OnVideoOpening -= RewardVideoOpeningHandler;
		AdsManager.Obj.OnVideoClosed -= RewardVideoStateChangedHandler;
		AdsManager.Obj.OnVideoRewarded -= RewardVideoStateChangedHandler;
		AdsManager.Obj.OnVideoFailedToLoad -= RewardVideoFailedToLoadHandler;
	}

	private void OnDestroy()
	{
		if (_isRewardVideoItem)
			RemoveRewardVideoHandlers();
	}

	public override void FadeIn()
	{
		if (_isRewardVideoItem) {
			// Video rows skip the base fade-in. They make the row interactable, refresh the
			// status, and start AdvanceTime again only when a timer coroutine already exists.
			GetComponent<CanvasGroup>().interactable = true;
			RefreshRewardVideoButton(false);
			if (_timerCoroutine != null) {
				StartCoroutine(_timerCoroutine = AdvanceTime());
			}
		}
		else {
			base.FadeIn();
		}
	}
}
