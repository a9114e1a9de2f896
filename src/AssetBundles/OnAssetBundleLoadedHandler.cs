/*
 * Callback type that receives a loaded asset bundle and an error string.
 */
using UnityEngine;

namespace AssetBundles
{
	public delegate void OnAssetBundleLoadedHandler(AssetBundle inAssetBundle, string inError);
}
