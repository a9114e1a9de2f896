/*
 * ProcessCacheTableData has to run before loads, because it fills the shared hash table that
 * LoadFromCacheOrDownload checks. Each load first tries the cached file, then downloads through
 * URLLoader, verifies the bytes, writes them to the cache folder and reports once through the
 * handler. That report comes at once for a cache hit or a missing CDN root, but only after the
 * download finishes otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using SimpleJSON;
using UnityEngine;

namespace lib.utils
{
	// Server files (data, language, asset bundles) kept on the device under persistentDataPath/cache.
	// The server's version table gives each file's MD5 (hex); a cached copy is used while it matches,
	// otherwise the file is downloaded from the CDN's cache folder and checked against it.
	public static class WWWCacheLoader
	{
		public enum FileLoadOutcome
		{
			SUCCESS,
			ERROR_DOWNLOAD_FAILED,
			ERROR_HASH_MISMATCH
		}

		public delegate void LoadCompleteHandler(string inFilename, byte[] inBytes, FileLoadOutcome inOutcome, string inMsg);

		private static readonly Dictionary<string, string> _hashes = new Dictionary<string, string>();

		private static string Folder
		{
			get { return Path.Combine(Application.persistentDataPath, "cache"); }
		}

		// The table maps each file name to the MD5 of its current version.
		public static void ProcessCacheTableData(JSONClass inTable)
		{
			// Each table replaces the previous one, so a file left out of it has no hash
			// afterwards.
			_hashes.Clear();
			foreach (string filename in inTable.keys)
			{
				_hashes[filename] = inTable[filename].Value;
			}
		}

		public static void LoadFromCacheOrDownload(string inFilename, LoadCompleteHandler inOnComplete, int inMaxAttempts, float inTimeoutSeconds = 30f)
		{
			string expectedHash;
			_hashes.TryGetValue(inFilename, out expectedHash);
			string path = Path.Combine(Folder, inFilename);
			// A file with no hash never uses its cached copy and always downloads, and the
			// download is then accepted unchecked.
			if (expectedHash != null && File.Exists(path))
			{
				byte[] cached = File.ReadAllBytes(path);
				// A cached copy that fails the check falls through to a download, which overwrites
				// it.
				if (IsHash(cached, expectedHash))
				{
					inOnComplete(inFilename, cached, FileLoadOutcome.SUCCESS, string.Empty);
					return;
				}
			}
			if (ServerInterfaceClass.RootCDN_URL == null)
			{
				inOnComplete(inFilename, null, FileLoadOutcome.ERROR_DOWNLOAD_FAILED, "No server to download " + inFilename + " from");
				return;
			}
			URLLoader loader = URLLoader.Make();
			loader.LoadSucceededEvent += delegate
			{
				byte[] bytes = loader.www.bytes;
				if (expectedHash != null && !IsHash(bytes, expectedHash))
				{
					inOnComplete(inFilename, null, FileLoadOutcome.ERROR_HASH_MISMATCH, "Hash mismatch for " + inFilename);
					return;
				}
				try
				{
					Directory.CreateDirectory(Folder);
					File.WriteAllBytes(path, bytes);
				}
				catch (Exception e)
				{
					Common.OutputAppendText("WWWCacheLoader: could not cache " + inFilename + ": " + e.Message);
				}
				inOnComplete(inFilename, bytes, FileLoadOutcome.SUCCESS, string.Empty);
			};
			loader.LoadFailedEvent += delegate
			{
				// After a time-out www is null, so the message carries no error text.
				inOnComplete(inFilename, null, FileLoadOutcome.ERROR_DOWNLOAD_FAILED, "Could not download " + inFilename + (loader.www != null ? ": " + loader.www.error : string.Empty));
			};
			loader.Load(ServerInterfaceClass.RootCDN_URL + "cache/" + inFilename, inMaxAttempts, 0f, inTimeoutSeconds);
		}

		private static bool IsHash(byte[] inBytes, string inHash)
		{
			using (MD5 md5 = MD5.Create())
			{
				// BitConverter gives "AB-CD-…", so removing the dashes leaves 32 hex digits, and
				// the case-insensitive comparison accepts a lowercase table entry too.
				string hash = BitConverter.ToString(md5.ComputeHash(inBytes)).Replace("-", string.Empty);
				return string.Equals(hash, inHash, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
