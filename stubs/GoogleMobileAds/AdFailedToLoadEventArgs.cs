// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): why an ad did not load.
using System;

namespace GoogleMobileAds.Api
{
	public class AdFailedToLoadEventArgs : EventArgs
	{
		// The answer to a request the ad network does not fill.
		internal static readonly AdFailedToLoadEventArgs NoFill = new AdFailedToLoadEventArgs { Message = "No fill" };

		public string Message { get; set; }
	}
}
