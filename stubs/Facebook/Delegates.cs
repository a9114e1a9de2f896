// Stand-in for the Facebook SDK for Unity (Facebook.Unity): its callback delegates.
namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool inIsUnityShown);

	public delegate void FacebookDelegate<T>(T inResult) where T : IResult;
}
