using UnityEngine;

// The device's screen against the game's internal layout size, and how this build was made.
public class DeviceDetailsClass
{
	public static DeviceDetailsClass Obj;

	private const uint CLIENT_LOCATION = 2u;

	private readonly int _internalWidth;
	private readonly int _internalHeight;

	private DeviceDetailsClass(int inInternalWidth, int inInternalHeight)
	{
		_internalWidth = inInternalWidth;
		_internalHeight = inInternalHeight;
	}

	public static void Make(int inInternalWidth, int inInternalHeight)
	{
		Obj = new DeviceDetailsClass(inInternalWidth, inInternalHeight);
	}

	public int InternalWidth
	{
		get { return _internalWidth; }
	}

	public int InternalHeight
	{
		get { return _internalHeight; }
	}

	public int Height
	{
		get { return Screen.height; }
	}

	// Device pixels per internal unit.
	public float ScaleFactor
	{
		get { return Screen.height > 0 ? Screen.height / (float)_internalHeight : 1f; }
	}

	// Art resolution: 2 on screens at least one and a half times the internal size, else 1.
	public int ContentScaleFactor
	{
		get { return ScaleFactor >= 1.5f ? 2 : 1; }
	}

	public string ContentScaleFactorAsString
	{
		get { return ContentScaleFactor + "x"; }
	}

	// Half the screen's width and height in pond units.
	public Vector2 ScreenSizeInWorldUnits
	{
		get { return new Vector2(_internalWidth * 0.5f, _internalHeight * 0.5f); }
	}

	public uint ClientLocation
	{
		get { return CLIENT_LOCATION; }
	}

	public bool InReleaseMode
	{
		get { return !Debug.isDebugBuild; }
	}

	public string Platform
	{
		get { return Application.platform.ToString(); }
	}
}
