// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): an interstitial. Its request fills (unless a test has
// left ads unfilled); shown, it opens and the player closes it, which uses it up.
using System;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		private bool _loaded;

		public InterstitialAd(string inAdUnitId)
		{
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public void LoadAd(AdRequest inRequest)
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
				OnAdClosed?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Destroy()
		{
			_loaded = false;
		}
	}
}
