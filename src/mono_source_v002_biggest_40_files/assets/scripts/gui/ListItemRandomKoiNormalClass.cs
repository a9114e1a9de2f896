using UnityEngine;
using UnityEngine.UI;
using lib;
using SimpleJSON;
using lib.locale;
using lib.torus;
using lib.torus.ui;
using lib.utils;
using lib.bluetooth;
using lib.iap;
using Facebook.Unity;
using AssetBundles;

using PopupMessage = PopupMessageClass.PopupMessage;
using Fish = FishClass.Fish;

public class ListItemRandomKoiNormalClass : ListItemRandomKoiBaseClass
{
}
