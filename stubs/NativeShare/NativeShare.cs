// Stand-in for the NativeShare plugin: there is no share sheet here, so each share (text and link) is kept in memory in Shares.
using System.Collections.Generic;
using UnityEngine;

public static class NativeShare
{
	public static readonly List<string[]> Shares = new List<string[]>();

	public static void ShareScreenshotWithText(Camera[] inCameras, int inWidth, int inHeight, string inText, out string outError, string inUrl)
	{
		Shares.Add(new[] { inText, inUrl });
		outError = null;
	}
}
