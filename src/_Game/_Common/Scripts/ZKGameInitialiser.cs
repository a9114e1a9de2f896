/*
 * Drives startup loading in two branches that meet at the main scene. InitialiseGame starts a
 * coroutine that loads the client asset bundles, builds the sprite dictionary, sets up audio and
 * constructs GameClass. LoadServerAssetBundles requests device-specific server bundles and counts
 * their callbacks. Two static flags record which branch has finished; on finishing, each branch
 * starts the additive main-scene load if the other flag is already set. That load raises
 * OnMainSceneLoadedWithClientAndServerABs and destroys the helper object. Coroutines run on a
 * lazily created object that persists across scenes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using lib.utils;

public class ZKGameInitialiser : MonoBehaviour
{
	public static LoadingScreenEventHandler ScreenLoadingEvent;
	public static event System.EventHandler OnMainSceneLoadedWithClientAndServerABs;

	private const int INTERNAL_WIDTH = 570;
	private const int INTERNAL_HEIGHT = 760;

	private static readonly List<string> CLIENT_NONVARIANT_AB_NAMES = new List<string>()
	{
		"zkalertprefabs",
		"zk2_prefabs"
	};

	private static readonly List<string> STANDARD_VARIANT_AB_NAMES = new List<string>()
	{
		"zkascension",
		"zkpond",
		"zkassets",
		"zk2_dragonrealm"
	};

	private const string MAIN_SCENE_AB_NAME = "mainscene";
	public const string MAIN_SCENE_NAME = "main";

	// Key is asset bundle name, value is a boolean - true if we should use the bundle's variant, false if we want the variant to be null.
	private static readonly Dictionary<string, bool> SERVER_VARIANT_AB_NAMES = new Dictionary<string, bool>
	{
		{ "zk2_server_shop", true },
		{ "zk2_server_skins", true },
		{ "zk2_server_decorations", true }
	};
	/// <summary>
	/// Empty here, so every requested server bundle comes from SERVER_VARIANT_AB_NAMES.
	/// </summary>
	private static readonly Dictionary<string, bool> SERVER_NONVARIANT_AB_NAMES = new Dictionary<string, bool>
	{
		// Reserved for assets that aren't device-specific.
	};

	/// <summary>
	/// Counts server bundles that loaded or failed without being fatal; it is checked against
	/// SERVER_VARIANT_AB_NAMES.Count, which is three.
	/// </summary>
	private static int _numCompletedServerAssetBundles = 0;
	private static bool _finishedLoadingLocalClientAssets = false;
	private static bool _finishedLoadingServerAssets = false;

	private static ZKGameInitialiser _objForGetterOnly;
	private static ZKGameInitialiser Obj
	{
		get
		{
			if (_objForGetterOnly == null)
			{
				// Created on first use and kept across scene loads; LoadMainScene destroys it, and
				// OnDestroy clears this reference so the next access makes a fresh one.
				_objForGetterOnly = new GameObject("ZKGameInitialiser").AddComponent<ZKGameInitialiser>();
				DontDestroyOnLoad(_objForGetterOnly);
			}
				
			return _objForGetterOnly;
		}
	}

	public static void InitialiseGame()
	{
		OfflineLoc.Initialise();

		DeviceDetailsClass.Make(INTERNAL_WIDTH, INTERNAL_HEIGHT);

		Common.OutputAppendText("cSTEP 1", 134217728u);
		GameClass.CurrentCStep = 1;

		PlatformInterfaceClass.Initialise();

		// The coroutine runs on Obj, so this first access creates the host object.
		Obj.StartCoroutine(Obj.LoadLocalClientAssets());
	}

	public static void LoadServerAssetBundles()
	{
		// Copies the non-variant table, then adds each variant bundle with the device scale string
		// after a dot, so zk2_server_shop becomes zk2_server_shop.<scale string>.
		Dictionary<string, bool> serverAssetBundlesToLoadInfo = new Dictionary<string, bool>(SERVER_NONVARIANT_AB_NAMES);
		foreach (KeyValuePair<string, bool> kvp in SERVER_VARIANT_AB_NAMES)
		{
			serverAssetBundlesToLoadInfo.Add(kvp.Key + "." + DeviceDetailsClass.Obj.ContentScaleFactorAsString, kvp.Value);
		}

		foreach (KeyValuePair<string, bool> kvp in serverAssetBundlesToLoadInfo)
		{
			string bundleName = kvp.Key;
			bool useFixedVariant = kvp.Value;

			AssetBundleManager.LoadServerAssetBundle(bundleName, (useFixedVariant ? -1 : 2), Obj.OnServerAssetBundleLoadedHandler);
		}
	}
	private void OnServerAssetBundleLoadedHandler(string inFilename, AssetBundle inAssetBundle, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
	{
		bool continueLoading = true;

		// The block runs only when ProcessServerFileLoadResult does not return true.
		if (true != GameClass.ProcessServerFileLoadResult(inOutcome, inMsg))
		{
			string bundleNameWithoutVariant = inFilename;
			{
				// Cuts the name at its first dot to drop the scale suffix, turning
				// zk2_server_shop.<scale string> back into zk2_server_shop for the lookup below.
				int dotPos = inFilename.IndexOf('.');

				if (dotPos > 0)
				{
					bundleNameWithoutVariant = Common.SafeSubstring(bundleNameWithoutVariant, 0, dotPos);
				}
			}

			bool isVariant = false;

			// Only bundles listed with true stop loading on failure; any other failed bundle still
			// counts as completed.
			if (SERVER_VARIANT_AB_NAMES.TryGetValue(bundleNameWithoutVariant, out isVariant) == true && isVariant == true)
			{
				continueLoading = false;
				GameClass.HandleError("Loading of " + inFilename + " failed. Error: " + inMsg);
			}
		}

		if (continueLoading == true)
		{
			_numCompletedServerAssetBundles++;

			if (ScreenLoadingEvent != null)
			{
				// Progress is capped at 0.99 until the last bundle: 2 of 3 gives 2/3 * 0.99 =
				// 0.66, and exactly 1 only at 3 of 3.
				float progress = (_numCompletedServerAssetBundles == SERVER_VARIANT_AB_NAMES.Count) ? 1f : ((float)_numCompletedServerAssetBundles / (float)SERVER_VARIANT_AB_NAMES.Count) * 0.99f;
				ScreenLoadingEvent(LoadingPhase.LOADING_SERVER_ASSETS, progress);
			}

			// A fatal failure is never counted, so after one, this branch never sets its flag.
			if (_numCompletedServerAssetBundles == SERVER_VARIANT_AB_NAMES.Count)
			{
				_finishedLoadingServerAssets = true;

				if (_finishedLoadingLocalClientAssets == true)
				{
					Obj.StartCoroutine(LoadMainScene());
				}
			}
		}
	}

	IEnumerator LoadLocalClientAssets()
	{
		string activeVariant = DeviceDetailsClass.Obj.ContentScaleFactorAsString;

		// 1 - Load client asset bundles that index which server assets to load
		yield return AssetBundleManager.Initialise(GameClass.HandleError);

		Dictionary<string, string> abNamesToLoad = new Dictionary<string, string>();
		// Non-variant bundles map to a null variant and the others to the device's scale string;
		// all are loaded in one batch.
		for (int i = CLIENT_NONVARIANT_AB_NAMES.Count - 1; i >= 0; i--)
		{
			abNamesToLoad.Add(CLIENT_NONVARIANT_AB_NAMES[i], null);
		}
		for (int i = STANDARD_VARIANT_AB_NAMES.Count - 1; i >= 0; i--)
		{
			abNamesToLoad.Add(STANDARD_VARIANT_AB_NAMES[i], activeVariant);
		}

		yield return AssetBundleManager.LoadMultipleAssetBundles(abNamesToLoad);

		// 2 - Build sprite dictionary
		yield return AssetBundleManager.LoadAssetBundle(MAIN_SCENE_AB_NAME);
		// The handler is attached only while the dictionary is being built, forwarding its
		// progress to the loading screen.
		AssetBundleManager.BuildSpriteDictionaryEvent += BuildSpriteDictionaryHandler;

		// Repeats the build coroutine until AssetBundleManager reports it finished.
		while (AssetBundleManager.FinishedBuildingSpriteDictionary == false)
		{
			yield return AssetBundleManager.BuildSpriteDictionaryFromBundle("zkassets");	// We want to build the sprite dictionary from the normal resolution zkassets version
		}

		AssetBundleManager.BuildSpriteDictionaryEvent -= BuildSpriteDictionaryHandler;

		_finishedLoadingLocalClientAssets = true;

		AudioClass.InitialiseAudio(GameClass.HandleError);

		if (ScreenLoadingEvent != null)
		{
			ScreenLoadingEvent(LoadingPhase.LOADING_AUDIO, 1f);
			// Yields a frame only when someone is listening, so the loading screen can show the
			// audio phase.
			yield return null;
		}

		new GameClass();	// Fully construct the game now.

		if (_finishedLoadingServerAssets == true)
		{
			yield return LoadMainScene();
		}
	}

	IEnumerator LoadMainScene()
	{
		{
			AsyncOperation loadMainSceneAsync = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(MAIN_SCENE_NAME, UnityEngine.SceneManagement.LoadSceneMode.Additive);

			// Progress is scaled by 0.99 each frame, so the bar reaches 1 only after isDone.
			while (loadMainSceneAsync.isDone == false)
			{
				if (ScreenLoadingEvent != null)
				{
					ScreenLoadingEvent(LoadingPhase.LOAD_MAIN_SCENE, Mathf.Clamp01(loadMainSceneAsync.progress * 0.99f));
				}

				yield return null;
			}
		}

		if (ScreenLoadingEvent != null)
		{
			ScreenLoadingEvent(LoadingPhase.LOAD_MAIN_SCENE, 1f);
		}

		if (OnMainSceneLoadedWithClientAndServerABs != null)
		{
			// Raised with the initialiser as sender, just before its object is destroyed.
			OnMainSceneLoadedWithClientAndServerABs(this, System.EventArgs.Empty);
		}

		Destroy(gameObject);
	}

	private static void BuildSpriteDictionaryHandler(float inProgress)
	{
		if (ScreenLoadingEvent != null)
		{
			ScreenLoadingEvent(LoadingPhase.LOADING_ASSET_BUNDLE, inProgress);
		}
	}

	void OnDestroy()
	{
		// Clears the reference only when this is the tracked instance, so destroying another copy
		// leaves it in place.
		if (_objForGetterOnly == this)
		{
			_objForGetterOnly = null;
		}
	}
}
