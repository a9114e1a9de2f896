/*
 * Writes, reads, lists and deletes files in one flat folder. Every name passes through PathOf,
 * which keeps only the file-name part, so any name given with directories still lands directly in
 * the folder. Failed writes are logged through Common.OutputAppendText at trace level and reported
 * as false. Deleting goes by each file's last write time in UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace lib.utils
{
	// Files kept on the device under persistentDataPath/NORRATRACache.
	public static class NORRATRACache
	{
		private static string Folder
		{
			get { return Path.Combine(Application.persistentDataPath, "NORRATRACache"); }
		}

		private static string PathOf(string inFilename)
		{
			return Path.Combine(Folder, Path.GetFileName(inFilename));
		}

		public static bool WriteIntoNORRATRACache(string inFilename, byte[] inBytes)
		{
			try
			{
				// Creates the folder on first write; does nothing when it exists.
				Directory.CreateDirectory(Folder);
				File.WriteAllBytes(PathOf(inFilename), inBytes);
				return true;
			}
			catch (Exception e)
			{
				Common.OutputAppendText("NORRATRACache: could not write " + inFilename + ": " + e.Message);
				return false;
			}
		}

		public static Texture2D GenerateTexture2DFromCache(string inFilename)
		{
			string path = PathOf(inFilename);
			if (!File.Exists(path))
			{
				return null;
			}
			// Starts as a 2×2 placeholder; LoadImage resizes it to the decoded image. Returns null
			// if the file is missing or its bytes do not decode.
			Texture2D texture = new Texture2D(2, 2);
			return texture.LoadImage(File.ReadAllBytes(path)) ? texture : null;
		}

		public static string[] GetCachedFilenamesByPrefix(string inPrefix, bool inRemovePrefix)
		{
			List<string> names = new List<string>();
			if (Directory.Exists(Folder))
			{
				// Uses a wildcard pattern; with no folder the result is an empty array.
				foreach (string path in Directory.GetFiles(Folder, inPrefix + "*"))
				{
					string name = Path.GetFileName(path);
					names.Add(inRemovePrefix ? name.Substring(inPrefix.Length) : name);
				}
			}
			return names.ToArray();
		}

		public static void ClearAllFilesInNORRATRACache()
		{
			// Every write time is earlier than DateTime.MaxValue, so this deletes every file.
			ClearFilesOlderThan(DateTime.MaxValue);
		}

		public static void ClearExpiredFilesInNORRATRACache(int inExpiryInDays)
		{
			// With 7, files last written more than seven days before now are deleted.
			ClearFilesOlderThan(DateTime.UtcNow.AddDays(-inExpiryInDays));
		}

		private static void ClearFilesOlderThan(DateTime inTimeUtc)
		{
			if (!Directory.Exists(Folder))
			{
				return;
			}
			foreach (string path in Directory.GetFiles(Folder))
			{
				if (File.GetLastWriteTimeUtc(path) < inTimeUtc)
				{
					File.Delete(path);
				}
			}
		}
	}
}
