// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the answer to a call, as its raw JSON and its top-level entries.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Facebook.Unity
{
	internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public FacebookResult(string inError, bool inCancelled, JsonObject inAnswer = null)
		{
			Error = inError;
			Cancelled = inCancelled;
			JsonObject answer = inAnswer ?? (inCancelled ? new JsonObject { ["cancelled"] = true } : new JsonObject { ["error"] = inError });
			RawResult = inError == null ? answer.ToJsonString() : string.Empty;
			// Values stay JsonNode, unlike the SDK's plain parsed values.
			ResultDictionary = answer.ToDictionary(p => p.Key, p => (object)p.Value);
		}

		public string Error { get; }

		public IDictionary<string, object> ResultDictionary { get; }

		public string RawResult { get; }

		public bool Cancelled { get; }
	}
}
