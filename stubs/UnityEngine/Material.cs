// Stand-in for the Unity engine (UnityEngine): materials keep their shader properties; shaders are known by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<(int, char), object> _properties = new Dictionary<(int, char), object>();

		public Material( Shader shader ) { this.shader = shader; }

		public Material( Material source )
		{
			shader = source.shader;
			name = source.name;
			_properties = new Dictionary<(int, char), object>( source._properties );
		}

		public Shader shader { get; set; }
		public Color color { get { return Get( Shader.PropertyToID( "_Color" ), Color.white ); } set { SetColor( "_Color", value ); } }
		public Texture mainTexture { get { return Get<Texture>( Shader.PropertyToID( "_MainTex" ), null ); } set { SetTexture( "_MainTex", value ); } }

		private T Get<T>( int id, T fallback ) { object v; return _properties.TryGetValue( ( id, 'v' ), out v ) && v is T t ? t : fallback; }
		private void Set( int id, object value, char kind = 'v' ) { _properties[( id, kind )] = value; }

		/// <summary>
		/// Here this is true only after a value was set, whereas Unity reports whether the shader
		/// declares the property.
		/// </summary>
		public bool HasProperty( string name ) { return _properties.ContainsKey( ( Shader.PropertyToID( name ), 'v' ) ); }
		public void SetColor( string name, Color value ) { Set( Shader.PropertyToID( name ), value ); }
		public void SetColor( int id, Color value ) { Set( id, value ); }
		public Color GetColor( int id ) { return Get( id, Color.white ); }
		public void SetFloat( string name, float value ) { Set( Shader.PropertyToID( name ), value ); }
		public void SetFloat( int id, float value ) { Set( id, value ); }
		public float GetFloat( string name ) { return Get( Shader.PropertyToID( name ), 0f ); }
		public float GetFloat( int id ) { return Get( id, 0f ); }
		public void SetTexture( string name, Texture value ) { Set( Shader.PropertyToID( name ), value ); }
		public void SetTexture( int id, Texture value ) { Set( id, value ); }
		public void SetTextureScale( int id, Vector2 value ) { Set( id, value, 's' ); }
		public void SetTextureScale( string name, Vector2 value ) { Set( Shader.PropertyToID( name ), value, 's' ); }
		public void SetTextureOffset( int id, Vector2 value ) { Set( id, value, 'o' ); }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		public static int PropertyToID( string name )
		{
			lock( _ids )
			{
				int id;
				if( !_ids.TryGetValue( name, out id ) )
					_ids[name] = id = _ids.Count + 1;
				return id;
			}
		}

		public static Shader Find( string name )
		{
			Shader shader;
			// An unknown name makes a new shader here, while Unity returns null when no shader has
			// that name.
			if( !_shaders.TryGetValue( name, out shader ) )
				_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}
}
