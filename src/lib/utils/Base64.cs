/*
 * Encodes and decodes Base64 by hand, converting strings through UTF-8. When URLSafe is set, it
 * uses an alphabet whose last two symbols are '-' and '.'. Both alphabets put '=' at index 64,
 * which serves as padding. Encoding packs each group of three bytes into four 6-bit indices.
 * Decoding reverses this, sizing the output from the input length and its trailing padding.
 */
using System;
using System.Text;

/**
 *
 * Base64 / URLSafeBase64 
 * 
 */
 
 
public class Base64
{
	private const string BASE64_CHARS    = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
	private const string BASE64URL_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-.=";

	public const string version = "1.1.0";
	/// <summary>
	/// Throws on construction, since every member is static.
	/// </summary>
	public Base64() {
		throw new Exception("Base64 class is static container only");
	}


	/**
	 * Encode string to Base64.
	 * 
	 * @param data String to be encoded to Base64.
	 * 
	 * @return Base64 encoded string.
	 */
	public static string encode(string data, bool URLSafe = false, bool translateCRLF_ = false) 
	{
		// Optionally turns CRLF pairs into LF before encoding.
		if (translateCRLF_) data = data.Replace("\r\n", "\n");
		Byte[] bytes = Encoding.UTF8.GetBytes(data);
		return encodeByteArray(bytes, URLSafe);
	}
	
	public static string encodeByteArray(byte[] data, bool URLSafe) 
	{
	        string base64 = System.String.Empty;
	        
		Byte[] byteBuffer = new Byte[3];
		Byte[] result     = new Byte[4];
		
		char[] chars = (URLSafe ?
		                BASE64URL_CHARS.ToCharArray() :
		                BASE64_CHARS.ToCharArray()
		                );
		
		// Each pass takes up to three bytes and zero-fills any that are missing. With one trailing
		// byte, j stops at 1, so indices 2 and 3 become 64, the '=' character. The byte 0x4D gives
		// indices 19 and 16 plus two pads, "TQ==".
		for( int i=0; i<data.Length; ) {
			
			Array.Clear(byteBuffer, 0, byteBuffer.Length);
			uint j = 0;
			while (j<3 && i<data.Length) {
				byteBuffer[j] = data[i];
				i++;
				j++;
			}
			
			result[0] = (byte) ((byteBuffer[0] & 0xFC) >> 2);
			result[1] = (byte) (((byteBuffer[0] & 0x3) << 4) | (byteBuffer[1] >> 4));
			result[2] = (byte) (((byteBuffer[1] & 0x0F) << 2) | (byteBuffer[2] >> 6));
			result[3] = (byte) (byteBuffer[2] & 0x3F);
			
			while (j<3) {
				result[++j] = 64; // Padding character - base64 char #65
			}
			
			for (uint k=0; k<result.Length; k++) {
				base64 += chars[result[k]];
			}
		}
	        
		return base64;
	}

	/**
	 * Decode Base64 string.
	 * 
	 * @param data Base64 encoded string.
	 * 
	 * @return Decoded data.
	 */
	public static string decode(string data, bool URLSafe = false) 
	{
		Byte[] bytes = decodeToByteArray(data, URLSafe);
		return Encoding.UTF8.GetString(bytes);	
	}	
	
	public static Byte[] decodeToByteArray(string data, bool URLSafe) {
		char[] chars = data.ToCharArray();
		// Four characters decode to three bytes, less one for each '=' in the last three
		// positions. "TQ==" gives 4*3/4 = 3, minus 2, so 1 byte.
		int charsDecoded = chars.Length * 3 / 4;
		
		if (chars.Length >= 1 && chars[chars.Length - 1] == '=') {
			charsDecoded--;
		}
		if (chars.Length >= 2 && chars[chars.Length - 2] == '=') {
			charsDecoded--;
		}
		if (chars.Length >= 3 && chars[chars.Length - 3] == '=') {
			charsDecoded--;
		}
		
		Byte[] bytes   = new Byte[charsDecoded];
		uint   count   = 0;
		
		Byte[] quad    = new Byte[4];
		Byte[] triplet = new Byte[3];
		
		char[] b64chars = (URLSafe ?
		                   BASE64URL_CHARS.ToCharArray() :
		                   BASE64_CHARS.ToCharArray()
		                   );
		
		for( uint i=0; i<data.Length; i += 4) {
			
			for (uint j=0; j<4 && i+j<data.Length; j++) {
				quad[j] = (Byte) Array.IndexOf(b64chars, chars[i + j] );
			}
			
			triplet[0] = (Byte) ((quad[0] << 2) + ((quad[1] & 0x30) >> 4));
			triplet[1] = (Byte) (((quad[1] & 0xf) << 4) + ((quad[2] & 0x3c) >> 2));
			triplet[2] = (Byte) (((quad[2] & 0x3) << 6) + quad[3]);

			for (uint j=0; j<triplet.Length && count < bytes.Length; j++) {				
				// Output for a quad stops at its first padding index, and count never passes the
				// sized array. For "TQ==", quad[2] is 64, so only the first byte, 0x4D, is kept.
				if (quad[j+1] == 64) {
					break;
				}
				bytes[count++] = triplet[j];
			}
		} 
		
		return bytes;	
	}

}
