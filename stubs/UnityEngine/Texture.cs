// Stand-in for the Unity engine (UnityEngine): textures. A Texture2D keeps its pixels in memory; LoadImage keeps
// the bytes and reads the size from a PNG or JPEG header (no pixels are decoded).
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] _pixels;
		private byte[] _bytes;

		public Texture2D( int width, int height )
		{
			this.width = width;
			this.height = height;
		}

		private Color[] Pixels()
		{
			if( _pixels == null || _pixels.Length != width * height )
				_pixels = new Color[width * height];
			return _pixels;
		}

		public Color[] GetPixels() { return (Color[])Pixels().Clone(); }

		public void SetPixels( Color[] colors ) { colors.CopyTo( Pixels(), 0 ); }

		public Color32[] GetPixels32()
		{
			Color[] pixels = Pixels();
			Color32[] result = new Color32[pixels.Length];
			for( int i = 0; i < pixels.Length; ++i )
				result[i] = pixels[i];
			return result;
		}

		public void SetPixels32( Color32[] colors )
		{
			Color[] pixels = Pixels();
			for( int i = 0; i < pixels.Length; ++i )
				pixels[i] = colors[i];
		}

		public void SetPixel( int x, int y, Color color )
		{
			if( x >= 0 && y >= 0 && x < width && y < height )
				Pixels()[y * width + x] = color;
		}

		/// <summary>
		/// Pixels that are set can be read back at once; Unity's Apply uploads them to the GPU,
		/// which plays no part here.
		/// </summary>
		public void Apply() { }

		public bool LoadImage( byte[] data )
		{
			int w, h;
			bool ok = ReadImageSize( data, out w, out h );
			width = ok ? w : 8;
			height = ok ? h : 8;
			_bytes = ok ? data : null;
			_pixels = null;
			return ok;
		}

		internal static bool ReadImageSize( byte[] d, out int w, out int h )
		{
			w = h = 0;
			if( d == null || d.Length < 24 )
				return false;
			if( d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' )
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if( d[0] != 0xFF || d[1] != 0xD8 )
				return false;
			for( int i = 2; i + 8 < d.Length; )
			{
				if( d[i] != 0xFF )
					return false;
				int marker = d[i + 1];
				if( marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC )
				{
					h = d[i + 5] << 8 | d[i + 6];
					w = d[i + 7] << 8 | d[i + 8];
					return true;
				}
				i += 2 + ( d[i + 2] << 8 | d[i + 3] );
			}
			return false;
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The format argument is dropped, whereas Unity's RenderTexture keeps it in its format
		/// property.
		/// </summary>
		public RenderTexture( int width, int height, int depth, RenderTextureFormat format )
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; set; }

		public void Release() { }
	}
}
