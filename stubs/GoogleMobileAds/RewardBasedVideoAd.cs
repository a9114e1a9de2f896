// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): the rewarded video, never filled, so never rewarded.
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		private static RewardBasedVideoAd _instance;

		public static RewardBasedVideoAd Instance { get { return _instance ?? (_instance = new RewardBasedVideoAd()); } }

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public void LoadAd(AdRequest inRequest, string inAdUnitId)
		{
			OnAdFailedToLoad?.Invoke(this, AdFailedToLoadEventArgs.NoFill);
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}
	}
}
