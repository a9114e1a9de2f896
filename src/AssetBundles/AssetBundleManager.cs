using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using lib.utils;
using UnityEngine.UI;
using System;

namespace AssetBundles
{
	// Load server based asset bundles.

	public static class AssetBundleManager {

		/// <summary>
		/// Null until BuildSpriteDictionaryFromBundle has loaded all sprites.
		/// </summary>
		static Dictionary<string, Sprite>		_spriteDictionary							= null;
		
		static bool								_finishedBuildingSpriteDictionary			= false;

		static string							_bundleWithSprites							= null;

		/// <summary>
		/// Set by Initialise. It is invoked without a null check, so Initialise must run before any
		/// lookup can miss.
		/// </summary>
		static HandleErrorDelegate				_handleErrorFunction;

		/// <summary>
		/// inAssetBundle is null unless inOutcome is SUCCESS and the bytes formed a valid bundle.
		/// </summary>
		public delegate	void					OnServerAssetBundleLoadedHandler(	string				inName,
																					AssetBundle			inAssetBundle,
																					WWWCacheLoader.FileLoadOutcome	 	inOutcome,
																					string				inError);

		/// <summary>
		/// Receives progress from 0 to 0.99 while sprites load, then 1.0 once at the end.
		/// </summary>
		public static ABBuildSpriteDictionaryEventHandler 	BuildSpriteDictionaryEvent;
		

		/// <summary>
		/// Initialise the asset bundle manager by downloading the manifest file.
		/// </summary>
		/// <param name="inHandleError">A method that handles errors.</param>
		public static IEnumerator Initialise(HandleErrorDelegate inHandleError)
		{
			_handleErrorFunction					= inHandleError;

			yield return LoadManifest();
		}



		/// <summary>
		/// Download the manifest file.
		/// </summary>
	    static IEnumerator LoadManifest()
	    {
	        //Get the path to access the correct AssetBundle
	        string platformName							= GetPlatformFolderForAssetBundles();


	        //Start a download of the given asset bundle name using the WWW class
	        WWW manifestWWW								= new WWW(GetAssetBundlePath(platformName));
	        
	        //Wait for the download to complete
	        yield return manifestWWW;
	    

	        //Retrieve the downloaded AssetBundle
	        AssetBundle loadedBundle					= manifestWWW.assetBundle;
	        // The manifest bundle is cached under the platform folder name, e.g. "Android", and is
	        // fetched from ".../AssetBundles/Android/Android".
	        if (loadedBundle != null && string.IsNullOrEmpty(manifestWWW.error)) 
	        {
	        	// Add loaded bundle to dictionary.
		        AddLoadedAssetBundle(platformName, loadedBundle);

		        // Load the asset bundle manifest file. We will use this for reference to all the other asset bundles used in the game.
		    	// Load the master asset file.
		    	loadedBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
	        }
	}



	    /// <summary>
		/// Download multiple AssetBundles from the given arrays.
		/// </summary>
		/// <param name="inAssetBundleNameAndVariantPairs">Pairs of asset bundle names and variants.</param>
	    public static IEnumerator LoadMultipleAssetBundles(Dictionary<string,string> inAssetBundleNameAndVariantPairs)
	    {
	    	// Create a dictionary of asset bundle names and their associated WWW objects.
	    	Dictionary<string, WWW> 		assetBundleWWWs								= new Dictionary<string, WWW>();

	    	// All downloads are started before any is awaited, so they run concurrently.
	    	foreach(KeyValuePair<string, string> keyValPair in inAssetBundleNameAndVariantPairs)
	    	{
	    		string						assetBundleName								= keyValPair.Key;
	    		string						variant										= keyValPair.Value;

	    		if (string.IsNullOrEmpty(variant))
	    		{
	    			// Cache keys are bare bundle names and the variant only changes the URL. For
	    			// example, "ui" with variant "hd" downloads ".../ui.hd" but is stored as "ui".
	    			assetBundleWWWs.Add(assetBundleName, new WWW(GetAssetBundlePath(assetBundleName)));
	    		}
	    		else
	    		{
	    			assetBundleWWWs.Add(assetBundleName, new WWW(GetAssetBundlePath(assetBundleName+"."+variant)));
	    		}
	    	}

	        // Wait for all WWW calls to complete.
	    	foreach(KeyValuePair<string, WWW> keyValPair in assetBundleWWWs)
	    	{
	    		string						abName										= keyValPair.Key;
	    		WWW							abWWW										= keyValPair.Value;

	    		// Wait for the download to complete
	        	yield return abWWW;

	        	//Retrieve the downloaded AssetBundle
		        AssetBundle assetBundle				= abWWW.assetBundle;
		        // Failed downloads are skipped without any report, so check IsAssetBundleLoaded
		        // afterwards.
		        if (assetBundle != null && string.IsNullOrEmpty(abWWW.error)) 
		        {
		        	// Add loaded bundle to dictionary.
			        AddLoadedAssetBundle(abName, assetBundle);
		        }
	        }
	}



	/// <summary>
	/// Download an AssetBundle from the server.
	/// </summary>
	/// <param name="inAssetBundleName">The name of the AssetBundle.</param>
	/// <param name="inVariant">An optional variant on the AssetBundle.</param>
	/// <param name="OnComplete">Called with the loaded AssetBundle and the download error, if any.</param>
    public static IEnumerator LoadAssetBundle(string inAssetBundleName, string inVariant=null, OnAssetBundleLoadedHandler OnComplete=null)
    {
        //Get the path to access the correct AssetBundle
    	string assetBundleFullName						= string.IsNullOrEmpty(inVariant)?inAssetBundleName:inAssetBundleName+"."+inVariant;

        //Start a download of the given asset bundle name using the WWW class
        WWW abWWW										= new WWW(GetAssetBundlePath(assetBundleFullName));

        
        //Wait for the download to complete
        yield return abWWW;
    

        //Retrieve the downloaded AssetBundle
        AssetBundle assetBundle							= abWWW.assetBundle;
        // The bundle is stored under the name without its variant, so only the first variant
        // loaded for a name is kept.
        if (assetBundle != null && string.IsNullOrEmpty(abWWW.error)) 
        {
        	// Add loaded bundle to dictionary.
	        AddLoadedAssetBundle(inAssetBundleName, assetBundle);
        }

        if (OnComplete != null)
        {
        	// This is called whether or not the download succeeded. Callers should check the error
        	// text rather than only the bundle.
        	OnComplete(assetBundle, abWWW.error);
        }
	}

	/// <summary>
	/// Downloads an asset bundle from the server and returns a callback where the asset bundle can be handled
	/// </summary>
	/// <param name="inAssetBundleName">The name of the asset bundle to load.</param>
	/// <param name="inMaxAttempts">The max number of attempts to download the asset bundle remotely if the cached version is borked.</param>
	/// <param name="inOnServerABLoaded">A callback to be made once the asset bundle has been loaded</param>
	public static void LoadServerAssetBundle(
		string								inAssetBundleName,
		int									inMaxAttempts,
		OnServerAssetBundleLoadedHandler	inOnServerABLoaded)
	{
		// Don't start a second load if one is already pending.
		bool									alreadyLoading						= _serverAssetBundleCallbacks.ContainsKey(inAssetBundleName);
		// A request for a name that is already pending is dropped along with its handler. Only the
		// first caller is called back.
		if (!alreadyLoading)
		{
			_serverAssetBundleCallbacks.Add(inAssetBundleName, inOnServerABLoaded);
			WWWCacheLoader.LoadFromCacheOrDownload(inAssetBundleName, OnServerAssetBundleLoaded, inMaxAttempts);
		}
	}



	private static void OnServerAssetBundleLoaded(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
	{
		bool									loadSuccessful						= (inOutcome == WWWCacheLoader.FileLoadOutcome.SUCCESS);
		AssetBundle								assetBundle							= null;

		if (loadSuccessful)
		{
			if (inBytes != null)
			{
				assetBundle							= AssetBundle.LoadFromMemory(inBytes);	// Null for corrupted bytes
				if (assetBundle != null)
				{
					string									soughtName							= assetBundle.name;
					string									abName;
					// The bundle is cached under its own name cut at the first dot, so "ui.hd" is
					// stored as "ui". A name with no dot, or one that starts with a dot, is kept
					// whole.
					int										dotIndex							= soughtName.IndexOf('.');
					if (dotIndex > 0)
					{
						abName								= Common.SafeSubstring(soughtName, 0, dotIndex);
					}
					else
					{
						abName								= soughtName;
					}
					AddLoadedAssetBundle(abName, assetBundle);
				}
			}
		}
		else
		{
		}

		OnServerAssetBundleLoadedHandler		sabHandler;
		// The handler is looked up by the filename the loader reports, so that name must equal the
		// key used when the load was started.
		bool									handlerFound						= _serverAssetBundleCallbacks.TryGetValue(inFilename, out sabHandler);
		if (sabHandler != null)
		{
			// Remove the bundle so the client can request it again when they get the callback.
			_serverAssetBundleCallbacks.Remove(inFilename);
			// assetBundle is null unless the outcome was SUCCESS and the bytes formed a bundle.
			sabHandler(inFilename, assetBundle, inOutcome, inMsg);
		}
	}



    //Adds a downloaded AssetBundle to our cached dictionary of AssetBundles
    static void AddLoadedAssetBundle(string inAssetBundleName, AssetBundle inAssetBundle)
    {
	    // Add to cache.
        if (_loadedAssetBundles.ContainsKey(inAssetBundleName)) 
        {
        } 
        else 
        {
            // The first bundle stored under a name wins. A later one with the same name is not
            // cached, so UnloadAssetBundle never reaches it.
            _loadedAssetBundles.Add(inAssetBundleName, inAssetBundle);
        }
    }



    /// <summary>
    /// Unload an asset bundle from memory.
    /// </summary>
    /// <param name="inAssetBundleName">The asset bundle name to unload.</param>
    public static void UnloadAssetBundle(string inAssetBundleName, bool inUnloadAllLoadedObjects=false)
    {
    	AssetBundle							assetBundle								= null;
    	// Unknown names are ignored. Removing the entry lets a later load cache the name again.
    	if (_loadedAssetBundles.TryGetValue(inAssetBundleName, out assetBundle))
    	{
    		// Unload the bundle - assets are not unloaded from memory. Pass in true to also unload the assets as well, but don't do this unless you are
    		// really sure they aren't being used. There might be objects in memory unaware that the data has been changed.
    		assetBundle.Unload(inUnloadAllLoadedObjects);
	    	_loadedAssetBundles.Remove(inAssetBundleName);
    	}
    	else
    	{
    	}
    }



    //Retrieves a cached AssetBundle and displays an error on our GUI if the AssetBundle
    //hasn't been previously loaded.
    public static AssetBundle GetLoadedAssetBundle(string name)
    {
    	AssetBundle assetBundle   					= null;
    	bool 		exists     						= _loadedAssetBundles.TryGetValue(name, out assetBundle);

        if (!exists)
		{
			// A missing bundle is reported as an error, but null is still returned. This needs
			// Initialise to have set the error handler.
			_handleErrorFunction.Invoke("Could not find asset bundle "+name, true);
		}

        return assetBundle;
    }



    /// <summary>
    /// Returns the path to the runtime Asset Bundles.
    /// That is ...../StreamingAssets/AssetBundles where .... is different depending on the OS being run
    /// </summary>
    static string GetRuntimeStreamingAssetsPath() 
    {
    	// Host asset bundles in StreamingAssets/AssetBundles
        string path										=	string.Empty;
        if (Application.isWebPlayer)
        {
            path										= System.IO.Path.GetDirectoryName(Application.absoluteURL).Replace("\\", "/") + "/StreamingAssets";
        }
        else if (Application.isMobilePlatform || Application.isConsolePlatform)
        {
            path										= (Application.platform == RuntimePlatform.IPhonePlayer) ? "file://" + Application.streamingAssetsPath : Application.streamingAssetsPath;
            if (!path.EndsWith("/"))
            {
            	path									+= "/";
            }
        }
        else // For standalone player.
        {
            path										= "file://" + Application.streamingAssetsPath;
        }

        if (!path.EndsWith("/"))
        {
        	path										+= "/";
        }
        
        path											+= ASSET_BUNDLE_PATH + "/";

        return path;
    }



    public static string GetAssetBundlePath(string bundle)
    {
    	// Remember Asset Bundles have to be split by the client platform.
    	string pathType									= GetRuntimeStreamingAssetsPath();
    	if (!pathType.EndsWith("/"))
    	{
    		pathType									+= "/";
    	}

        // Example: on Android, bundle "ui" gives "<streaming assets>/AssetBundles/Android/ui".
        return pathType + GetPlatformFolderForAssetBundles() +"/" + bundle;
    }

    

    public static string GetPlatformFolderForAssetBundles()
    {
	    // This stays null on every platform other than Android and iPhone. A null string adds
	    // nothing when concatenated into a path.
	    string rv										= null;

	    switch(Application.platform) 
		{
	        case RuntimePlatform.Android:
	            rv										= "Android";
	            break;
	        case RuntimePlatform.IPhonePlayer:
	            rv										= "iOS";
	            break;
	    }

    	return rv;
    }



    /// <summary>
    /// Do we contain an asset bundle with a given name?
    /// </summary>
    /// <param name="inAssetBundleName">The name of the asset bundle to search for.</param>
    /// <returns><c>bool</c> True if loaded, false if not.</returns>
    public static bool IsAssetBundleLoaded(string inAssetBundleName)
    {
    	return _loadedAssetBundles.ContainsKey(inAssetBundleName);
    }



    /// <summary>
    /// Determines whether the provided AssetBundle contains the asset name.
    /// </summary>
    /// <returns><c>true</c> if this instance does asset bundle variant contain asset the specified inAssetBundleName inAssetName; otherwise, <c>false</c>.</returns>
    /// <param name="inAssetBundleName">In asset bundle name.</param>
    /// <param name="inAssetName">In asset name.</param>
    public static bool DoesAssetBundleVariantContainAsset(string inAssetBundleName, string inAssetName)
    {
    	return DoesAssetBundleContainAsset(inAssetBundleName, inAssetName);
    }



    /// <summary>
    /// Determines whether the provided AssetBundle contains the asset name.
    /// </summary>
    /// <returns><c>true</c> if this instance does asset bundle contain asset the specified inAssetBundleName inAssetName; otherwise, <c>false</c>.</returns>
    /// <param name="inAssetBundleName">The asset bundle name to check.</param>
    /// <param name="inAssetName">The asset name to search for.</param>
    public static bool DoesAssetBundleContainAsset(string inAssetBundleName, string inAssetName)
    {
    	bool rv						= false;
    	// Checking first keeps GetLoadedAssetBundle from reporting an error for a bundle that
    	// simply is not loaded.
    	if (IsAssetBundleLoaded(inAssetBundleName))
    	{
    		// Find the asset bundle.
    		AssetBundle assetBundle 	= GetLoadedAssetBundle(inAssetBundleName);

    		// Check for instance unlikely but check for completeness.
    		if (assetBundle != null)
    		{
            	// Check asset dictionary for the asset name.
    			rv						= assetBundle.Contains(inAssetName);
    		}
    	}

    	return rv;
    }


				

	/// <summary>
	/// Loads the sprite from a spritesheet, searching the asset bundle dictionary first for the sprite.
	/// </summary>
	/// <returns>The loaded sprite.</returns>
	/// <param name="inAssetBundleName">In asset bundle name.</param>
	/// <param name="inSpriteSheetName">In sprite sheet name.</param>
	/// <param name="inAssetName">In sprite name.</param>
	public static Sprite LoadSpriteFromSpritesheet(string inAssetBundleName, string inSpriteSheetName, string inAssetName, bool inAllowNull=false)
	{
		// The sprite dictionary is only consulted for the bundle named in
		// BuildSpriteDictionaryFromBundle. That name is stored before the dictionary is created,
		// so this branch needs FinishedBuildingSpriteDictionary to be true. A miss falls through
		// to the spritesheet search unless inAllowNull is set.
		if (inAssetBundleName == _bundleWithSprites)
		{
			Sprite 					sprite									= null;
			bool					foundIt									= _spriteDictionary.TryGetValue(inAssetName, out sprite);
			if (foundIt)
			{
				return sprite;
			}
			else
			{
				if (inAllowNull)
				{
					return null;
				}
			}
		}
		
		// Find the asset bundle.
    	AssetBundle assetBundle 				= GetLoadedAssetBundle(inAssetBundleName);

    	// Check for instance unlikely but check for completeness.
    	if (assetBundle != null)
    	{
			// This loads every sprite in the sheet on each call. Scanning from the end means the
			// last sprite with a matching name wins.
			Sprite[]						sprites									= assetBundle.LoadAssetWithSubAssets<Sprite>(inSpriteSheetName);
			for(int i=sprites.Length-1; i>=0; --i)
			{
				Sprite						sprite									= sprites[i];
				if (sprite.name == inAssetName)
				{
					return sprite;
				}
			}

			// Only reached when the bundle exists, because a missing bundle has already been
			// reported by GetLoadedAssetBundle.
			_handleErrorFunction.Invoke("Cannot find sprite "+inAssetName+" from spritesheet "+inSpriteSheetName, true);
		}

		return null;
	}



    /// <summary>
    /// Gets the asset of type Sprite given its name and asset bundle it was contained in.
    /// </summary>
    /// <returns>The asset of type Sprite.</returns>
    /// <param name="inAssetBundleName">In bundle name.</param>
    /// <param name="inSpriteSheetName">In image name.</param>
    public static Sprite LoadSprite(string inAssetBundleName, string inAssetName, bool inAllowNull=false)
    {
    	Sprite sprite = LoadAsset<Sprite>(inAssetBundleName, inAssetName, inAllowNull);

        return sprite;
    }



    /// <summary>
    /// Gets the asset of type Sprite given its name and loaded asset bundle.
    /// </summary>
    /// <returns>The asset of type Sprite.</returns>
    /// <param name="inLoadedAssetBundle">In loaded asset bundle.</param>
    /// <param name="inSpriteSheetName">In image name.</param>
    public static Sprite LoadSprite(AssetBundle inLoadedAssetBundle, string inAssetName)
    {
        Sprite sprite = inLoadedAssetBundle.LoadAsset<Sprite>(inAssetName); 

        return sprite;
    }



    /// <summary>
    /// Loads a sprite variant bitmap from an asset bundle into the provided UI image.
    /// </summary>
    /// <param name="inAssetBundleName">In asset bundle name.</param>
    /// <param name="inSpriteSheetName">In image name.</param>
    /// <param name="inImage">In image.</param>
    public static void LoadSpriteVariantIntoImage(string inAssetBundleName, string inAssetName, Image inImage)
    {
        AssetBundle assetBundle = null;
        // Unlike GetLoadedAssetBundle, a missing bundle is ignored silently here.
        bool foundIt = _loadedAssetBundles.TryGetValue(inAssetBundleName, out assetBundle);
        if (foundIt)
        {
        	LoadSpriteIntoImage(assetBundle, inAssetName, inImage);
        }
    }



    /// <summary>
    /// Loads a sprite bitmap from an asset bundle into the provided UI image.
    /// </summary>
    /// <param name="inAssetBundleName">In asset bundle name.</param>
    /// <param name="inSpriteSheetName">In image name.</param>
    /// <param name="inImage">In image.</param>
    public static void LoadSpriteIntoImage(AssetBundle inLoadedAssetBundle, string inAssetName, Image inImage)
    {
        Sprite sprite = LoadSprite(inLoadedAssetBundle, inAssetName);

        // If the sprite is not found, the image keeps its current sprite.
        if (sprite != null)
        {
        	inImage.sprite = sprite;
        }
    }



    /// <summary>
    /// Loads a sprite bitmap from an asset bundle into the provided sprite renderer.
    /// </summary>
    /// <param name="inAssetBundleName">In asset bundle name.</param>
    /// <param name="inSpriteSheetName">In image name.</param>
    /// <param name="inSpriteRenderer">In image.</param>
    public static void LoadSpriteIntoSpriteRenderer(AssetBundle inLoadedAssetBundle, string inAssetName, SpriteRenderer inSpriteRenderer)
    {
        Sprite sprite = LoadSprite(inLoadedAssetBundle, inAssetName);

        if (sprite != null)
        {
        	inSpriteRenderer.sprite = sprite;
        }
    }



    /// <summary>
    /// Gets the asset of any type given its name and asset bundle it was contained in.
    /// </summary>
    /// <returns>The asset.</returns>
    /// <param name="inAssetBundleName">In asset bundle name.</param>
    /// <param name="inAssetName">In asset name.</param>
    /// <param name="inAllowNull">Whether to allow null returns or not.</param>
    public static T LoadAsset<T>(string inAssetBundleName, string inAssetName, bool inAllowNull=false) where T : UnityEngine.Object
    {
        T sprite = null;

        // Find the asset bundle.
    	AssetBundle assetBundle 	= GetLoadedAssetBundle(inAssetBundleName);

    	// Check for instance unlikely but check for completeness.
    	if (assetBundle != null)
    	{
        	// Unity returns null when the asset is missing or is not of type T.
        	sprite 					= assetBundle.LoadAsset<T>(inAssetName); 
        }

        return sprite;
    }



	public static bool FinishedBuildingSpriteDictionary
	{
		get
		{
			return _finishedBuildingSpriteDictionary;
		}
	}


	
	/// <summary>
	/// Call in a coroutine completes when all sprites have been loaded from the assetbundle to allow synchronous loading when game is running.
	/// Very useful if not using a spritesheet and have lots of sprites all over - e.g. artists will load sprites quicker!
	/// </summary>
	/// <param name="inAssetBundle">In asset bundle.</param>
    public static IEnumerator BuildSpriteDictionaryFromBundle(string inBundleWithSprites=null)
	{
		_bundleWithSprites								= inBundleWithSprites;

		// Find the asset bundle.
		string										assetBundleName						= inBundleWithSprites;
		// The bundle must already be loaded, because the next line dereferences it.
		AssetBundle									bundle								= GetLoadedAssetBundle(assetBundleName);

		// Start async call to load all assets.
		AssetBundleRequest							loadSpritesRequest					= bundle.LoadAllAssetsAsync<Sprite>();
		while (!loadSpritesRequest.isDone)
		{
			// Fire event so progress bars can be updated.
			if (BuildSpriteDictionaryEvent != null)
			{
				// Progress is scaled by 0.99 so listeners see exactly 1.0 only once loading is
				// done. For example, progress 0.5 is reported as 0.495.
				BuildSpriteDictionaryEvent.Invoke((loadSpritesRequest.progress)*0.99f);
			}

			// Yielding the request suspends the coroutine until it is done, so this loop usually
			// reports progress only once.
			yield return loadSpritesRequest;
		}

		// Fire event so progress bars can be updated.
		if (BuildSpriteDictionaryEvent != null)
		{
			BuildSpriteDictionaryEvent.Invoke(1.0f);
		}

		// Iterate assets and add to the sprite dictionary.
		UnityEngine.Object[] sprites 				= loadSpritesRequest.allAssets;
		_spriteDictionary							= new Dictionary<string, Sprite>();
		// Walking backwards with indexer assignment means duplicate names never throw, and the
		// earliest sprite in the array is kept.
		for(int i=sprites.Length-1; i>=0; --i)
		{
			Sprite								sprite								= sprites[i] as Sprite;
			_spriteDictionary[sprite.name]			= sprite;
		}

		// Clear ref and flag complete
		loadSpritesRequest							= null;
		// Set last so the flag is only true once the dictionary is fully populated. It is never
		// cleared.
		_finishedBuildingSpriteDictionary			= true;
	}

    // Constants
    public const string 						ASSET_BUNDLE_PATH                       	= "AssetBundles";

    // Variables
    static Dictionary<string,AssetBundle>				_loadedAssetBundles							= new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Holds one handler per bundle name while a server load is pending. The entry is removed just
    /// before the handler is called.
    /// </summary>
    static Dictionary<string,OnServerAssetBundleLoadedHandler>
    													_serverAssetBundleCallbacks					= new Dictionary<string, OnServerAssetBundleLoadedHandler>();
}
}
