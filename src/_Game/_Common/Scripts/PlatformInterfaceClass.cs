/*
 * Gives this install a lasting player id and describes the device. Initialise reads the saved id;
 * when there is none, it makes a GUID as 32 hex digits, stores it and saves PlayerPrefs. Uid calls
 * Initialise on first read. Exceptions are kept as text in Error instead of being thrown, so Uid
 * can return null after a failure and then retry on its next read.
 */
using System;
using UnityEngine;

// Who is playing on which device: the player's id is made once and kept in PlayerPrefs.
public static class PlatformInterfaceClass
{
	private const string UID_KEY = "platformUid";

	private static string _uid;

	public static string Error { get; private set; }

	public static void Initialise()
	{
		Error = null;
		try
		{
			_uid = PlayerPrefs.GetString(UID_KEY, string.Empty);
			if (string.IsNullOrEmpty(_uid))
			{
				_uid = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(UID_KEY, _uid);
				PlayerPrefs.Save();
			}
		}
		catch (Exception e)
		{
			Error = "PlatformInterfaceClass.Initialise: " + e.Message;
		}
	}

	public static string Uid
	{
		get
		{
			if (_uid == null)
			{
				Initialise();
			}
			return _uid;
		}
	}

	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	public static string DeviceString
	{
		get { return SystemInfo.deviceModel + " ^ " + SystemInfo.operatingSystem; }
	}
}
