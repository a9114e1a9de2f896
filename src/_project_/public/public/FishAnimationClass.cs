/*
 * Animates a 2D fish drawn by a skinned mesh whose bones form a chain from head to tail. It also
 * paints the skin, tail, fins and eyes from colour and pattern indices. TryInitialise parses a
 * "skin~base~spot" string and passes it to Initialise, which allocates per-bone state once and
 * lays the chain out straight through InitBonePositions. Each frame, UpdateAnimation (called by
 * Update when auto-animating, or by outside code) bends every bone. The bend mixes a travelling
 * swim wave with a trail that drags each bone behind its parent, using the head's movement since
 * the last frame. Child renderers and fins are found lazily by name and cached by the private
 * getters.
 */
using System;
using AssetBundles;
using lib.utils;
using UnityEngine;

public class FishAnimationClass : EasyMonoBehaviour {
	/// <summary>
	/// Makes rearward bones swing harder through i^2.6; for bone 3, 3^2.6 ≈ 17.4, so the swing is
	/// scaled by about 1 + 0.0175 × 17.4 ≈ 1.30.
	/// </summary>
	private const float BODY_FLEX_FACTOR = 0.0175f;
	/// <summary>
	/// Base swing amplitude of 3 degrees, in radians.
	/// </summary>
	private const float SWIMANIMATION_MAGNITUDE_FACTOR = 3.00f / 180f * Mathf.PI;
	private const float SWIMANIMATION_SPEED = 9.5f;
	/// <summary>
	/// Largest trail bend a bone may take relative to its parent, about 0.314 radians (18 degrees)
	/// either way.
	/// </summary>
	private const float ANGLE_LIMIT = 0.314159274f;
	/// <summary>
	/// Speed is clamped into [23.5, 155] before driving the swim phase, so a fish with speed 0
	/// still swims at the minimum rate.
	/// </summary>
	private const float MIN_VELOCITY_SWIMANIMATION = 23.5f;
	private const float MAX_VELOCITY = 155.0f;
	private const float SILHOUETTEALPHA = 0.3f;
	/// <summary>
	/// Every bone rotation, including the head's steering turn, is about this local axis.
	/// </summary>
	private Vector3 swimAxis = new Vector3(1f, 0f, 0f);
	public GameObject MarkerPrefab;
	private float _timeAccumulator;
	private float _tailTimeAccumulator;
	/// <summary>
	/// 1 means bones follow only the swim wave and 0 only the trail bend; values between mix the
	/// two.
	/// </summary>
	private float _blendSwimFactor = 1f;
	private float _lastSteerAngleRadians;
	private float[] _boneLengths;
	private GameObject[] _boneMarkers;
	/// <summary>
	/// float.MaxValue in both components marks "no previous frame yet".
	/// </summary>
	private Vec2 _lastFrameHeadPosition;
	private Vec2 _currentBonePosition;
	private Vec2 _boneDirection;
	private Vec2 _currentBonePositionBlended;
	private Vec2 _headMovementThisFrame;
	private Vec2 _parentBonePosition;
	/// <summary>
	/// Per-bone positions relative to the head, kept between frames in two versions: the pure trail
	/// ("Flow") and the rendered, blended pose.
	/// </summary>
	private Vec2[] _lastFrameBonePositionsFlow;
	private Vec2[] _lastFrameBonePositionsBlended;
	public GameObject biteAnimObject;
	public GameObject agilityParticle;
	public GameObject agilityParticle2;
	public GameObject speedGlow;
	public GameObject speedParticle;
	public int InitialOrderInLayer;
	public bool isActiveParticles;
	private Quaternion[] _q;
	private float[] _bonesRotation;
	private bool _eyesOpen = true;
	private bool _tailGlow;
	private bool _finGlow;
	private Transform _tail;
	private SpriteRenderer _tailGlowRendererForGetterOnly;
	private Vector3 _tailLocalScale;
	private SkinnedMeshRenderer _skinRendererForGetterOnly;
	private SpriteRenderer _tailRendererForGetterOnly;
	private SpriteRenderer _eyesClosedRendererForGetterOnly;
	private SpriteRenderer _eyesOpenedRendererForGetterOnly;
	private FishFinClass _fin1ForGetter;
	private FishFinClass _fin2ForGetter;
	private int _nextEyesTick;
	/// <summary>
	/// -1 marks the silhouette look and is also the value before any Initialise call, which the
	/// alpha setter relies on.
	/// </summary>
	private float _colorBaseIndex = -1f;
	private bool _initialised;
	private float _alpha = 1;
	private float _initialOrientationInRadiansAnticlockwiseFrom3oClock;
	private bool _shouldAutoAnimate;

	/// <summary>
	/// Succeeds only for exactly three '~'-separated integers whose first names a skin present in
	/// the bundle, e.g. "3~1~2". Otherwise it returns false and changes nothing. Boost glows are
	/// always off on this path.
	/// </summary>
	public bool TryInitialise(string inPatternString, bool inShouldAutoAnimate = true, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0f) {
		if (inPatternString.Contains("~")) {
			var bits = inPatternString.Split('~');
			bool isCorrectlyConstructed = bits.Length == 3;
			int parsedSkinPatternIndex;
			int parsedColourBaseIndex, parsedColourSpotIndex = -1;
			if (isCorrectlyConstructed &&
				int.TryParse(bits[0], out parsedSkinPatternIndex) &&
				int.TryParse(bits[1], out parsedColourBaseIndex) &&
				int.TryParse(bits[2], out parsedColourSpotIndex) &&
				DoesAssetBundleContainPattern(parsedSkinPatternIndex)
			) {
				Initialise(parsedSkinPatternIndex, parsedColourBaseIndex, parsedColourSpotIndex, false, false, inShouldAutoAnimate, inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Orientation, auto-animation, array allocation and the straight starting pose are taken on
	/// the first call only. Later calls just re-colour, reset bone rotations, recompute bone
	/// lengths and reapply boosts and sort order.
	/// </summary>
	public void Initialise(int inSkinPatternIndex, int inColourBaseIndex, int inColourSpotIndex, bool inHasAgilityBoost, bool inHasSpeedBoost = false, bool inShouldAutoAnimate = true, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0f) {
		Transform[] bones = this.SkinRenderer.bones;
		if (!this._initialised) {
			this._initialOrientationInRadiansAnticlockwiseFrom3oClock = inInitialOrientationInRadiansAnticlockwiseFrom3oClock;
			this._shouldAutoAnimate = inShouldAutoAnimate;
			this._timeAccumulator = 0f;
			this._tailTimeAccumulator = 0f;
			this._bonesRotation = new float[bones.Length];
			this._q = new Quaternion[bones.Length];
			this._boneLengths = new float[numBones];
			this._boneLengths[0] = 0f;
			this._lastFrameBonePositionsFlow = new Vec2[bones.Length];
			this._lastFrameBonePositionsBlended = new Vec2[bones.Length];
			this._lastFrameHeadPosition = new Vec2(0f, 0f);
			// Sentinel so the first UpdateAnimation seeds this from the real position and sees
			// zero head movement.
			this._lastFrameHeadPosition.Set(float.MaxValue, float.MaxValue);
			this._currentBonePosition = new Vec2(0f, 0f);
			this._boneDirection = new Vec2(0f, 0f);
			this._currentBonePositionBlended = new Vec2(0f, 0f);
			this._headMovementThisFrame = new Vec2(0f, 0f);
			this._parentBonePosition = new Vec2(0f, 0f);
			// Captured once so the tail flip in UpdateAnimation always scales the original size
			// rather than compounding.
			this._tailLocalScale = this.Tail.transform.localScale;
			this.EyesOpen = true;
		}
		this.FinGlow = inHasAgilityBoost;
		this.TailGlow = inHasSpeedBoost;
		for (int i = 0; i < this.numBones; i++) {
			// Base local rotation each bone is reset to before Rotate applies that frame's angle.
			this._q[i] = default(Quaternion);
			if (!this._initialised) {
				this._lastFrameBonePositionsFlow[i] = new Vec2(0f, 0f);
				this._lastFrameBonePositionsBlended[i] = new Vec2(0f, 0f);
			}
			this._bonesRotation[i] = 0f;
			if (i > 0) {
				// A bone's length is its local offset scaled by the x scale of the root bone's
				// parent; an offset of (0.5, 0, 0) under scale 2 gives 1.0.
				this._boneLengths[i] = bones[i].localPosition.magnitude * bones[0].parent.localScale.x;
			}
			if (this._boneMarkers != null) {
				this._boneMarkers[i] = UnityEngine.Object.Instantiate<GameObject>(this.MarkerPrefab);
			}
		}
		Color baseColor, spotColor;
		// Base index -1 selects the silhouette look: black at SILHOUETTEALPHA with the silhouette
		// texture.
		if (inColourBaseIndex == -1) {
			// silhouette
			var silhouetteTexture = AssetBundleManager.LoadAsset<Texture2D>("zkassets", "SkinSilhouette");
			spotColor = baseColor = Color.black;
			spotColor.a = baseColor.a = SILHOUETTEALPHA;
			this.SkinRenderer.material.SetTexture("_MainTex", silhouetteTexture);
		} else {
			baseColor = GeneticsClass.GetBaseColor(inColourBaseIndex, inSkinPatternIndex);
			spotColor = GeneticsClass.GetSpotColor(inColourSpotIndex, inSkinPatternIndex);
			// Same asset name that DoesAssetBundleContainPattern checks for.
			Texture2D skinSpotTexture = AssetBundleManager.LoadAsset<Texture2D>("zk2_server_skins", "skin" + Common.ZeroPad(inSkinPatternIndex, 2));
			Texture2D skinOverlayTexture = AssetBundleManager.LoadAsset<Texture2D>("zkassets", "SkinOverlay");
			Texture2D skinAlphaMaskTexture = AssetBundleManager.LoadAsset<Texture2D>("zkassets", "SkinAlphaMask");
			
			this.SkinRenderer.material.SetTexture("_SpotTex", skinSpotTexture);
			this.SkinRenderer.material.SetTexture("_OverlayTex", skinOverlayTexture);
			this.SkinRenderer.material.SetTexture("_MainTex", skinAlphaMaskTexture);
		}
		this.SkinRenderer.material.SetColor("_BaseColor", baseColor);
		this.SkinRenderer.material.SetColor("_SpotColor", spotColor);
		this.TailRenderer.color = baseColor;
		this.Fin1.SetColor(baseColor);
		this.Fin2.SetColor(baseColor);
		// Fins are refreshed immediately so the new colour shows before the next frame.
		this.ForceFinUpdate();
		if (inColourBaseIndex == -1)  {
			// Silhouette eyes are made fully transparent.
			baseColor.a = 0f;
			this.EyesOpenedRenderer.color = baseColor;
			this.EyesClosedRenderer.color = baseColor;
		}
		else {
			this.EyesClosedRenderer.color = Color.white;
			this.EyesOpenedRenderer.color = Color.white;
		}
		if (!this._initialised) {
			// The first call also runs one animation step at once when auto-animating, so the fish
			// is posed before its first rendered frame.
			this.InitBonePositions();
			if (this._shouldAutoAnimate) {
				this.Update();
			}
		}
		this.OrderInLayer = this.InitialOrderInLayer;
		this._initialised = true;
		// Kept so the alpha setter can tell the silhouette look apart.
		this._colorBaseIndex = inColourBaseIndex;
	}

	public static bool DoesAssetBundleContainPattern(int inPatternIndex) {
		return AssetBundleManager.DoesAssetBundleVariantContainAsset("zk2_server_skins", "skin" + Common.ZeroPad(inPatternIndex, 2));
	}

	public void ScaleByLevel(int inLevel, float inMaxSize = 0.8f) {
		// Size is 0.1 per level below the cap. With the default 0.8, level 1 gives 0.5, level 4
		// gives 0.8, level 5 and above stay at 0.8, and level 0 gives 0.4.
		float size = (inLevel > 4) ? inMaxSize : (inLevel * 0.1f + inMaxSize - 0.4f);
		this.scaleXY = size;
	}

	/// <summary>
	/// Places bone 0 at the origin and each later bone one bone length behind its parent, pointing
	/// along the initial orientation. With orientation 0 and lengths 1 and 1, bones 1 and 2 land at
	/// (-1,0) and (-2,0). Both stored pose arrays start identical.
	/// </summary>
	private void InitBonePositions()
	{
		this._lastFrameBonePositionsFlow[0].Set(0f, 0f);
		this._lastFrameBonePositionsBlended[0].Set(0f, 0f);
		for (int i = 1; i < this.numBones; i++)
		{
			Vec2 vec = new Vec2(-this._boneLengths[i], 0f);
			vec.rotate(this._initialOrientationInRadiansAnticlockwiseFrom3oClock);
			Vec2 vec2 = new Vec2(0f, 0f);
			vec2.Copy(vec);
			vec2.rotate(this._bonesRotation[i - 1]);
			this.SkinRenderer.bones[i].transform.localRotation = this._q[i];
			// 57.295776 converts radians to degrees for Transform.Rotate.
			this.SkinRenderer.bones[i].transform.Rotate(this.swimAxis, this._bonesRotation[i] * 57.295776f);
			this._lastFrameBonePositionsFlow[i].Set(vec2.x, vec2.y).Sum(this._lastFrameBonePositionsFlow[i - 1]);
			this._lastFrameBonePositionsBlended[i].Set(vec2.x, vec2.y).Sum(this._lastFrameBonePositionsFlow[i - 1]);
		}
		if (this._boneMarkers != null)
		{
			this.UpdateBoneMarkers();
		}
	}

	/// <summary>
	/// Frame time is capped at Time.maximumDeltaTime, and the tick is milliseconds since start,
	/// which the blink timings assume. Speed and steering are passed as 0.
	/// </summary>
	public void Update() {
		if (this._shouldAutoAnimate) {
			this.UpdateAnimation(Mathf.Min(Time.maximumDeltaTime, Time.deltaTime), Mathf.FloorToInt(Time.time * 1000f), 0f, 0f);
		}
	}

	/// <summary>
	/// Computes in coordinates whose origin is the head's previous position. The head now sits at
	/// _headMovementThisFrame, and stored bone positions are read as they are. Results are shifted
	/// back by the movement before storing, so next frame they are relative to the head's current
	/// position.
	/// </summary>
	public void UpdateAnimation(float inElapsedSeconds, int inCurrentUpdateTick, float inSpeed, float inSteerAngleRadians, bool inEyesForcedClosed = false) {
		if (this._lastFrameHeadPosition.x == float.MaxValue && this._lastFrameHeadPosition.y == float.MaxValue) {
			this._lastFrameHeadPosition.Set((Vector2) this.gameObject.transform.localPosition);
		}
		this._headMovementThisFrame.Set(this.gameObject.transform.localPosition.x - this._lastFrameHeadPosition.x, this.gameObject.transform.localPosition.y - this._lastFrameHeadPosition.y);
		Transform[] bones = this.SkinRenderer.bones;
		bones[0].transform.localRotation = this._q[0];
		// Steering turns only the head bone; the rest of the body reacts through the trail bend.
		bones[0].transform.Rotate(this.swimAxis, Common.NormaliseAngleRadians(inSteerAngleRadians) * 57.295776f);
		float swimSpeed = Mathf.Clamp(inSpeed, MIN_VELOCITY_SWIMANIMATION, MAX_VELOCITY);
		// The swim uses the capped Unity frame time for its timing.
		float frameSeconds = Mathf.Min(Time.maximumDeltaTime, Time.deltaTime);
		// Phase grows by one unit per second at top speed and by about 0.15 per second at the
		// minimum.
		this._timeAccumulator += frameSeconds * swimSpeed / MAX_VELOCITY;
		float steerChange = Mathf.Abs(inSteerAngleRadians - this._lastSteerAngleRadians);
		// A steer change of 0.03 radians or more in one frame counts as full steering; 0.015 gives
		// 0.5.
		float steerAmount = Mathf.Clamp(steerChange / 0.03f, 0f, 1f);
		this._lastSteerAngleRadians = inSteerAngleRadians;
		bool followBlended = true;
		// Hard steering switches to the trail at once. Medium steering fades toward it at 20 per
		// second, reaching the trail within 0.05 s. Light steering returns to the swim at 0.45 per
		// second, about 2.2 s. During that recovery, bones follow the pure trail instead of the
		// blended pose.
		if (steerAmount > 0.7f) {
			this._blendSwimFactor = 0f;
		}
		else if (steerAmount <= 0.7f && steerAmount >= 0.35f) {
			if (this._blendSwimFactor > 0f) {
				this._blendSwimFactor -= 20f * frameSeconds;
				this._blendSwimFactor = Mathf.Clamp(this._blendSwimFactor, 0f, 1f);
			}
		}
		else if (this._blendSwimFactor < 1f) {
			this._blendSwimFactor += 0.45f * frameSeconds;
			this._blendSwimFactor = Mathf.Clamp(this._blendSwimFactor, 0f, 1f);
			followBlended = false;
		}
		float swimPhase;
		float parentAngle = inSteerAngleRadians;
		this._parentBonePosition.Copy(this._headMovementThisFrame);
		for (int i = 1; i < this.numBones; i++) {
			// Each bone lags its parent by 0.52 radians of phase, so the wave travels toward the
			// tail.
			swimPhase = this._timeAccumulator * SWIMANIMATION_SPEED - i * 0.52f;
			float swimRotation = SWIMANIMATION_MAGNITUDE_FACTOR * (1f + BODY_FLEX_FACTOR * Mathf.Pow(i, 2.6f)) * Mathf.Cos(swimPhase);
			if (followBlended) {
				this._currentBonePosition.Copy(this._lastFrameBonePositionsBlended[i]);
			}
			else {
				this._currentBonePosition.Copy(this._lastFrameBonePositionsFlow[i]);
			}
			// Trail step: keeps the direction from the parent to the bone's old position and
			// resets the distance to the bone length.
			this._boneDirection.Set(this._currentBonePosition.x - this._parentBonePosition.x, this._currentBonePosition.y - this._parentBonePosition.y).Normalize();
			this._currentBonePosition.Set(this._parentBonePosition.x + this._boneDirection.x * this._boneLengths[i], this._parentBonePosition.y + this._boneDirection.y * this._boneLengths[i]);
			// Angle of the direction from this bone toward its parent.
			float boneAngle = Mathf.Atan2(this._parentBonePosition.y - this._currentBonePosition.y, this._parentBonePosition.x - this._currentBonePosition.x);
			float bendAngle = Common.NormaliseAngleRadians(boneAngle - parentAngle);
			// Bend relative to the parent's rendered angle, limited to ±ANGLE_LIMIT.
			float clampedBendAngle = Mathf.Clamp(bendAngle, -ANGLE_LIMIT, ANGLE_LIMIT);
			// Linear mix; with a factor of 0.5, a swing of 0.04 and a bend of 0.2 give 0.12.
			this._bonesRotation[i] = this._blendSwimFactor * swimRotation + (1f - this._blendSwimFactor) * clampedBendAngle;
			bones[i].transform.localRotation = this._q[i];
			bones[i].transform.Rotate(this.swimAxis, this._bonesRotation[i] * 57.295776f);
			this._currentBonePosition.x = this._parentBonePosition.x - Mathf.Cos(boneAngle) * this._boneLengths[i];
			this._currentBonePosition.y = this._parentBonePosition.y - Mathf.Sin(boneAngle) * this._boneLengths[i];
			// The blended position follows the angle actually drawn, so the next bone trails the
			// visible body rather than the pure trail.
			float blendedAngle = Common.NormaliseAngleRadians(parentAngle + this._bonesRotation[i]);
			this._currentBonePositionBlended.x = this._parentBonePosition.x - Mathf.Cos(blendedAngle) * this._boneLengths[i];
			this._currentBonePositionBlended.y = this._parentBonePosition.y - Mathf.Sin(blendedAngle) * this._boneLengths[i];
			this._lastFrameBonePositionsFlow[i].Set(this._currentBonePosition.x - this._headMovementThisFrame.x, this._currentBonePosition.y - this._headMovementThisFrame.y);
			this._lastFrameBonePositionsBlended[i].Set(this._currentBonePositionBlended.x - this._headMovementThisFrame.x, this._currentBonePositionBlended.y - this._headMovementThisFrame.y);
			// The next bone measures its angle and position from this bone's rendered pose.
			parentAngle = blendedAngle;
			this._parentBonePosition.Copy(this._currentBonePositionBlended);
		}
		if (this._boneMarkers != null) {
			this.UpdateBoneMarkers();
		}
		// The tail phase advances at 20% of the body rate when fully trailing and at the full rate
		// when fully swimming.
		this._tailTimeAccumulator += (this._blendSwimFactor * 0.8f + 0.2f) * frameSeconds * swimSpeed / MAX_VELOCITY;
		swimPhase = this._tailTimeAccumulator * SWIMANIMATION_SPEED - this.numBones * 0.52f;
		float tailScaleX = Mathf.Sin(swimPhase);
		float tailSide = tailScaleX / Mathf.Abs(tailScaleX);
		// Maps |sin| from 0..1 onto 0.1..0.8 while keeping its sign, so the tail sprite flips
		// sides; a sine of -0.5 gives a scale of -0.45.
		tailScaleX = (Mathf.Abs(tailScaleX * 0.7f) + 0.1f) * tailSide;
		this.Tail.transform.localScale = Vector3.Scale(this._tailLocalScale, new Vector3(tailScaleX, 1f, 1f));
		this.Fin1.FrameUpdate();
		this.Fin2.FrameUpdate();

		// Forcing closed acts once and sets the next tick to now, so the blink cycle reopens the
		// eyes on the first unforced frame after that tick.
		if (inEyesForcedClosed) {
			if (this._eyesOpen) {
				this.EyesOpen = false;
				this._nextEyesTick = inCurrentUpdateTick;
			}
		}
		else if (inCurrentUpdateTick > this._nextEyesTick) {
			if (this.EyesOpen) {
				this.EyesOpen = false;
				this._nextEyesTick = inCurrentUpdateTick + 200;
			}
			else {
				this.EyesOpen = true;
				this._nextEyesTick = inCurrentUpdateTick + UnityEngine.Random.Range(500, 7000);
			}
		}
		// Stored for the next frame's head-movement calculation.
		this._lastFrameHeadPosition.Set(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y);
	}

	public void ForceFinUpdate() {
		if (this.Fin1 != null) {
			this.Fin1.FrameUpdate();
		}
		if (this.Fin2 != null) {
			this.Fin2.FrameUpdate();
		}
	}

	/// <summary>
	/// Markers show the pure trail positions offset by the fish's world position.
	/// </summary>
	private void UpdateBoneMarkers() {
		for (int i = 0; i < this.numBones; i++) {
			this._boneMarkers[i].transform.position = new Vector3(this._lastFrameBonePositionsFlow[i].x + base.transform.position.x, this._lastFrameBonePositionsFlow[i].y + base.transform.position.y);
		}
	}

	/// <summary>
	/// Searches inactive children too, and caches the first match.
	/// </summary>
	private SkinnedMeshRenderer SkinRenderer {
		get {
			if (this._skinRendererForGetterOnly == null) {
				this._skinRendererForGetterOnly = base.GetComponentInChildren<SkinnedMeshRenderer>(true);
			}
			return this._skinRendererForGetterOnly;
		}
	}

	/// <summary>
	/// Reads the cached skin renderer field directly, so SkinRenderer must have been accessed
	/// before; Initialise does that first. The fin is initialised on first lookup.
	/// </summary>
	private FishFinClass Fin1 {
		get {
			if (this._fin1ForGetter == null) {
				this._fin1ForGetter = this._skinRendererForGetterOnly.bones[1].Find("FinSprite1").GetComponent<FishFinClass>();
				this._fin1ForGetter.Initialise();
			}
			return this._fin1ForGetter;
		}
	}

	private FishFinClass Fin2 {
		get {
			if (this._fin2ForGetter == null) {
				this._fin2ForGetter = this._skinRendererForGetterOnly.bones[1].Find("FinSprite2").GetComponent<FishFinClass>();
				this._fin2ForGetter.Initialise();
			}
			return this._fin2ForGetter;
		}
	}

	private SpriteRenderer EyesClosedRenderer {
		get {
			if (this._eyesClosedRendererForGetterOnly == null) {
				this._eyesClosedRendererForGetterOnly = this.SkinRenderer.bones[0].transform.Find("EyeSpriteClosed").GetComponent<SpriteRenderer>();
			}
			return this._eyesClosedRendererForGetterOnly;
		}
	}

	private SpriteRenderer EyesOpenedRenderer {
		get {
			if (this._eyesOpenedRendererForGetterOnly == null) {
				this._eyesOpenedRendererForGetterOnly = this.SkinRenderer.bones[0].transform.Find("EyeSpriteOpen").GetComponent<SpriteRenderer>();
			}
			return this._eyesOpenedRendererForGetterOnly;
		}
	}

	private Transform Tail {
		get {
			if (this._tail == null) {
				// The tail sprite hangs under the first child of the last bone.
				this._tail = this.SkinRenderer.bones[this.SkinRenderer.bones.Length - 1].transform.GetChild(0).Find("TailClass");
			}
			return this._tail;
		}
	}

	private SpriteRenderer TailRenderer {
		get {
			if (this._tailRendererForGetterOnly == null) {
				this._tailRendererForGetterOnly = this.Tail.GetComponent<SpriteRenderer>();
			}
			return this._tailRendererForGetterOnly;
		}
	}

	private SpriteRenderer TailGlowRenderer {
		get {
			if (this._tailGlowRendererForGetterOnly == null) {
				this._tailGlowRendererForGetterOnly = this.Tail.Find("TailGlow").GetComponent<SpriteRenderer>();
			}
			return this._tailGlowRendererForGetterOnly;
		}
	}
	
	public override float alpha {
		get {
			return this._alpha;
		}
		set {
			// Alpha is clamped to 0..1. Silhouette eyes stay invisible, and the silhouette tail
			// never goes above SILHOUETTEALPHA; with alpha 0.8 it stays at 0.3.
			value = Mathf.Clamp01(value);
			this._alpha = value;
			Color skinColor = this.SkinRenderer.material.color;
			skinColor.a = value;
			this.SkinRenderer.material.color = skinColor;
			if(this._colorBaseIndex != -1f)
			{
				Color eyesClosed = this.EyesClosedRenderer.color;
				eyesClosed.a = value;
				this.EyesClosedRenderer.color = eyesClosed;
				Color eyesOpened = this.EyesOpenedRenderer.color;
				eyesOpened.a = value;
				this.EyesOpenedRenderer.color = eyesOpened;
			}
			Color tailColor = this.TailRenderer.color;
			tailColor.a = this._colorBaseIndex != -1 ? value : (value > SILHOUETTEALPHA) ? SILHOUETTEALPHA : value;
			this.TailRenderer.color = tailColor;
			Color glowColor = this.TailGlowRenderer.color;
			glowColor.a = value;
			this.TailGlowRenderer.color = glowColor;
			this.Fin1.AlphaOverride = value;
			this.Fin2.AlphaOverride = value;
		}
	}

	public bool Initialised {
		get {
			return this._initialised;
		}
	}

	public Transform[] GetBones() {
		return this.SkinRenderer.bones;
	}

	/// <summary>
	/// Keeps every part of the fish on one sorting order.
	/// </summary>
	public int OrderInLayer {
		get {
			return this.SkinRenderer.sortingOrder;
		}
		set {
			this.SkinRenderer.sortingOrder = value;
			this.TailRenderer.sortingOrder = value;
			this.EyesClosedRenderer.sortingOrder = value;
			this.EyesOpenedRenderer.sortingOrder = value;
			this.Fin1.sortingOrder = value;
			this.Fin2.sortingOrder = value;
		}
	}

	public bool FinGlow {
		get {
			return this._finGlow;
		}
		set {
			this._finGlow = value;
			this.Fin1.FinGlow = _finGlow;
			this.Fin2.FinGlow = _finGlow;
		}
	}

	public bool TailGlow {
		get {
			return this._tailGlow;
		}
		set {
			this._tailGlow = value;
			// The glow is shown by activating or deactivating its object.
			this.TailGlowRenderer.gameObject.SetActive(this._tailGlow);
		}
	}

	public bool EyesOpen {
		get {
			return this._eyesOpen;
		}
		set {
			// Exactly one of the two eye sprites is active at a time.
			this._eyesOpen = value;
			if (this.EyesClosedRenderer.gameObject != null) {
				this.EyesClosedRenderer.gameObject.SetActive(!this._eyesOpen);
				this.EyesOpenedRenderer.gameObject.SetActive(this._eyesOpen);
			}
		}
	}

	public int numBones {
		get {
			return this.SkinRenderer.bones.Length;
		}
	}

	/// <summary>
	/// Reparenting keeps the world position, so the local position shifts by the parent offset.
	/// Shifting the stored head position by the same amount keeps the next frame's head movement
	/// real. With the old parent at (10,0) and the new one at (4,0), it moves by +6 in x.
	/// </summary>
	public void SetNewParent(Transform inParent) {
		Vector2 previousParentPositionVector2 = new Vector2(base.transform.parent.position.x, base.transform.parent.position.y);
		Vector2 newParentPositionVector2 = new Vector2(inParent.position.x, inParent.position.y);
		this._lastFrameHeadPosition.x += (previousParentPositionVector2.x - newParentPositionVector2.x);
		this._lastFrameHeadPosition.y += (previousParentPositionVector2.y - newParentPositionVector2.y);
		base.transform.SetParent(inParent);
	}
}
