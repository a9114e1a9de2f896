/*
 * Flipbook animation for a RawImage or, failing that, a MeshRenderer. A coroutine started on
 * enable steps through a texture array at framesPerSecond and assigns each frame to whichever
 * target Start found. The array is static, so SetTextures on any instance changes the frames for
 * every instance, while each instance keeps its own frame index.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;



namespace lib.utils
{
    class AnimatedTextureUV : MonoBehaviour
    {
        private Material _material = null;
        private RawImage _rawImage = null;

        private IEnumerator _updateTiling;

        private static Texture[] _textures = null;

        private int index = 0;

        // animation speed parameters
        public float framesPerSecond = 12f;

        // source animation texture details
        public float TextureScaleX = 3;
        public float TextureScaleY = 1.5f;

        // Use this for initialization
        void Start()
        {
            // With TextureScaleX 3 and TextureScaleY 1.5, the tile scale is about (0.333, 0.667).
            // It is applied only to the mesh material.
            Vector2 uvAnimationTileScale = new Vector2(1.0f / TextureScaleX, 1.0f / TextureScaleY);

            _material = null;
            RawImage rawImage = GetComponent<RawImage>();
            if (rawImage != null)
            {
                _rawImage = rawImage;
                // The RawImage shows the left 0.7 (0.05 × 14) of the texture's width and its full
                // height.
                _rawImage.uvRect = new Rect(0.0f, 0.0f, (0.05f * 14) , 1f);
            }
            else
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    _material = meshRenderer.material;
                    _material.SetTextureScale("_MainTex", uvAnimationTileScale);
                }
            }
        }

        /// <summary>
        /// Starts a fresh coroutine on each enable and keeps its handle so OnDisable can stop it.
        /// </summary>
        void OnEnable()
        {
            StartCoroutine(_updateTiling = updateTiling());
        }

        void OnDisable()
        {
            if (_updateTiling != null)
            {
                StopCoroutine(_updateTiling);
            }
        }

        /// <summary>
        /// Advances the index before showing a frame, so after a fresh start the first frame shown
        /// is index 1, wrapping to 0 past the end. While no textures are set, it just waits. At 12
        /// fps each wait is about 0.083 seconds.
        /// </summary>
        IEnumerator updateTiling()
        {
            while (true)
            {
                if (_textures != null)
                {

                        index++;
                        if (index >= _textures.Length)
                            index = 0;
                  

                    if (_material != null)
                    {
                        _material.mainTexture = _textures[index];
                    }
                    if (_rawImage != null)
                    {
                        _rawImage.texture = _textures[index];
                    }
                }
                //wait for next frame
                yield return new WaitForSeconds(1.0f / framesPerSecond);
            }
        }
        public Texture[] GetTextures()
        {
            return _textures;
        }


        public void SetTextures(Texture[] inTexture)
        {
            _textures = inTexture;
        }
    }
}
