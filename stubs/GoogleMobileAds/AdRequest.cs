// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): an ad request and its builder (there is no ad server to read the targeting).
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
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
