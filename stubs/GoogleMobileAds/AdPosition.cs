// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): where a banner sits.
namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Bottom
	}
}
