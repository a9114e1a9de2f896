/*
 * A flower decoration that can hold a treasure item. Initialise loads its texture from an asset
 * bundle, parents it under the flower holder and records its size. RunTimeReset rewinds the
 * opening animation and clears the item. Open plays the animation and asks the treasure manager
 * whether to give the flower an item.
 */
using UnityEngine;
using AssetBundles;

[RequireComponent(typeof(AnimationAddOn))]
public class FlowerTreasureClass : DecorationClass 

{
    private Animation _animation;
    [SerializeField] private SkinnedMeshRenderer _flowerMesh;

    public static int DISTANCE_TO_OPEN = 150;
    
    string _item;

    bool _isOpen = false;

    public string Item { set { _item = value; } }
	
    public bool HasItem { get { return (_item == string.Empty) ? false : true; } }

    /// <summary>
    /// Static, so a failed animation is reported once for all flowers, not once per flower.
    /// </summary>
    static bool _flowerAnimationBugReported = false;

    public override void Initialise()
    {
        _flowerMesh.material.mainTexture = AssetBundleManager.LoadAsset<Texture>("zkassets", "FlowerTexture");

        transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.Flower).transform);

        // The larger of the mesh's world-bounds width and height is stored in the inherited
        // _maxWidthHeight.
        _maxWidthHeight = Mathf.Max(_flowerMesh.bounds.size.x, _flowerMesh.bounds.size.y);

        _animation = GetComponent<Animation>();
    }
    
    public override void RunTimeReset(DecoratorPlacementClass inPlacement)
    {
        base.RunTimeReset(inPlacement);

        // Sampling the clip at time 0 and stopping shows the flower in its first, closed pose.
        _animation.clip.SampleAnimation(this.gameObject, 0.0f);
        _animation.Stop();
        _isOpen = false;

        _item = string.Empty;
    }

    public void Open()
    {
        // A flower opens at most once between resets, and only while active in the hierarchy. The
        // item request happens only when the animation actually starts.
        if (!_isOpen && this.gameObject.activeInHierarchy)
        {
            if (_animation.Play())
            {
                _isOpen = true;

                TreasureManagerClass.Obj.MaybeGiveItemToFlower(this);
            }
            else if (!_flowerAnimationBugReported)
            {
                GameClass.HandleError("Flower didn't open because animation would not play!!", true);
                _flowerAnimationBugReported = true;
            }
        }
    }

    public void ShowTreasure()
    {
        TreasureManagerClass.Obj.DisplayTreasure();
    }

    public void RemoveItem()
    {
        TreasureManagerClass.Obj.RemoveItemFromFlower(this);
    }

    public override float alpha
    {
        get
        {
            return _flowerMesh.material.color.a;
        }
        set
        {
            Color c = _flowerMesh.material.color;
            // Alpha is clamped to [0, 1] before being written to the material colour.
            c.a = Mathf.Clamp01(value);
            _flowerMesh.material.color = c;
        }
    }


}
