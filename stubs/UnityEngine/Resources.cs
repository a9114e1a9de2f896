// Stand-in for the Unity engine (UnityEngine): the player's built-in resources. The project holds none, so a load
// gives an asset that the host added with Resources.Add, else a blank placeholder of the asked type named after the
// path (the same object on each load). A placeholder prefab is a GameObject under an inactive root kept across scenes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>( StringComparer.OrdinalIgnoreCase );
		private static GameObject _prefabRoot;

		public static void Add( string path, Object asset ) { _assets[path] = asset; }

		public static T Load<T>( string path ) where T : Object { return (T)Load( path, typeof( T ) ); }

		// An untyped load takes the type that its folder holds: the game's sounds lie in Audio/.
		public static Object Load( string path ) { return Load( path, path.StartsWith( "Audio/" ) ? typeof( AudioClip ) : typeof( Object ) ); }

		public static Object Load( string path, Type systemTypeInstance )
		{
			Object asset;
			if( _assets.TryGetValue( path, out asset ) && asset && systemTypeInstance.IsInstanceOfType( asset ) )
				return asset;
			string key = path + "|" + systemTypeInstance.FullName;
			if( !_assets.TryGetValue( key, out asset ) || !asset )
				_assets[key] = asset = Placeholder( systemTypeInstance, path.Substring( path.LastIndexOf( '/' ) + 1 ) );
			return asset;
		}

		public static T[] LoadAll<T>( string path ) where T : Object
		{
			string folder = path.TrimEnd( '/' ) + "/";
			List<T> found = new List<T>();
			foreach( KeyValuePair<string, Object> pair in _assets )
				if( pair.Key.StartsWith( folder, StringComparison.OrdinalIgnoreCase ) && pair.Key.IndexOf( '|' ) < 0 && pair.Value is T t && t )
					found.Add( t );
			return found.ToArray();
		}

		public static void UnloadAsset( Object assetToUnload )
		{
			foreach( KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>( _assets ) )
				if( ReferenceEquals( pair.Value, assetToUnload ) && pair.Key.IndexOf( '|' ) >= 0 )
					_assets.Remove( pair.Key );
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		internal static Object Placeholder( Type type, string name )
		{
			Object asset;
			if( type == typeof( GameObject ) || typeof( Component ).IsAssignableFrom( type ) )
			{
				if( !_prefabRoot )
				{
					_prefabRoot = new GameObject( "Prefabs" );
					_prefabRoot.SetActive( false );
					Object.DontDestroyOnLoad( _prefabRoot );
				}
				GameObject go = new GameObject( name );
				go.transform.SetParent( _prefabRoot.transform, false );
				asset = type == typeof( GameObject ) ? (Object)go : go.AddComponent( type );
			}
			else if( type == typeof( Sprite ) )
				asset = Sprite.Create( new Texture2D( 2, 2 ) { name = name }, new Rect( 0f, 0f, 2f, 2f ), new Vector2( 0.5f, 0.5f ) );
			else if( type == typeof( Texture ) || type == typeof( Texture2D ) )
				asset = new Texture2D( 2, 2 );
			else if( type == typeof( Material ) )
				asset = new Material( Shader.Find( "Standard" ) );
			else
				asset = (Object)Activator.CreateInstance( type, true );
			asset.name = name;
			return asset;
		}
	}
}
