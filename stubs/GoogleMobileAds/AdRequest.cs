// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): an ad request and its builder.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		private AdRequest(Builder inBuilder)
		{
			Keywords = new List<string>(inBuilder.Keywords);
			Gender = inBuilder.Gender;
			TagForChildDirectedTreatment = inBuilder.ChildDirected;
			Extras = new Dictionary<string, string>(inBuilder.Extras);
		}

		public List<string> Keywords { get; }

		public Gender Gender { get; }

		public bool TagForChildDirectedTreatment { get; }

		public Dictionary<string, string> Extras { get; }

		public class Builder
		{
			internal readonly List<string> Keywords = new List<string>();
			internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();
			internal Gender Gender = Gender.Unknown;
			internal bool ChildDirected;

			public Builder AddKeyword(string inKeyword)
			{
				Keywords.Add(inKeyword);
				return this;
			}

			public Builder SetGender(Gender inGender)
			{
				Gender = inGender;
				return this;
			}

			public Builder TagForChildDirectedTreatment(bool inChildDirected)
			{
				ChildDirected = inChildDirected;
				return this;
			}

			public Builder AddExtra(string inKey, string inValue)
			{
				Extras[inKey] = inValue;
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest(this);
			}
		}
	}
}
