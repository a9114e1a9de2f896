// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): a banner that is never filled.
using System;

namespace GoogleMobileAds.Api
{
	public class BannerView
	{
		public BannerView(string inAdUnitId, AdSize inSize, AdPosition inPosition)
		{
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public void LoadAd(AdRequest inRequest)
		{
			OnAdFailedToLoad?.Invoke(this, AdFailedToLoadEventArgs.NoFill);
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}

		public void Destroy()
		{
		}
	}
}
