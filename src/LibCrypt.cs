/*
 * Turns strings into Base64 AES-256-CBC ciphertext and back with a fixed key and IV read from the
 * hex constants. Whichever method is called first fills the shared static cipher, key and IV, and
 * each method sets its own padding before use. Decrypt reads both PKCS7 and zero padded input by
 * decrypting with no stripping and trimming afterwards.
 */
using System; 
using System.IO; 
using System.Text; 
using System.Security; 
using System.Security.Cryptography; 
using System.Collections.Generic;

public class LibCrypt { 
	private const string CRYPT_KV = "8f501f4b3710adac8bd80d95b90cd67f3d99fa9455fab4ab796411879df0cc46";
	private const string CRYPT_IV = "5e0f4d3567b8a1bdc24586783335a674";

	/// <summary>
	/// Filled by the first Encrypt or Decrypt call and reused by both.
	/// </summary>
	private static byte[] iv_byte = null;
	private static byte[] key_byte = null;
	private static AesManaged aes = null;

	public static String Encrypt(string data) {
		if (data == null) return null;
		if (data == string.Empty) return string.Empty;

		if (aes == null) {
			aes = new AesManaged ();
			aes.Padding = PaddingMode.PKCS7;
			aes.Mode = CipherMode.CBC;
			aes.KeySize = 256;
			aes.BlockSize = 128;
		}

		if (key_byte == null) { 
			key_byte = hex2byte(CRYPT_KV); 
			iv_byte = hex2byte(CRYPT_IV); 
		}

		byte[] srcdata = System.Text.Encoding.UTF8.GetBytes(data); 
		byte[] encodeValue;

		// The cipher is shared with Decrypt, which sets its own padding.
		aes.Padding = PaddingMode.PKCS7;
		using (ICryptoTransform encryptor = aes.CreateEncryptor(key_byte, iv_byte)) {
			using (MemoryStream mst = new MemoryStream()) {
				using (CryptoStream cs = new CryptoStream(mst, encryptor, CryptoStreamMode.Write)) {
					cs.Write(srcdata, 0, srcdata.Length);
					cs.FlushFinalBlock(); 
				}
				encodeValue = mst.ToArray();
			} 
		} 

		return(System.Convert.ToBase64String(encodeValue)); 
	} 

	public static string Decrypt(string data) {
		
		if (data == null) return null;
		if (data == string.Empty) return string.Empty;

		if (aes == null) {
			aes = new AesManaged ();
			aes.Padding = PaddingMode.Zeros;
			aes.Mode = CipherMode.CBC;
			aes.KeySize = 256;
			aes.BlockSize = 128;
		}

		if (key_byte == null) {
			key_byte = hex2byte (CRYPT_KV);
			iv_byte = hex2byte (CRYPT_IV);
		}

		byte[] srcdata = null;
		byte[] destdata = null;

		try {
			srcdata = System.Convert.FromBase64String (data);
		} catch (Exception) {
			// Input that isn't Base64 is returned unchanged instead of failing.
			return data;
		}

		// With zero padding no bytes are stripped, so the plaintext is exactly as long as the
		// ciphertext.
		destdata = new byte[srcdata.Length]; 

		// Zero padding strips nothing, so both zero padded and PKCS7 padded data are read (see below).
		aes.Padding = PaddingMode.Zeros;
		ICryptoTransform decryptor = aes.CreateDecryptor(key_byte, iv_byte);

		try { 
			using (MemoryStream mst = new MemoryStream(srcdata)) {
				using (CryptoStream cs = new CryptoStream(mst, decryptor, CryptoStreamMode.Read)) {
					cs.ReadAtLeast(destdata, destdata.Length, false);
				}
			}
		} finally {
			if (decryptor != null) {
				decryptor.Dispose (); 
				decryptor = null; 
			} 
		} 

		int nullpos = 0;
		// Finds the last nonzero byte; the loop stops at index 0, so an all-zero result still
		// keeps one byte.
		for (nullpos = destdata.Length - 1; nullpos > 0; nullpos--) {
			if (Convert.ToInt32(destdata[nullpos]) != 0) {
				break;
			} 
		} 
		// PKCS7 padding (Encrypt's): the last byte n, 1 to 16, repeated n times.
		int padlen = destdata.Length > 0 ? destdata[destdata.Length - 1] : 0;
		// Example: "abc" PKCS7 padded to 16 bytes ends in thirteen 13s, so padpos walks from 3 to
		// 16, nullpos becomes 2 and three bytes are kept; zero padded data ends in 0 and skips
		// this check.
		if (padlen >= 1 && padlen <= 16 && padlen <= destdata.Length) {
			int padpos = destdata.Length - padlen;
			while (padpos < destdata.Length && destdata[padpos] == padlen) {
				padpos++;
			}
			if (padpos == destdata.Length) {
				nullpos = destdata.Length - padlen - 1;
			}
		}

		byte[] totalbyte = new byte[nullpos + 1];
		System.Buffer.BlockCopy(destdata, 0, totalbyte, 0, nullpos + 1); 
		return System.Text.Encoding.UTF8.GetString(totalbyte);

	} 

	/// <summary>
	/// Reads two hex digits per byte, e.g. "0aff" gives {10, 255}; an odd-length string makes
	/// Substring throw on the final digit.
	/// </summary>
	public static byte[] hex2byte(string hex_string) {
		byte[] destdata = null; 
		List<string> hexlist = new List<string> ();

		while (hex_string.Length > 0) {
			hexlist.Add (hex_string.Substring (0, 2));
			hex_string = hex_string.Substring (2);
		}

		destdata = new byte[hexlist.Count];
		for (int loop = 0; loop < hexlist.Count; loop++) {
			destdata [loop] = (byte)(Convert.ToInt32 (hexlist [loop], 16));
		}
			
		return destdata;
	} 
}
