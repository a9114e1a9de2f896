/*
 * Supplies the pond boundary's texture by loading the "DragonPondBoundary" asset from the
 * "zk2_dragonrealm" bundle.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

public class DragonPondBoundaryClass : PondBoundaryClass
{
    public DragonPondBoundaryClass()
    {

    }

    protected override Texture BoundaryTexture
    {
        get
        {
            // The asset loader is called on every read, because this getter keeps no field of its
            // own.
            return AssetBundleManager.LoadAsset<Texture>("zk2_dragonrealm", "DragonPondBoundary", false);
        }
    }
}
