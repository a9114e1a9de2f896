using UnityEngine;

/**
 * To have Dragons displayed to the UI as either a 2D sprite or a composite of meshes and shaders we need a new
 * common dragon UI representation not bound to any specific implementation detail in order to switch between these configurations.
 */
public abstract class DragonUIRepresentation : EasyMonoBehaviour
{
	/**
	 * Sets the dragon colors to the specified parameters.:
	 * Base color is the color the base dragon sprite is colored as.
	 * Pattern color is the color the spot sprite is colored as.
	 * Pattern index is an index between 1 and 50 (inclusive)*/
	public abstract void SetColorsAndSkin(Color inBaseColor, Color inPatternColor, int inPatternIndex);

	/**
	 * Display the dragon UI representation as a silhouette, typically used when the dragon head is to be displayed in the UI but the player has not collected the associated dragon fact for example.
	 * This doesn't work for a dragon as a 3D representation so would probably fallback to our regular 2D solution for that case.
	 */
	public abstract void SetSilhouette();
}
