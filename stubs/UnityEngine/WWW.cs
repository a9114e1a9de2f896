// Stand-in for the Unity engine (UnityEngine): WWW downloads. A file:// address or a plain path is read at once;
// http(s) goes through one shared HttpClient (GET, or POST with the given body) and is done when the answer is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient _client = new HttpClient();

		private readonly Task _task;
		private byte[] _bytes;
		private string _error;
		private AssetBundle _assetBundle;
		private Texture2D _texture;
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

		public WWW( string url ) : this( url, null, null ) { }

		public WWW( string url, WWWForm form ) : this( url, form.data, form.headers ) { }

		public WWW( string url, byte[] postData, Dictionary<string, string> headers )
		{
			this.url = url;
			if( url.StartsWith( "http://", StringComparison.OrdinalIgnoreCase ) || url.StartsWith( "https://", StringComparison.OrdinalIgnoreCase ) )
				_task = Fetch( url, postData, headers );
			else
				ReadFile( url.StartsWith( "file://", StringComparison.OrdinalIgnoreCase ) ? Uri.UnescapeDataString( url.Substring( 7 ) ) : url );
		}

		public string url { get; private set; }
		public bool isDone { get { return _task == null || _task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return isDone ? _error : null; } }
		public byte[] bytes { get { return isDone && _bytes != null ? _bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString( bytes ); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? _headers : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				if( _texture == null && isDone )
				{
					_texture = new Texture2D( 2, 2 ) { name = Path.GetFileName( url ) };
					_texture.LoadImage( bytes );
				}
				return _texture;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if( _assetBundle == null && isDone && _error == null )
				{
					string path = url.Split( '?' )[0];
					_assetBundle = AssetBundle.Parse( bytes, path.Substring( path.LastIndexOf( '/' ) + 1 ) );
				}
				return _assetBundle;
			}
		}

		public static string UnEscapeURL( string s ) { return Uri.UnescapeDataString( s.Replace( '+', ' ' ) ); }

		public void Dispose() { }

		private void ReadFile( string path )
		{
			if( File.Exists( path ) )
				_bytes = File.ReadAllBytes( path );
			else
				_error = "Couldn't open file " + path;
		}

		private async Task Fetch( string url, byte[] postData, Dictionary<string, string> headers )
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage( postData != null ? HttpMethod.Post : HttpMethod.Get, url );
				if( postData != null )
					request.Content = new ByteArrayContent( postData );
				if( headers != null )
					foreach( KeyValuePair<string, string> h in headers )
						if( !request.Headers.TryAddWithoutValidation( h.Key, h.Value ) && request.Content != null )
							request.Content.Headers.TryAddWithoutValidation( h.Key, h.Value );
				using( HttpResponseMessage response = await _client.SendAsync( request ).ConfigureAwait( false ) )
				{
					_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait( false );
					string status = (int)response.StatusCode + " " + response.ReasonPhrase;
					_headers["STATUS"] = "HTTP/" + response.Version + " " + status;
					foreach( KeyValuePair<string, IEnumerable<string>> h in response.Headers )
						_headers[h.Key] = string.Join( ", ", h.Value );
					foreach( KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers )
						_headers[h.Key] = string.Join( ", ", h.Value );
					if( !response.IsSuccessStatusCode )
						_error = status;
				}
			}
			catch( HttpRequestException e )
			{
				_error = e.InnerException is System.Net.Sockets.SocketException ? "Couldn't connect to server" : e.Message;
			}
			catch( TaskCanceledException )
			{
				_error = "Request timeout";
			}
		}
	}

	public sealed class WWWForm
	{
		private readonly StringBuilder _body = new StringBuilder();

		public void AddField( string fieldName, string value )
		{
			if( _body.Length > 0 )
				_body.Append( '&' );
			_body.Append( Uri.EscapeDataString( fieldName ) ).Append( '=' ).Append( Uri.EscapeDataString( value ?? "" ) );
		}

		public void AddField( string fieldName, int i ) { AddField( fieldName, i.ToString( System.Globalization.CultureInfo.InvariantCulture ) ); }

		public byte[] data { get { return Encoding.UTF8.GetBytes( _body.ToString() ); } }

		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}
}
