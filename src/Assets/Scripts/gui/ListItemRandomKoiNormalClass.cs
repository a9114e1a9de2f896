/*
 * Koi pattern shop entry that uses the base koi layout unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using lib;
using SimpleJSON;
using lib.locale;
using lib.utils;
using Facebook.Unity;
using AssetBundles;

using Fish = FishClass.Fish;

public class ListItemRandomKoiNormalClass : ListItemRandomKoiBaseClass
{
}
