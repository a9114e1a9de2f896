/*
 * Makes a caustic overlay follow the main camera, using the material from a UI Image or
 * MeshRenderer. Each frame it scales the object with camera zoom and updates the texture tiling
 * and offset, so the pattern scrolls as the camera pans. It also advances a wrapping "_Timer"
 * shader value when present. Start must run before FrameUpdate, because TextureTransformation
 * divides by the camera size cached there.
 */
using UnityEngine;

public class WaterCausticClass : EasyMonoBehaviour
{
    private Material _material;
    [SerializeField]
    private float TextureScaleX = 1;
    [SerializeField]
    private float TextureScaleY = 1;
    private string _texturePropertyName = "_MainTex";
    private int _texturePropertyHash;

    #region Initialisation

    void Start()
    {
        UnityEngine.UI.Image img = gameObject.GetComponent<UnityEngine.UI.Image>();
        // A UI Image takes priority; with neither component, _material stays null and FrameUpdate
        // does nothing.
        if (img != null)
        {
            _material = img.material;
        }
        else
        {
            MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                _material = renderer.material;
            }
        }
        _texturePropertyHash = Shader.PropertyToID(_texturePropertyName);
        _initialTextureTiling = new Vector2(1.0f / TextureScaleX, 1.0f / TextureScaleY);
        // These baselines make later zoom a ratio: the object and its tiling scale by currentSize
        // / initialSize.
        _initialCamOrthoSize = Camera.main.orthographicSize;
        _initialImageScale = transform.localScale;
    }
    #endregion

    #region Frame Update

    public void FrameUpdate(float inElapsedSeconds, int inTicks)
    {
        if (_material)
        {
            TextureTransformation(Camera.main);

            if (_material.HasProperty("_Timer"))
            {
                // Advances by Unity's Time.deltaTime divided by 25; the method's inElapsedSeconds
                // argument is not used.
                _material.SetFloat("_Timer", _material.GetFloat("_Timer") + (Time.deltaTime / 25));

                // Wraps at 1 / _ScrollXSpeed. For example, a speed of 0.5 wraps at 2.0, which is
                // about 50 seconds of frame time.
                if (_material.GetFloat("_Timer") >= (1.0f / _material.GetFloat("_ScrollXSpeed")))
                {
                    _material.SetFloat("_Timer", 0);
                }
            }
        }
    }
    #endregion

    private float _initialCamOrthoSize;
    private Vector3 _initialImageScale;
    private Vector2 _initialTextureTiling;

    private void TextureTransformation(Camera targetCam)
    {
        float camX = targetCam.transform.localPosition.x;
        float camY = targetCam.transform.localPosition.y;
        // Centres the object on the camera; the offset below then supplies the apparent motion.
        x = camX;
        y = camY;
        // For example, zooming out from size 5 to 10 gives a camScale of 2, so the object and its
        // tiling both double and the texture keeps its on-screen density.
        float camScale = targetCam.orthographicSize / _initialCamOrthoSize;
        transform.localScale = _initialImageScale * camScale;
        Vector2 textureScale = _initialTextureTiling * camScale;
        // The camera position, divided by texture scale and InternalHeight, is wrapped to [0,1)
        // with % 1. Then (1 - tiling) / 2 keeps the scaled texture centred; for example, tiling
        // 0.5 adds 0.25.
        Vector2 textureOffset = new Vector2(((camX / TextureScaleX / DeviceDetailsClass.Obj.InternalHeight) % 1) + ((1 - textureScale.x) / 2), ((camY / TextureScaleY / DeviceDetailsClass.Obj.InternalHeight) % 1) + ((1 - textureScale.y) / 2));
        _material.SetTextureOffset(_texturePropertyHash, textureOffset);
        _material.SetTextureScale(_texturePropertyHash, textureScale);
    }
}
