// Stand-in for the Unity engine (UnityEngine): asset bundles in a plain stand-in format. A bundle is a UTF-8 text
// file that lists its asset names, one per line; a line "#name <bundle>" names the bundle (else the file's name
// does), other lines starting with '#' are comments. LoadAsset gives a blank placeholder of the asked type named
// after a listed asset (the same object on each load), and null for an asset the bundle does not list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly List<string> _assets = new List<string>();
		private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		internal static AssetBundle Parse( byte[] bytes, string defaultName )
		{
			string text;
			try
			{
				text = new UTF8Encoding( false, true ).GetString( bytes );
			}
			catch( ArgumentException )
			{
				return null;
			}
			if( text.IndexOf( '\0' ) >= 0 )
				return null;
			AssetBundle bundle = new AssetBundle { name = defaultName };
			foreach( string raw in text.Split( '\n' ) )
			{
				string line = raw.Trim();
				if( line.StartsWith( "#name " ) )
					bundle.name = line.Substring( 6 ).Trim();
				else if( line.Length > 0 && line[0] != '#' )
					bundle._assets.Add( line );
			}
			return bundle;
		}

		public static AssetBundle LoadFromMemory( byte[] binary ) { return binary != null ? Parse( binary, "" ) : null; }

		private string Find( string name )
		{
			return _assets.Find( a => string.Equals( a, name, StringComparison.OrdinalIgnoreCase ) || string.Equals( Path.GetFileNameWithoutExtension( a ), name, StringComparison.OrdinalIgnoreCase ) );
		}

		private Object Load( string asset, Type type )
		{
			string key = asset + "|" + type.FullName;
			Object loaded;
			if( !_loaded.TryGetValue( key, out loaded ) || !loaded )
				_loaded[key] = loaded = Resources.Placeholder( type, Path.GetFileNameWithoutExtension( asset ) );
			return loaded;
		}

		public bool Contains( string name ) { return Find( name ) != null; }

		public Object LoadAsset( string name, Type type )
		{
			string asset = Find( name );
			return asset != null ? Load( asset, type ) : null;
		}

		public T LoadAsset<T>( string name ) where T : Object { return (T)LoadAsset( name, typeof( T ) ); }

		public T[] LoadAssetWithSubAssets<T>( string name ) where T : Object
		{
			T asset = LoadAsset<T>( name );
			return asset != null ? new T[] { asset } : new T[0];
		}

		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.allAssets = _assets.ConvertAll( a => Load( a, typeof( T ) ) ).ToArray();
			request.asset = request.allAssets.Length > 0 ? request.allAssets[0] : null;
			request.Complete();
			return request;
		}

		public void Unload( bool unloadAllLoadedObjects )
		{
			if( unloadAllLoadedObjects )
				foreach( Object o in _loaded.Values )
					if( o )
						DestroyImmediate( o is Component c ? c.gameObject : o );
			_loaded.Clear();
			DestroyImmediate( this );
		}
	}

	public sealed class AssetBundleManifest : Object
	{
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
		public Object[] allAssets { get; internal set; }
	}
}
