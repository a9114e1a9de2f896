/*
 * Callback type reporting, as a float, how far a sprite dictionary build has got.
 */
namespace AssetBundles
{
	public delegate void ABBuildSpriteDictionaryEventHandler(float inProgress);
}
