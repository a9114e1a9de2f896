// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): the reward of a watched video.
using System;

namespace GoogleMobileAds.Api
{
	public class Reward : EventArgs
	{
	}
}
