// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): the rewarded video. Its request fills (unless a test has
// left ads unfilled); shown, it opens, starts, plays to its end (the reward) and the player closes it, which uses it up.
// The game's handlers take these events on the next frame, as they take the SDK's.
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		private static RewardBasedVideoAd _instance;
		private bool _loaded;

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
			_loaded = AdRequest.Fill(this, OnAdLoaded, OnAdFailedToLoad);
		}

		public bool IsLoaded()
		{
			return _loaded;
		}

		public void Show()
		{
			if (_loaded)
			{
				_loaded = false;
				OnAdOpening?.Invoke(this, EventArgs.Empty);
				OnAdStarted?.Invoke(this, EventArgs.Empty);
				OnAdRewarded?.Invoke(this, new Reward());
				OnAdClosed?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
