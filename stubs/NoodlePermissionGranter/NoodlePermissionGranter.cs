// Stand-in for the NoodlePermissionGranter plugin: Android run-time permissions; a request is granted by the player and answered at once.
using System;
using System.Collections.Generic;

public static class NoodlePermissionGranter
{
	public enum NoodleAndroidPermission
	{
		WRITE_EXTERNAL_STORAGE,
		WRITE_EXTERNAL_FILE
	}

	private static readonly HashSet<NoodleAndroidPermission> _granted = new HashSet<NoodleAndroidPermission>();

	public static Action<bool> PermissionRequestCallback;

	public static bool IsPermissionGranted(NoodleAndroidPermission inPermission)
	{
		return _granted.Contains(inPermission);
	}

	public static void GrantPermission(NoodleAndroidPermission inPermission)
	{
		_granted.Add(inPermission);
		PermissionRequestCallback?.Invoke(true);
	}
}
