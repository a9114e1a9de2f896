// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): banner sizes.
namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}
}
