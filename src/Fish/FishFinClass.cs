/*
 * Gives a fin sprite an idle flutter. Every 1 to 2 seconds it picks a new random horizontal scale,
 * between 60% and 100% of the scale at Initialise, and a new rotation between −20° and 0°.
 * FrameUpdate interpolates linearly toward these and darkens the colour as the fin turns.
 * Initialise records the starting rotation and scale, and takes the first SpriteRenderer and the
 * first ParticleSystem among the children as the glow. It must run before FrameUpdate, which
 * writes to the renderer. SetColor and AlphaOverride supply the base colour and the capped alpha
 * that FrameUpdate reuses.
 */
using System;
using UnityEngine;

public class FishFinClass : EasyMonoBehaviour {
    private const float FinAlpha = 0.7f;
    private SpriteRenderer _renderer;
    private int _initialSortingOrder;
    private SpriteRenderer _finGlowRenderer;
    private ParticleSystem _finGlowParticles;
    private float _timer;
    private Quaternion _localRotation;

    private float _baseScaleX;
    private float _startScaleX;
    private float _startScaleXTime;
    /// <summary>
    /// Starting just below zero makes the first FrameUpdate pick a target even when deltaTime is 0.
    /// </summary>
    private float  _targetScaleXTime = -0.00001f;
    private float _targetScaleX;

    private float _startRotationZ;
    private float _startRotationZTime;
    private float _targetRotationZTime = -0.00001f;
    private float _targetRotationZ;

    private Vector3 _currentEulerAngles;

    private Color _baseColor;
    private Color _alphaBaseColor = default(Color);

    public void Initialise()
    {
        _localRotation = transform.localRotation;

        _currentEulerAngles = default(Vector3); // Start at rotation 0;

        _baseScaleX = transform.localScale.x;
        _targetScaleX = _baseScaleX;

        _targetRotationZ = 0;

        _renderer = GetComponent<SpriteRenderer>();
        // Reapplies a sorting order set before Initialise, now that the renderer exists; the
        // setter only stored it then.
        sortingOrder = _initialSortingOrder;

        for (int i = 0, size = transform.childCount; i < size; ++i)
        {
            var child = transform.GetChild(i);
            
            if (_finGlowRenderer == null)
            {
                _finGlowRenderer = child.GetComponent<SpriteRenderer>();
            }

            if (_finGlowParticles == null)
            {
                _finGlowParticles = child.GetComponent<ParticleSystem>();
            }
        }

        FrameUpdate();
    }

    public bool FinGlow
    {
        set
        {
            if (_finGlowRenderer != null)
            {
                _finGlowRenderer.gameObject.SetActive(value);
            }

            if (_finGlowParticles != null)
            {
                _finGlowParticles.gameObject.SetActive(value);
            }
        }
    }

    public void SetColor(Color baseColor)
    {
        _baseColor = baseColor;
        AlphaOverride = baseColor.a;
    }
    
    public void FrameUpdate()
    {
        _timer += Time.deltaTime;
        
        if (_timer > _targetScaleXTime)
        {
            _startScaleXTime = _targetScaleXTime;
            _targetScaleXTime = _timer + UnityEngine.Random.Range(1.0f, 2.0f);
            _startScaleX = _targetScaleX;
            _targetScaleX = _baseScaleX * UnityEngine.Random.Range(0.6f, 1.0f);
        }
        
        if (_timer > _targetRotationZTime)
        {
            _startRotationZTime = _targetRotationZTime;
            _targetRotationZTime = _timer + UnityEngine.Random.Range(1.0f, 2.0f);
            _startRotationZ = _targetRotationZ;
            _targetRotationZ = UnityEngine.Random.Range(-20.0f, 0.0f);
        }
        
        // The fraction is the time elapsed in the current segment. Mathf.Lerp clamps it to [0, 1],
        // so the value holds at the target until the next pick. The first segment starts from the
        // base scale and from a rotation of 0.
        scaleX = Mathf.Lerp(_startScaleX, _targetScaleX, (_timer - _startScaleXTime) / (_targetScaleXTime - _startScaleXTime));
        _currentEulerAngles.z = Mathf.Lerp(_startRotationZ, _targetRotationZ, (_timer - _startRotationZTime) / (_targetRotationZTime - _startRotationZTime));

        // Calculate alpha adjust
        float alphaAdjust = Mathf.Clamp(Mathf.Abs(_currentEulerAngles.z) / 45.0f, 0.0f, 1.0f);

        // Only RGB are recomputed here; the alpha in _alphaBaseColor comes from AlphaOverride.
        _alphaBaseColor.r = (1.0f - 0.4f * alphaAdjust) * _baseColor.r;
        _alphaBaseColor.g = (1.0f - 0.4f * alphaAdjust) * _baseColor.g;
        _alphaBaseColor.b = (1.0f - 0.4f * alphaAdjust) * _baseColor.b;
        
        _renderer.color = _alphaBaseColor;
        
        // The stored rotation is restored before rotating, so the flutter angle replaces last
        // frame's angle instead of adding to it.
        transform.localRotation = _localRotation;
        transform.Rotate(_currentEulerAngles);
    }

    public int sortingOrder
    {
        set
        {
            _initialSortingOrder = value;
            if (_renderer != null)
            {
                _renderer.sortingOrder = value;
            }
            if (_finGlowRenderer != null)
            {
                _finGlowRenderer.sortingOrder = value;
            }
        }
    }
    
    public float AlphaOverride
    {
        set
        {
            if (_renderer != null)
            {
                Color color = _renderer.color;
                // The fin's alpha never exceeds 0.7 times the base colour's alpha. The glow takes
                // the value uncapped.
                color.a = Mathf.Min(FinAlpha * _baseColor.a, value);
                _alphaBaseColor.a = color.a;
                _renderer.color = color;
            }
            if (_finGlowRenderer != null)
            {
                Color color = _finGlowRenderer.color;
                color.a = value;
                _finGlowRenderer.color = color;
            }
        }
    }
}
