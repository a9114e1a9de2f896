/*
 * Holds a user's uid, platform id, display name and picture URL. Clear resets the ids to null and
 * the two text fields to empty strings, which matches the initial values.
 */
using UnityEngine;

public class UserProfileClass
{
	#region Variables
	private string _uid;
	private string _platformId;
	private string _name				= string.Empty;
	private string _pictureUrl			= string.Empty;
	#endregion
	
	#region Startup
	public UserProfileClass()
	{
	}
	#endregion

	#region Properties
	public string Uid
	{
		get 
		{
			return _uid;
		}
		set
		{
			_uid		= value;
		}
	}
	
	public string PlatformId
	{
		get 
		{
			return _platformId;
		}
		set
		{
			_platformId	= value;
		}
	}
	
	public string Name
	{
		get 
		{
			return _name;
		}
		set
		{
			_name		= value;
		}
	}
	
	public string PictureUrl
	{
		get 
		{
			return _pictureUrl;
		}
		set
		{
			_pictureUrl	= value;
		}
	}
	#endregion
	
	#region Common
	public void Clear()
	{
		_uid					= null;
		_platformId				= null;
		_name					= string.Empty;
		_pictureUrl				= string.Empty;
	}
	#endregion
}
