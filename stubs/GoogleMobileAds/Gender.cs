// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): the targeted gender of a request.
namespace GoogleMobileAds.Api
{
	public enum Gender
	{
		Unknown
	}
}
