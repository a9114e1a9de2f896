/*
 * Rock decoration that parents itself under the rock holder and maps alpha onto the sprite colour.
 * It picks its sprite from five images, loaded once into a static array shared by all rocks.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class DecorationRockClass : DecorationClass
{
	private static Sprite[] Images;

	public override void Initialise()
	{
		// The images are loaded only by the first rock that initialises.
		if( Images == null )
		{
			Images = new Sprite[5];

			Images[0] = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Set3_BD_Rock1", false );
			Images[1] = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Set3_BD_Rock2", false );
			Images[2] = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Set3_BD_Rock3", false );
			Images[3] = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Set3_BD_Rock4", false );
			Images[4] = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Set3_BD_Rock5", false );
		}

		transform.SetParent( PondClass.Obj.GetHolder( PondClass.eHolder.Rock ).transform );
		base.Initialise();
	}

	public override void RunTimeReset( DecoratorPlacementClass inPlacement )
	{
		base.RunTimeReset( inPlacement );

		int rockOffset = 4;	// compensate for the plants in the shared enum
		// Asset values 4 to 8 map to indices 0 to 4, so value 6 selects Images[2]; any other value
		// falls outside the array.
		int rockIdx = (int)inPlacement.asset - rockOffset;
		_renderer.sprite = Images[rockIdx];	
	}

	public override float alpha 
	{
		get
		{
			return _renderer.color.a;
		}
		set
		{
			Color temp = _renderer.color;
			temp.a = Mathf.Clamp01(value);
			_renderer.color = temp;
		}
	}
}
