// Stand-in for the Unity engine (UnityEngine): player preferences, kept in memory and written on each change to
// PlayerPrefs.json under Application.persistentDataPath, from where they are read on first use.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> _values = new Dictionary<string, string>();
		private static string _path;

		private static string FilePath { get { return Path.Combine( Application.persistentDataPath, "PlayerPrefs.json" ); } }

		private static Dictionary<string, string> Values()
		{
			// A change of Application.persistentDataPath loads the new folder's file and drops the
			// values held in memory, whereas Unity keeps its prefs apart from that path.
			if( _path != FilePath )
			{
				_path = FilePath;
				_values = File.Exists( _path ) ? JsonSerializer.Deserialize<Dictionary<string, string>>( File.ReadAllText( _path ) ) : new Dictionary<string, string>();
			}
			return _values;
		}

		private static string Get( string key, char type )
		{
			string v;
			return Values().TryGetValue( key, out v ) && v.Length > 0 && v[0] == type ? v.Substring( 1 ) : null;
		}

		private static void Set( string key, char type, string value )
		{
			Values()[key] = type + value;
			// Each change is written to disk at once here; Unity writes on quit or on Save.
			Save();
		}

		public static int GetInt( string key ) { return GetInt( key, 0 ); }
		public static int GetInt( string key, int defaultValue ) { string v = Get( key, 'i' ); return v != null ? int.Parse( v, CultureInfo.InvariantCulture ) : defaultValue; }
		public static void SetInt( string key, int value ) { Set( key, 'i', value.ToString( CultureInfo.InvariantCulture ) ); }
		public static float GetFloat( string key ) { return GetFloat( key, 0f ); }
		public static float GetFloat( string key, float defaultValue ) { string v = Get( key, 'f' ); return v != null ? float.Parse( v, CultureInfo.InvariantCulture ) : defaultValue; }
		public static void SetFloat( string key, float value ) { Set( key, 'f', value.ToString( "R", CultureInfo.InvariantCulture ) ); }
		public static string GetString( string key ) { return GetString( key, "" ); }
		public static string GetString( string key, string defaultValue ) { return Get( key, 's' ) ?? defaultValue; }
		public static void SetString( string key, string value ) { Set( key, 's', value ); }
		public static bool HasKey( string key ) { return Values().ContainsKey( key ); }
		public static void DeleteKey( string key ) { if( Values().Remove( key ) ) Save(); }
		public static void DeleteAll() { Values().Clear(); Save(); }

		public static void Save()
		{
			Directory.CreateDirectory( Path.GetDirectoryName( FilePath ) );
			File.WriteAllText( FilePath, JsonSerializer.Serialize( Values() ) );
		}
	}
}
