// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): an ad request and its builder (there is no ad server to
// read the targeting); the ad network fills each request unless a test has left them unfilled.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		// For tests only: while set, the ad network fills no request (each load fails with "No fill").
		public static bool Unfilled;

		// Answers an ad's load as the ad network does: true when filled (the ad is loaded), after raising the ad's event.
		internal static bool Fill(object inAd, EventHandler<EventArgs> inOnLoaded, EventHandler<AdFailedToLoadEventArgs> inOnFailedToLoad)
		{
			if (Unfilled)
			{
				inOnFailedToLoad?.Invoke(inAd, AdFailedToLoadEventArgs.NoFill);
				return false;
			}
			inOnLoaded?.Invoke(inAd, EventArgs.Empty);
			return true;
		}

		public class Builder
		{
			public Builder AddKeyword(string inKeyword)
			{
				return this;
			}

			public Builder SetGender(Gender inGender)
			{
				return this;
			}

			public Builder TagForChildDirectedTreatment(bool inChildDirected)
			{
				return this;
			}

			public Builder AddExtra(string inKey, string inValue)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}
}
