/*
 * Draws a dragon as three UI images: a base tinted with the base colour, a pattern image tinted
 * and given a skin sprite by index, and an overlay; the silhouette state darkens the base and
 * hides the other two.
 */
using UnityEngine;
using AssetBundles;
using lib.utils;

public class DragonImageClass : DragonUIRepresentation
{
#pragma warning disable 649
	[SerializeField]	private	 UnityEngine.UI.Image		_baseImage;
	[SerializeField]	private	 UnityEngine.UI.Image		_patternImage;
	[SerializeField]	private	 UnityEngine.UI.Image		_overlayImage;
#pragma warning restore 649

 public override void	SetColorsAndSkin( Color inBaseColor, Color inPatternColor, int inPatternIndex )
	{
		// SetSilhouette disables pattern and overlay together, so both are re-enabled before
		// colouring again.
		if( !_patternImage.enabled )
		{
			_patternImage.enabled		= true;
			_overlayImage.enabled		= true;
		}

		_baseImage.color			= inBaseColor;
		_patternImage.color			= inPatternColor;
		// The sprite name is "dragonSkin" plus the index passed through Common.ZeroPad with width
		// 2, loaded from the zk2_server_skins bundle.
		_patternImage.sprite		= AssetBundleManager.LoadSprite( "zk2_server_skins", "dragonSkin" + Common.ZeroPad( inPatternIndex, 2 ) );
	}

	public override void	SetSilhouette()
	{
		Color	black					= Color.black;
		// Black at 0.16 alpha leaves only a faint shape.
		black.a						= 0.16f;
		_baseImage.color			= black;
		_patternImage.enabled		= false;
		_overlayImage.enabled		= false;
	}
}
