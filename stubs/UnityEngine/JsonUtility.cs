// Stand-in for the Unity engine (UnityEngine): JSON of an object's serialized fields (public ones and those marked
// [SerializeField]), the values written by System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

		private static bool Serialized( FieldInfo f ) { return ( f.IsPublic || f.IsDefined( typeof( SerializeField ), false ) ) && !f.IsDefined( typeof( NonSerializedAttribute ), false ) && !f.IsInitOnly; }

		/// <summary>
		/// Private fields of base classes are left out here, though Unity serializes inherited
		/// [SerializeField] fields.
		/// </summary>
		private static FieldInfo[] Fields( Type type ) { return type.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ); }

		public static string ToJson( object obj )
		{
			JsonObject json = new JsonObject();
			// A null object gives "{}" in this stub; Unity gives an empty string.
			if( obj != null )
				foreach( FieldInfo f in Fields( obj.GetType() ) )
					if( Serialized( f ) )
						json[f.Name] = JsonSerializer.SerializeToNode( f.GetValue( obj ), f.FieldType, _options );
			return json.ToJsonString();
		}

		public static T FromJson<T>( string json )
		{
			object obj = Activator.CreateInstance( typeof( T ), true );
			using( JsonDocument doc = JsonDocument.Parse( json ) )
				foreach( FieldInfo f in Fields( typeof( T ) ) )
				{
					JsonElement value;
					if( Serialized( f ) && doc.RootElement.TryGetProperty( f.Name, out value ) )
						f.SetValue( obj, value.Deserialize( f.FieldType, _options ) );
				}
			return (T)obj;
		}
	}
}
