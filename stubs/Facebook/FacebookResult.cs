// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the one result kind this stand-in gives (cancelled or failed).
using System.Collections.Generic;

namespace Facebook.Unity
{
	internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public FacebookResult(string inError, bool inCancelled)
		{
			Error = inError;
			Cancelled = inCancelled;
			RawResult = inCancelled ? "{\"cancelled\":true}" : string.Empty;
			ResultDictionary = inCancelled ? new Dictionary<string, object> { { "cancelled", true } } : new Dictionary<string, object> { { "error", inError } };
		}

		public string Error { get; }

		public IDictionary<string, object> ResultDictionary { get; }

		public string RawResult { get; }

		public bool Cancelled { get; }
	}
}
