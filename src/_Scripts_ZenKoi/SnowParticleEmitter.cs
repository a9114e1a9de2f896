/*
 * Loads a snow particle system and a wind object from the zksnow asset bundle once and keeps both
 * alive across scene loads. A switch stored in PlayerPrefs shows or hides them. Init starts the
 * load; the load callback creates the objects, applies the saved switch, marks the state
 * initialised and raises OnInitialised.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class SnowParticleEmitter : MonoBehaviour
{
	public const string             ALLOW_POND_PARTICLES_JSON_KEY = "allowEaster";
	public static bool              AllowPondParticles;
	private       GameObject        _windsContainer;

	private static SnowParticleEmitter _obj                        = null;
	private   const string             PLAYER_PREFS_IS_ON_KEY      = "IsEasterOn";
	private static  State              _currentInitState           = State.UNINITIALISED;
	private   const int                PLAYER_PREFS_TRUE           = 1;
    private   const int                PLAYER_PREFS_FALSE          = 0;
	
	enum State
	{
		UNINITIALISED = 0,
		INITIALISING  = 1,
		INITIALISED   = 2
	};

	public static  void		Init ()
	{
		// Only the first call starts loading; if the bundle reports an error, the state stays
		// INITIALISING, so later calls do not retry.
		if ( _currentInitState == State.UNINITIALISED )
		{
			_currentInitState = State.INITIALISING;
			CoroutineUtility.StartCoroutineImmediate( LoadAssetBundleAndInstantiatePrefabs() );
		}
	}

	public delegate void OnParticleEmitterInitialisedHandler ( );
	public static event OnParticleEmitterInitialisedHandler OnInitialised;

	private static IEnumerator LoadAssetBundleAndInstantiatePrefabs ()
	{
		yield return AssetBundleManager.LoadAssetBundle( "zksnow", null, ( ab, error ) =>
		{
			if ( string.IsNullOrEmpty( error ) )
			{
				GameObject prefab = AssetBundleManager.LoadAsset<GameObject>( "zksnow", "SnowParticleSystem", false );
				_obj = Instantiate( prefab ).GetComponent<SnowParticleEmitter>();
				DontDestroyOnLoad( _obj );
				// The emitter is parented to the main camera and placed 400 units along z.
				_obj.transform.SetParent( Camera.main.transform );
				_obj.transform.position = new Vector3 (0, 0, 400);

				GameObject windPrefab = AssetBundleManager.LoadAsset<GameObject>( "zksnow", "SnowWinds", false );
				_obj._windsContainer = Instantiate( windPrefab );
				DontDestroyOnLoad( _obj._windsContainer );
				_obj._windsContainer.transform.position = Vector3.zero;

				AssetBundleManager.UnloadAssetBundle( "zksnow", false );
					
				// With no saved key the effect defaults to on; assigning IsOn here also writes the
				// key, so the getter agrees afterwards.
				IsOn = PlayerPrefs.HasKey( PLAYER_PREFS_IS_ON_KEY ) ? PlayerPrefs.GetInt( PLAYER_PREFS_IS_ON_KEY ) == PLAYER_PREFS_TRUE : true;
				_currentInitState = State.INITIALISED;
				if ( OnInitialised != null )
				{
					OnInitialised();
				}
			}
		} );
	}
	
	public static bool Initialised
	{
		get { return _currentInitState == State.INITIALISED; }
	}
	
	public static bool IsOn
	{
		// GetInt returns 0 for a missing key, so before the first load this reads as off.
		get { return ( PlayerPrefs.GetInt( PLAYER_PREFS_IS_ON_KEY ) == PLAYER_PREFS_TRUE ); }
		set
		{
			if ( value )
			{ PlayerPrefs.SetInt( PLAYER_PREFS_IS_ON_KEY, PLAYER_PREFS_TRUE ); }
			else
			{ PlayerPrefs.SetInt( PLAYER_PREFS_IS_ON_KEY, PLAYER_PREFS_FALSE ); }
			// Needs _obj and its winds container, which exist only after the load callback has
			// run.
			_obj._windsContainer.gameObject.SetActive ( value );
			_obj.gameObject.SetActive ( value );
		}
	}

}
