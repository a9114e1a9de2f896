/*
 * Page-indicator dot that takes its sprite and alpha from two flags: selected wins, then
 * collected, then missing. The sprites load once from the zkassets bundle on the first Initialise
 * and are shared by all instances; the collected look reuses the selected sprite at half alpha.
 * Initialise must run before either flag is set, since UpdateImage uses the Image it fetches.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

public class ToggleIndicator : EasyMonoBehaviour
{
	private int _index;
	public event System.EventHandler TouchEvent;

	static Sprite _selectedSprite;
	static Sprite _unselectedMissingSprite;
	static Sprite _unselectedCollectedSprite;
	
	const float _selectedAlpha = 1.0f;
	const float _unselectedMissingAlpha = 1.0f;
	const float _unselectedCollectedAlpha = 0.5f;
	
	bool _isSelected;
	bool _isCollected;

	Image _imageComponent;
	
	public void Initialise (int inIndex)
	{
		name = "toggle_" + inIndex.ToString();

		_index = inIndex;
		_imageComponent = GetComponent<Image>();
		
		if (_selectedSprite == null)
		{
			_selectedSprite = AssetBundleManager.LoadSprite("zkassets", "page-indicator-selected-skin", false);
			_unselectedMissingSprite = AssetBundleManager.LoadSprite("zkassets", "page-indicator-normal-skin", false);
			_unselectedCollectedSprite = _selectedSprite;
		}
		
		_isSelected = false;
		_isCollected = false;
		
		UpdateImage();
	}
	
	public bool isSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			UpdateImage();
		}
	}
	
	public bool isCollected
	{
		get
		{
			return _isCollected;
		}
		set
		{
			_isCollected = value;
			UpdateImage();
		}
	}
	
	public void UpdateImage()
	{
		if (_isSelected)
		{
			_imageComponent.sprite = _selectedSprite;
			alpha = _selectedAlpha;
		}
		else if(_isCollected)
		{
			_imageComponent.sprite = _unselectedCollectedSprite;
			alpha = _unselectedCollectedAlpha;
		}
		else
		{
			_imageComponent.sprite = _unselectedMissingSprite;
			alpha = _unselectedMissingAlpha;
		}
	}
	
	/// <summary>
	/// Raises TouchEvent with this indicator as sender and null event args, and does nothing when
	/// there are no subscribers.
	/// </summary>
	public void TouchHandler()
	{
		if (TouchEvent != null)
		{
			TouchEvent(this, null);
		}
	}
	
	public int Index
	{
		get
		{
			return _index;
		}
	}
}
