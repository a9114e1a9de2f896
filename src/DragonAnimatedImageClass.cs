using UnityEngine;
using UnityEngine.Serialization;
using AssetBundles;
using lib.utils;

/// <summary>
/// Shows the dragon as a combined skinned mesh with its own material copy. The base image is hidden
/// while the mesh is shown, and SetSilhouette brings it back.
/// </summary>
public class DragonAnimatedImageClass : DragonUIRepresentation
{
 private static readonly string	BaseColourShaderPropertyName = "_BaseColor";
 private static readonly string	SpotColourShaderPropertyName = "_SpotColor";
 private static readonly string	SpotTextureShaderPropertyName = "_SpotTex";
 private static readonly string AlphaValueShaderPropertyName = "_Alpha";

	// The shader hashes for the properties internal to our material
 private static int BaseColourShaderPropertyID;
 private static int SpotColourShaderPropertyID;
 private static int SpotTextureShaderPropertyID;
 private static int AlphaValueShaderPropertyID;
 private static bool HasShaderHashBeenComputed = false;

#pragma warning disable 649
	[SerializeField] private	 UnityEngine.UI.Image		_baseImage;
	[SerializeField][FormerlySerializedAs("_SkinnedMeshCombiner")] private	 SkinnedMeshCombiner					_skinnedMeshCombiner;
	[SerializeField][FormerlySerializedAs("wantedSortingOrder")] private	 int							sortingOrder = 1;
#pragma warning restore 649

	private  SkinnedMeshRenderer				_bodySpriteMeshInstance; // assigned in script when the Mesh Combiner creates it

	private Color lastKnownBaseColor;
	private Color lastKnownPatternColor;
	private int lastKnownPatternIndex;
	private bool flagSetColorsAndSkinCalled = false;

 [SerializeField]	private float		_initAlpha				= 1.0f;

	void Update()
	{
		//pseudo isDirty thing - revert back to normal dragon then hacked back into colored version.

		if (flagSetColorsAndSkinCalled)
			{
			CombineMeshAndSetColoursAndSkin( lastKnownBaseColor, lastKnownPatternColor, lastKnownPatternIndex, _initAlpha);
			}
	}

	public override void SetColorsAndSkin( Color inBaseColor, Color inPatternColor, int inPatternIndex )
	{
		// The values are kept so Update can apply them again if the combiner is not ready yet.
		flagSetColorsAndSkinCalled = true;
		lastKnownBaseColor = inBaseColor;
		lastKnownPatternColor = inPatternColor;
		lastKnownPatternIndex = inPatternIndex;
		CombineMeshAndSetColoursAndSkin( inBaseColor, inPatternColor, inPatternIndex, _initAlpha);
	}

	private static void	ComputeShaderHash()
	{
		// The IDs are static and shared by all instances, so they are computed only once.
		if( HasShaderHashBeenComputed ) return;
		HasShaderHashBeenComputed	= true;
		BaseColourShaderPropertyID		= Shader.PropertyToID( BaseColourShaderPropertyName );
		SpotColourShaderPropertyID		= Shader.PropertyToID( SpotColourShaderPropertyName );
		SpotTextureShaderPropertyID		= Shader.PropertyToID( SpotTextureShaderPropertyName );
		AlphaValueShaderPropertyID		= Shader.PropertyToID( AlphaValueShaderPropertyName );
	}

	private	void	CombineMeshAndSetColoursAndSkin ( Color inBaseColor, Color inPatternColor, int inPatternIndex, float inAlpha )
	{
		_skinnedMeshCombiner.gameObject.SetActive(true);
		// Bail out only when the combiner is neither active nor already combined. The flag stays
		// set, so Update tries again next frame.
		if (!_skinnedMeshCombiner.isActiveAndEnabled && !_skinnedMeshCombiner.isMeshCombined )
			return;
		
		flagSetColorsAndSkinCalled = false;
		if (_baseImage != null)
			_baseImage.gameObject.SetActive(false);

		_skinnedMeshCombiner.CombinedMeshSortingOrder = sortingOrder;
		_skinnedMeshCombiner.CombineMesh();
		_bodySpriteMeshInstance = _skinnedMeshCombiner.GetComponent<SkinnedMeshRenderer>();

		// Every call makes a new copy of the material, so colour changes reach only this dragon
		// and not other renderers using the original.
		Material	instanceMaterial	= new UnityEngine.Material( _bodySpriteMeshInstance.sharedMaterial );

		// Defensive sanity check: Compute the shader hash if we haven't already done so
		ComputeShaderHash();

		// Assign a new material instance unique to this dragon as a modifyable instance
		_bodySpriteMeshInstance.sharedMaterial	= instanceMaterial;

		// Apply our property modifications to our shader
		_bodySpriteMeshInstance.sharedMaterial.SetColor( BaseColourShaderPropertyID, inBaseColor );
		_bodySpriteMeshInstance.sharedMaterial.SetColor( SpotColourShaderPropertyID, inPatternColor );
		_bodySpriteMeshInstance.sharedMaterial.SetTexture( SpotTextureShaderPropertyID, AssetBundleManager.LoadSprite( "zk2_server_skins", "dragonSkin" + Common.ZeroPad( inPatternIndex, 2 ) ).texture );

		// Alpha goes through the property so it lands on the new material instance, which has to
		// be assigned first.
		alpha = inAlpha;
	}

	public override float alpha
	{
		get
		{
			if( !HasShaderHashBeenComputed ) ComputeShaderHash(); // Compute the shader hash if we haven't already done so

			if( _bodySpriteMeshInstance != null )
			{
				return _bodySpriteMeshInstance.sharedMaterial.GetFloat( AlphaValueShaderPropertyID );
			}
			// Before the first successful combine there is no renderer, so alpha reads as 0 and
			// writes are ignored.
			return 0.0f;
		}

		set
		{
			if( !HasShaderHashBeenComputed ) ComputeShaderHash(); // Compute the shader hash if we haven't already done so
			if( _bodySpriteMeshInstance != null )
			{
				_bodySpriteMeshInstance.sharedMaterial.SetFloat( AlphaValueShaderPropertyID, (value) );
			}
		}
	}

	/// <summary>
	/// This does not clear a pending retry. If one is pending, Update will reactivate the combiner
	/// on the next frame.
	/// </summary>
	public override void SetSilhouette()
	{
		if( _baseImage != null )
		{
			_baseImage.gameObject.SetActive( true );
		}

		if( _skinnedMeshCombiner != null )
		{
			 _skinnedMeshCombiner.gameObject.SetActive( false );
		}

	}

}
