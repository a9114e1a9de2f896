// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the answers to its calls.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	/// <summary>
	/// No AccessToken here, unlike the SDK's ILoginResult.
	/// </summary>
	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}
}
