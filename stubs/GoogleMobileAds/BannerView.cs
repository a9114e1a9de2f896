// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): a banner; its request fills (unless a test has left ads
// unfilled), and it shows or hides with nothing to draw.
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
			AdRequest.Fill(this, OnAdLoaded, OnAdFailedToLoad);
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
