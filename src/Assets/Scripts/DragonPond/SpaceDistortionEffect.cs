/*
 * Draws everything on the "Space" layer through a screen-space distortion pass. Awake orders the
 * cameras: this object's camera renders first at depth -2, and the dragon pond camera follows at
 * -1, clearing only depth so the pond draws over it. The distortion camera stays disabled and is
 * rendered by hand. SetActive(true) must run before frames are drawn, since it creates the
 * textures used by OnPreRender and OnPostRender. Each frame the space image goes into a full-size
 * texture, and OnPostRender blits it to the screen through the material, with the quarter-size
 * distortion texture bound to it.
 */
using UnityEngine;
public class SpaceDistortionEffect : MonoBehaviour {
    [SerializeField] private Camera _dragonPondCam;
    [SerializeField] private Camera _distortionCam;
    [SerializeField] private Material _spaceDistortionMat;

    private Camera _spaceCam;
    private RenderTexture _distortionRT;
    private RenderTexture _spaceRT;
    private LayerMask _SpaceLayerMask = 0;

    #region MonoBehaviour Methods
    private void Awake() {
        _spaceCam = gameObject.GetComponent<Camera>();

        // Single-bit mask for the layer named "Space", used to add that layer to or remove it from
        // the pond camera's culling mask.
        _SpaceLayerMask = 1 << LayerMask.NameToLayer("Space");

        _distortionCam.enabled = false;
        _distortionCam.targetTexture = _distortionRT;
        // Lower depth renders first, so the pond scene is composited over the distorted space
        // image already on screen.
        _dragonPondCam.clearFlags = CameraClearFlags.Depth;
        _dragonPondCam.depth = -1f;
        _spaceCam.depth = -2f;
    }
#endregion

    public void UpdateCameraSizes(float inOrthographicSize) {
        // The distortion and pond cameras share one orthographic size, so the distortion texture
        // lines up with the pond view.
        _distortionCam.orthographicSize = inOrthographicSize;
        _dragonPondCam.orthographicSize = inOrthographicSize;
    }
    public void ToggleEffect(bool inIsOn) {
        if(inIsOn) {
            _spaceCam.gameObject.SetActive(true);
            _distortionCam.gameObject.SetActive(true);
            _dragonPondCam.clearFlags = CameraClearFlags.Depth;
            // With the effect on, the Space layer is removed from the pond camera (mask & ~space),
            // so space is seen only through the distortion blit.
            _dragonPondCam.cullingMask = _dragonPondCam.cullingMask & ~_SpaceLayerMask;
        } else {
            _spaceCam.gameObject.SetActive(false);
            _distortionCam.gameObject.SetActive(false);
            // With the effect off, the pond camera clears to black and draws the Space layer
            // itself (mask | space), undistorted.
            _dragonPondCam.clearFlags = CameraClearFlags.SolidColor;
            _dragonPondCam.backgroundColor = Color.black;
            _dragonPondCam.cullingMask = _dragonPondCam.cullingMask | _SpaceLayerMask;
        }
    }
    public void SetActive(bool inActive) {
        if(inActive) {
            // CreateRenderTexture releases any earlier textures first, and the distortion camera
            // is then pointed at the new distortion texture.
            CreateRenderTexture();
            _distortionCam.targetTexture = _distortionRT;
        } else {
            ReleaseRenderTextures();
        }
    }
#region Private Methods
    private void ReleaseRenderTextures() {
        if (_spaceRT != null) {
            _spaceRT.Release();
        }
        if (_distortionRT != null) {
            _distortionRT.Release();
        }
    }
    private void CreateRenderTexture() {
        ReleaseRenderTextures();

        // Full screen resolution with a 16-bit depth buffer.
        _spaceRT = new RenderTexture(Screen.width,
            Screen.height,
            16, RenderTextureFormat.Default);
        _spaceRT.wrapMode = TextureWrapMode.Repeat;

        // Quarter resolution without depth, using integer division: a 1920x1080 screen gives
        // 480x270.
        _distortionRT = new RenderTexture(Screen.width / 4,
            Screen.height / 4,
            0, RenderTextureFormat.Default);
        _distortionRT.wrapMode = TextureWrapMode.Repeat;
    }

    private void OnPreRender() {
        // Sends this camera's output for the current frame into _spaceRT instead of the screen.
        _spaceCam.targetTexture = _spaceRT;
    }

    private void OnPostRender() {
        // Order matters: fill the distortion texture, bind it as _DistortionTex, restore the
        // camera's target, then blit the space image to the screen (null destination) through the
        // material.
        _distortionCam.Render();
        _spaceDistortionMat.SetTexture("_DistortionTex", _distortionRT);
        _spaceCam.targetTexture = null;
        Graphics.Blit(_spaceRT, null, _spaceDistortionMat);
    }
#endregion
}
