/*
 * Obj creates an empty host on first use when no scene instance exists. A host made that way has
 * an empty _prefabs list, so it can use only the asset bundle. A scene instance's Awake makes it
 * Obj, replacing any earlier one. Each public Make method passes one fixed name to Make. Make
 * looks for that name in _prefabs, then in the bundle if it is loaded. If neither has it, Make
 * returns a new empty object with that name. Callers therefore never get null, but a missing
 * prefab only shows up as an object without its parts.
 */
using AssetBundles;
using UnityEngine;

// Makes the game's objects from their prefabs: those set on _prefabs (by name), else those of the
// "zk2_prefabs" asset bundle. MakeKoi makes a copy of the prefab named "Koi", and so on.
public class PrefabInstantiator : MonoBehaviour
{
	private const string PREFABS_ASSET_BUNDLE = "zk2_prefabs";

	private static PrefabInstantiator _obj;

	/// <summary>
	/// Filled in the editor; null entries are skipped, and matches go by the prefab's exact name,
	/// case included.
	/// </summary>
	[SerializeField] private GameObject[] _prefabs = new GameObject[0];

	public static PrefabInstantiator Obj
	{
		get
		{
			if (_obj == null)
			{
				GameObject host = new GameObject("PrefabInstantiator");
				DontDestroyOnLoad(host);
				_obj = host.AddComponent<PrefabInstantiator>();
			}
			return _obj;
		}
	}

	private void Awake()
	{
		// Also runs inside AddComponent in Obj's getter, before Obj assigns _obj itself, so both
		// paths leave the same instance.
		_obj = this;
	}

	private GameObject Make(string inName)
	{
		GameObject prefab = System.Array.Find(_prefabs, p => p != null && p.name == inName);
		// The bundle is asked only once it is loaded, so an early call falls through to an empty
		// object instead of a bundle load.
		if (prefab == null && AssetBundleManager.IsAssetBundleLoaded(PREFABS_ASSET_BUNDLE))
		{
			prefab = AssetBundleManager.LoadAsset<GameObject>(PREFABS_ASSET_BUNDLE, inName, true);
		}
		if (prefab == null)
		{
			// Placeholder with the requested name, so callers can still tell what was asked for.
			return new GameObject(inName);
		}
		GameObject copy = Instantiate(prefab);
		// Instantiate names the copy "<name>(Clone)"; renaming restores the plain prefab name.
		copy.name = inName;
		return copy;
	}

	/// <summary>
	/// The energy pickups: each call makes a new copy, and the caller owns it and must destroy it.
	/// </summary>
	public GameObject MakeAgilityEnergy() => Make("AgilityEnergy");
	public GameObject MakeAscensionCutscene() => Make("AscensionCutscene");
	public GameObject MakeEggForScene() => Make("EggForScene");
	public GameObject MakeInfoPanel() => Make("InfoPanel");
	public GameObject MakeKoi() => Make("Koi");
	/// <summary>
	/// Rows for the game's scrolling lists; each is a separate prefab named as shown.
	/// </summary>
	public GameObject MakeListItemAccount() => Make("ListItemAccount");
	public GameObject MakeListItemAchievement() => Make("ListItemAchievement");
	public GameObject MakeListItemBoost() => Make("ListItemBoost");
	public GameObject MakeListItemCollectionColour() => Make("ListItemCollectionColour");
	public GameObject MakeListItemCollectionPattern() => Make("ListItemCollectionPattern");
	public GameObject MakeListItemDragonColour() => Make("ListItemDragonColour");
	public GameObject MakeListItemDragonPattern() => Make("ListItemDragonPattern");
	public GameObject MakeListItemFishSlot() => Make("ListItemFishSlot");
	public GameObject MakeListItemInboxItem() => Make("ListItemInboxItem");
	public GameObject MakeListItemNewsItem() => Make("ListItemNewsItem");
	public GameObject MakeListItemRandomCollectorsKoi() => Make("ListItemRandomCollectorsKoi");
	public GameObject MakeListItemRandomNormalKoi() => Make("ListItemRandomNormalKoi");
	public GameObject MakePearlSparkle() => Make("PearlSparkle");
	/// <summary>
	/// Prey prefabs. Numbered names such as PreyDart2 and PreyDart3 are separate prefabs looked up
	/// by their full names.
	/// </summary>
	public GameObject MakePreyAngel() => Make("PreyAngel");
	public GameObject MakePreyBoatman() => Make("PreyBoatman");
	public GameObject MakePreyDart() => Make("PreyDart");
	public GameObject MakePreyDart2() => Make("PreyDart2");
	public GameObject MakePreyDart3() => Make("PreyDart3");
	public GameObject MakePreyFroggy() => Make("PreyFroggy");
	public GameObject MakePreyGoldie() => Make("PreyGoldie");
	public GameObject MakePreyHalo() => Make("PreyHalo");
	public GameObject MakePreyJelly() => Make("PreyJelly");
	public GameObject MakePreyJelly2() => Make("PreyJelly2");
	public GameObject MakePreyLeaf() => Make("PreyLeaf");
	public GameObject MakePreyPuffer() => Make("PreyPuffer");
	public GameObject MakePreyRedPuffer() => Make("PreyRedPuffer");
	public GameObject MakePreyScarab() => Make("PreyScarab");
	public GameObject MakePreyShield() => Make("PreyShield");
	public GameObject MakePreySnowflake() => Make("PreySnowflake");
	public GameObject MakePreySticky() => Make("PreySticky");
	public GameObject MakePreyTadpole() => Make("PreyTadpole");
	public GameObject MakePreyTeleport() => Make("PreyTeleport");
	public GameObject MakePreyUpDownFish() => Make("PreyUpDownFish");
	public GameObject MakePreyWorm() => Make("PreyWorm");
	public GameObject MakePreyWorm2() => Make("PreyWorm2");
	public GameObject MakePreyWorm3() => Make("PreyWorm3");
	public GameObject MakeSpeedEnergy() => Make("SpeedEnergy");
	/// <summary>
	/// UI pieces; like the others, they come back unparented at the prefab's own position.
	/// </summary>
	public GameObject MakeUiImage() => Make("UiImage");
	public GameObject MakeUnlockGemUI() => Make("UnlockGemUI");
	public GameObject MakeUnlockPortalUI() => Make("UnlockPortalUI");
	public GameObject MakeUnlockPreyUI() => Make("UnlockPreyUI");
	public GameObject MakeYieldEgg() => Make("YieldEgg");
}
