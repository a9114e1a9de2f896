/*
 * Drives one placed pond decoration by mirroring a ZenPondDecorationDataClass record onto the
 * transform and onto up to three stacked sprite renderers. The position, scale and rotation
 * setters write each value into the record first and then apply the stored, rounded value, so the
 * record and the transform stay in step. Initialise must run before anything that reads _data,
 * including OnDisable. A drop takes a particle system from one of two static pools, starts a
 * bounce or drop coroutine, and hands the particle to a poller that deactivates it when it
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class ZenPondDecorationClass : EasyMonoBehaviour
{
    [SerializeField] private GameObject _rippleParticlePrefab;
    [SerializeField] private GameObject _smokeParticlePrefab;
    /// <summary>
    /// Shared by every decoration and created lazily on the first drop.
    /// </summary>
    private static PrefabPool<ParticleSystem> _rippleParticleList;
    private static PrefabPool<ParticleSystem> _smokeParticleList;
    /// <summary>
    /// World z step per stacking index: index n sits at z = -n * 0.001, so later indices get a more
    /// negative z.
    /// </summary>
    private const float Z_SPACING = 0.001f;

    [SerializeField] private SpriteRenderer _baseRenderer;
    [SerializeField] private SpriteRenderer _secondRenderer;
    [SerializeField] private SpriteRenderer _thirdRenderer;

    private ZenPondDecorationDataClass _data;
    private int _layerIndex = 2;

    private float _spriteRadius;

    /// <summary>
    /// Scale multiplier for decorations above the floor layer, stretched over 0.4 s. All three
    /// curves are static and shared by every instance.
    /// </summary>
    private static AnimationCurve _bounceForm = new AnimationCurve(new Keyframe[] {new Keyframe(0f, 1f), new Keyframe(0.3f, 1.05f), new Keyframe(0.6f, 0.975f), new Keyframe(0.9f, 1.025f), new Keyframe(1.2f, 1f)});
    private static AnimationCurve _dropForm = new AnimationCurve(new Keyframe[] {new Keyframe(0f, 1f), new Keyframe(0.1f, 1.05f), new Keyframe(1f, 1f)});
    /// <summary>
    /// Rotation wobble in degrees. Keys 1 and 2 are overwritten with random values on every drop,
    /// which also changes any wobble still playing on another decoration.
    /// </summary>
    private static AnimationCurve _rotateForm = new AnimationCurve(new Keyframe[] {new Keyframe(0f, 0f), new Keyframe(0.15f, -1f), new Keyframe(0.45f, 1f), new Keyframe(1.1f, 0f)});

    private Coroutine _scaleCoroutine;

    #region EntityClass Methods
    /// <summary>
    /// inSpriteArray needs at least three slots, and slot 0 must be filled. A null slot 1 or 2
    /// hides that renderer. The layer transforms set the depths the extra renderers are moved to.
    /// </summary>
    public void Initialise(ZenPondDecorationDataClass inData, int inLayerIndex, Sprite[] inSpriteArray, Transform inSecondLayer, Transform inThirdLayer)
    {
        _data = inData;
        _layerIndex = inLayerIndex;

        // These assignments go through the overriding setters, so they also write the values back
        // into inData.
        x = inData.x;
        y = inData.y;
        z = inData.z * -Z_SPACING;

        scaleXY = inData.scale;

        rotationDegrees = inData.rotationInDegrees;

        _baseRenderer.sprite = inSpriteArray[0];
        _secondRenderer.sprite = inSpriteArray[1];
        _thirdRenderer.sprite = inSpriteArray[2];

        //set the scale to be 1 for the default bottom section of 128
        float spriteScale = 100f / (128f * DeviceDetailsClass.Obj.ContentScaleFactor);
        //find the biggest side and use that as the radius
        _spriteRadius = Mathf.Max(inSpriteArray[0].rect.width, inSpriteArray[0].rect.height) * 0.5f * spriteScale;

        _secondRenderer.gameObject.SetActive(inSpriteArray[1] != null);
        _thirdRenderer.gameObject.SetActive(inSpriteArray[2] != null);

        Vector3 newPos = Vector3.zero;

        // If a second sprite exists but no layer transform was passed, the renderer is still shown
        // but keeps its prefab z.
        if (inSpriteArray[1] != null && inSecondLayer != null)
        {
            newPos = _secondRenderer.transform.localPosition;
            // Sets the renderer's local z to the gap between the second layer and the decoration's
            // parent, so it draws at about that layer's depth plus the decoration's own stacking
            // offset.
            newPos.z = inSecondLayer.transform.position.z - transform.parent.position.z;
            _secondRenderer.transform.localPosition = newPos;
        }
        else
        {

        }

        if (inSpriteArray[2] != null && inThirdLayer != null)
        {
            newPos = _thirdRenderer.transform.localPosition;
            newPos.z = inThirdLayer.transform.position.z - inSecondLayer.transform.position.z;
            _thirdRenderer.transform.localPosition = newPos;
        }
        else
        {

        }
    }

    /// <summary>
    /// Puts the decoration back in its resting pose when it is disabled, so an interrupted
    /// animation leaves no stretched scale or tilt behind.
    /// </summary>
    protected void OnDisable()
    {
        ResetAnimation();
    }
    #endregion

    public void TriggerPickUpEffect()
    {
        ResetAnimation();
        AudioClass.Play("Zen_SFX_Deco_PickUp", 0f);
    }

    private void ResetAnimation()
    {
        // _data holds the resting values because the animation writes the transform directly.
        scaleXY = _data.scale;
        rotationDegrees = _data.rotationInDegrees;

        if (_scaleCoroutine != null)
        {
            StopCoroutine(_scaleCoroutine);
        }
    }

    public void TriggerDropEffect()
    {
        // Both pools are created together, so checking the ripple pool alone is enough. Each pool
        // is given a test that reports whether an instance's GameObject is active.
        if (_rippleParticleList == null)
        {
            _rippleParticleList = new PrefabPool<ParticleSystem>(_rippleParticlePrefab, ZenPondClass.Obj.transform, (pSystem) =>
            {
                return pSystem.gameObject.activeSelf;
            });
            _smokeParticleList = new PrefabPool<ParticleSystem>(_smokeParticlePrefab, ZenPondClass.Obj.transform, (pSystem) =>
            {
                return pSystem.gameObject.activeSelf;
            });
        }
        ParticleSystem newParticle = null;
        // Decorations at or below the floor layer (pattern, rock, floor) get smoke and the heavy
        // sound. Higher layers get ripples and the light sound.
        if (_layerIndex <= ZenPondDecorationManagerClass.FLOOR_LAYER)
        {
            newParticle = _smokeParticleList.Get();
            var shapeModule = newParticle.shape;
            var mainModule = newParticle.main;

            // Example: Radius 50 gives an emitter radius of 55 and at most 50 particles.
            shapeModule.radius = Radius * 1.1f;
            mainModule.maxParticles = (int)Radius;

            AudioClass.Play("Zen_SFX_Deco_Place_Heavy", 0f);
        }
        else
        {
            newParticle = _rippleParticleList.Get();
            // Example: Radius 50 gives a start size between 90 and 110. startSize is a struct
            // copy, so it has to be assigned back.
            var newSize = Radius * 2f;
            var mainModule = newParticle.main;
            var startSize = mainModule.startSize;
            startSize.constantMin = newSize * 0.9f;
            startSize.constantMax = newSize * 1.1f;
            mainModule.startSize = startSize;

            AudioClass.Play("Zen_SFX_Deco_Place_Light", 0f);
        }
        newParticle.transform.position = transform.position;
        newParticle.gameObject.SetActive(true);
        // The poller deactivates the particle once it stops, which is what lets the pool hand it
        // out again.
        CoroutineUtility.StartCoroutineImmediate(CheckWhenParticleSystemCompletes(newParticle));

        Keyframe[] rotateKeys = _rotateForm.keys;
        // Random.Range(0, 2) returns 0 or 1, so the factor is -1 or +1, giving a tilt of 1 to 3
        // degrees either way. keys returns a copy, hence the write-back below.
        rotateKeys[1].value = ((Random.Range(0, 2) * 2) - 1) * Random.Range(1f, 3f);
        rotateKeys[2].value = ((Random.Range(0, 2) * 2) - 1) * Random.Range(1f, 3f);
        _rotateForm.keys = rotateKeys;

        // A new drop restarts the animation instead of running two coroutines on one transform.
        if (_scaleCoroutine != null)
        {
            StopCoroutine(_scaleCoroutine);
        }

        _scaleCoroutine = StartCoroutine(DecorationDropEffect());
    }

    /// <summary>
    /// Scale and tilt go straight to the transform and bypass the overridden scaleXY and rotation
    /// setters, so _data keeps the resting values.
    /// </summary>
    private IEnumerator DecorationDropEffect()
    {
        float time = 0f;
        float duration = 0.4f;

        AnimationCurve animCurve = _bounceForm;
        if (_layerIndex <= ZenPondDecorationManagerClass.FLOOR_LAYER)
        {
            animCurve = _dropForm;
            duration = 0.2f;
        }
        while (time < duration)
        {
            time += Time.deltaTime;
            // Elapsed time is mapped onto the curve's own length. With the bounce curve (last key
            // 1.2) and 0.4 s, the curve is read at 0.6 when 0.2 s have passed, giving scale *
            // 0.975. The last frame can overshoot the duration; the curve then holds its final
            // key, so scale returns to 1 and tilt to 0.
            scaleX = _data.scale * animCurve.Evaluate(time * (1f / duration) * (animCurve.keys[animCurve.length - 1].time));
            scaleY = _data.scale * animCurve.Evaluate(time * (1f / duration) * (animCurve.keys[animCurve.length - 1].time));
            gameObject.transform.localEulerAngles = Vector3.forward * (_data.rotationInDegrees + _rotateForm.Evaluate(time * (1f / duration) * (_rotateForm.keys[_rotateForm.length - 1].time)));
            yield return null;
        }
    }

    private IEnumerator CheckWhenParticleSystemCompletes(ParticleSystem inSystem)
    {
        // Polls once a second, so the system can stay active for up to a second after it finishes.
        while (inSystem.IsAlive())
        {
            yield return new WaitForSeconds(1f);
        }
        inSystem.gameObject.SetActive(false);
    }

    #region Properties
    public int LayerIndex
    {
        get
        {
            return _layerIndex;
        }
    }

    /// <summary>
    /// Checks the highest renderer first, so an active third renderer means 3 whatever the second
    /// renderer's state.
    /// </summary>
    public int NumberOfLayers
    {
        get
        {
            if (_thirdRenderer.gameObject.activeSelf)
                return 3;
            else if (_secondRenderer.gameObject.activeSelf)
                return 2;
            else
                return 1;
        }
    }

    /// <summary>
    /// GetNearestDecorationFromPosition compares this value to pick between overlapping
    /// decorations.
    /// </summary>
    public float HighestZ
    {
        get
        {
            if (_thirdRenderer.gameObject.activeSelf)
            {
                return _thirdRenderer.transform.position.z;
            }
            else if (_secondRenderer.gameObject.activeSelf)
            {
                return _secondRenderer.transform.position.z;
            }
            else
            {
                return transform.position.z;
            }
        }
    }

    public ZenPondDecorationDataClass Data
    {
        get { return _data; }
    }

    public override float x
    {
        set
        {
            _data.x = value;
            base.x = _data.x;
        }
    }

    public override float y
    {
        set
        {
            _data.y = value;
            base.y = _data.y;
        }
    }

    /// <summary>
    /// Write-only. Index 4 gives z -0.004.
    /// </summary>
    public int SetZByIndex
    {
        set
        {
            _data.z = value;
            z = _data.z * -Z_SPACING;
        }
    }

    /// <summary>
    /// _spriteRadius divided by 100; the radius of 50 from the example above gives 0.5.
    /// </summary>
    public float SpriteRadiusRatio
    {
        get
        {
            return _spriteRadius * 0.01f;
        }
    }

    /// <summary>
    /// Used for pick-up hit tests, overlap checks and sizing drop particles.
    /// </summary>
    public float Radius
    {
        get
        {
            return (_spriteRadius * _data.scale);
        }
    }

    /// <summary>
    /// The transform gets the rounded scale the record can actually hold.
    /// </summary>
    public override float scaleXY
    {
        set
        {
            _data.scale = value;
            base.scaleXY = _data.scale;
        }
    }

    public override float rotationDegrees
    {
        set
        {
            _data.rotationInDegrees = value;
            base.rotationDegrees = _data.rotationInDegrees;
        }
    }
    /// <summary>
    /// Uses the same stored rotation as rotationDegrees.
    /// </summary>
    public override float rotationRadians
    {
        set
        {
            _data.rotationInRadians = value;
            base.rotationRadians = _data.rotationInRadians;
        }
    }

    #endregion
    /// <summary>
    /// Deactivates every pooled particle system of both kinds, cutting off effects that are still
    /// running. Does nothing before the first drop has created the pools.
    /// </summary>
    public static void ClearAllParticles()
    {
        if (_rippleParticleList != null)
        {
            foreach (ParticleSystem pSystem in _rippleParticleList)
            {
                pSystem.gameObject.SetActive(false);
            }
            foreach (ParticleSystem pSystem in _smokeParticleList)
            {
                pSystem.gameObject.SetActive(false);
            }
        }
    }
}
