/*
 * Drives the procedural animation of a top-down dragon built from Anima2D sprite-mesh bones.
 * Initialise runs once: it finds the rig's sprite meshes by child order, tints a per-dragon copy
 * of the body material, caches bone transforms and lengths, and seeds ring buffers of past head
 * and whisker positions. UpdateAnimation is then called each tick with the simulated head
 * position, speed and steer angle. It logs new trail points and lays each spine bone along the
 * trail, using the line-circle maths at the bottom. It then adds a sine swim wave, eases arms and
 * whiskers toward speed- and turn-dependent poses, toggles trail effects and schedules blinks.
 * Every array is created in Initialise, so it must run before UpdateAnimation.
 */
using Anima2D;
using AssetBundles;
using lib.utils;
using UnityEngine;

public partial class DragonAnimationClass : EasyMonoBehaviour {
	/// <summary>
	/// Animator trigger hashes for fading the glow in and out, computed once so SetTrigger does not
	/// hash strings on every tick.
	/// </summary>
	private readonly int FADE_IN_HASH = Animator.StringToHash("FadeIn");
	private readonly int FADE_OUT_HASH = Animator.StringToHash("FadeOut");
	[SerializeField] private TrailRenderer _trailRenderer;
	[SerializeField] private ParticleSystem _trailParticleSystem;
	/// <summary>
	/// Raw inSpeed at or above which the trail particles play and the glow fades in; below it they
	/// stop and fade out.
	/// </summary>
	private const float MIN_PARTICLE_EFFCECT_SPEED = 50;
	private Animator _glowAnimator;
	
	private Transform _dragonRig; //Rig child of Dragon. Leave at 0,0,0 to preserve physics collider position (Dragon GO)

	private SpriteMeshInstance _bodySpriteMeshInstance;

	private SpriteMeshInstance _LArmUpperSpriteMeshInstance;
	private SpriteMeshInstance _LArmLowerSpriteMeshInstance;
	private SpriteMeshInstance _RArmUpperSpriteMeshInstance;
	private SpriteMeshInstance _RArmLowerSpriteMeshInstance;

	private SpriteMeshInstance _LWhiskersSpriteMeshInstance;
	private SpriteMeshInstance _RWhiskersSpriteMeshInstance;

	private SpriteMeshInstance _headHornsSpriteMeshInstance;

	private SpriteMeshInstance _eyesOpenedSpriteMeshInstance;
	private SpriteMeshInstance _eyesClosedSpriteMeshInstance;

	//Body
	private Transform[] _bodyBones;
	private Transform[] _LArmBones;
	private Transform[] _RArmBones;
	private Transform[] _LWhiskerBones;
	private Transform[] _RWhiskerBones;
	private Transform _EyesOpenedBone;

	//Steer
	private const int PAST_STEER_ANGLES_COUNT = 4;
	/// <summary>
	/// Ring buffer of the last four steer angles, with _PastSteerAnglePointer marking the newest
	/// entry; UpdateAnimation reads it to detect sustained turning.
	/// </summary>
	private float[] _PastSteerAnglesInRadians;
	private int _PastSteerAnglePointer;

	//Eyes
	private int _nextEyesTick;
	/// <summary>
	/// _nextEyesTick is the update tick at which the eyes next toggle; 0 means no blink has been
	/// scheduled yet.
	/// </summary>
	private bool _eyesOpen;

	//Body
	private static readonly Vector3 swimAxis = new Vector3(0.0f, 0.0f, 1f);

	/// <summary>
	/// Head trail thresholds in world units: a point is stored only once the head is more than 1.5
	/// from the newest point, and longer moves are split into steps of 5. The same two constants
	/// are also reused as a 5 degree straightness tolerance and a 1.5 easing rate.
	/// </summary>
	private const float MIN_HEAD_DELTA_FOR_LOGGING = 1.5f;
	private const float MAX_HEAD_DELTA_FOR_LOGGING = 5;
	private const int HEAD_POS_HISTORY_LENGTH = 250;
	private const int BODY_BONE_LEADER_INDEX = 0;
	private Vector3 _headPastPosition;
	private Vector3 _headCurrentPosition;
	private Vector3 _headDelta;
	private Vector3 _newHeadHistoryPosition;
	/// <summary>
	/// Per-bone lengths copied from the Anima2D bones; each one is the radius used to find where
	/// the following bone sits on the trail.
	/// </summary>
	private float[] _bodyBoneLengths;
	/// <summary>
	/// Ring buffer of logged head positions: _headHistoryPointer indexes the newest entry, and
	/// older entries lie at decreasing indices, wrapping from 0 to 249.
	/// </summary>
	private Vector3[] _headPositionHistory;
	private int _headHistoryPointer;
	private float _bodySwimAnimationTime;
	/// <summary>
	/// Multiplier on the body swim wave, eased toward 1 while the front of the body is straight and
	/// toward 0.1 while it bends.
	/// </summary>
	private float _bodySwimAnimationWeight;
	private bool _isBodyStraight;

	//Arms
	private Quaternion[] _armRotationTargets;
	/// <summary>
	/// Extra degrees added to each arm target while turning, indexed like _armRotationTargets: 0
	/// left upper, 1 left lower, 2 right upper, 3 right lower.
	/// </summary>
	private float[] _armRotationAdditionalOffsets;
	/// <summary>
	/// Local Y of each upper arm bone, read in Initialise; during turns the arms slide up to 5
	/// units away from these values.
	/// </summary>
	private float _LArmDefaultPositionY;
	private float _RArmDefaultPositionY;
	private const float LARM_0_ORIGIN_ANGLE = -11;
	private const float LARM_1_ORIGIN_ANGLE = -158;
	private const float RARM_0_ORIGIN_ANGLE = 11;
	private const float RARM_1_ORIGIN_ANGLE = 158;
	/// <summary>
	/// Rate for easing arm rotations; -1 until the first idle tick sets it to 0.4.
	/// </summary>
	private float _armRotationSpeed;
	private float _armsParentTurnAngle;
	private Quaternion _armsIdleCurrentRotation;
	private bool _armsIdleNeedsNewTarget;
	private float _armsIdleNewRotationTarget;
	private Vector3 _newArmLocalPosition;

	//Whiskers
	private const float MIN_WHISKER_DELTA_FOR_LOGGING = 1;
	private const float MAX_WHISKER_DELTA_FOR_LOGGING = 3;
	private const int WHISKER_HISTORY_LENGTH = 150;
	private const int LWHISKER_BONE_LEADER_INDEX = 3;
	private const int RWHISKER_BONE_LEADER_INDEX = 3;

	/// <summary>
	/// Target poses the whisker bones are eased toward each tick; only bones 0 to 2 of each whisker
	/// use them, while bones from index 3 on are laid along the whisker trail.
	/// </summary>
	private Quaternion LWhiskerBone0TargetRotation = Quaternion.identity;
	private Quaternion LWhiskerBone1TargetRotation = Quaternion.identity;
	private Quaternion LWhiskerBone2TargetRotation = Quaternion.identity;
	private Quaternion RWhiskerBone0TargetRotation = Quaternion.identity;
	private Quaternion RWhiskerBone1TargetRotation = Quaternion.identity;
	private Quaternion RWhiskerBone2TargetRotation = Quaternion.identity;

	private const float LWHISKER_0_ORIGIN_ANGLE = -110;
	private const float LWHISKER_1_ORIGIN_ANGLE = 45;
	private const float LWHISKER_2_ORIGIN_ANGLE = 35;
	private const float RWHISKER_0_ORIGIN_ANGLE = 110;
	private const float RWHISKER_1_ORIGIN_ANGLE = -45;
	private const float RWHISKER_2_ORIGIN_ANGLE = -35;

	private float[] _LWhiskerBoneLengths;
	private float[] _RWhiskerBoneLengths;
	/// <summary>
	/// Ring buffers of logged positions of each whisker's bone 3, built the same way as the head
	/// trail but with 1 and 3 unit thresholds.
	/// </summary>
	private Vector3[] _LWhiskerBonePositionHistory;
	private Vector3[] _RWhiskerBonePositionHistory;
	private int _LWhiskerHistoryPointer;
	private int _RWhiskerHistoryPointer;
	/// <summary>
	/// Swim wave phases, advanced inside AnimateSwimOnBoneSpine on every call.
	/// </summary>
	private float _LWhiskerAnimationTime;
	private float _RWhiskerAnimationTime;
	private float _whiskerAnimationSpeed;
	private Vector3 _whiskerPastPosition;
	private Vector3 _whiskerCurrentPosition;
	private Vector3 _whiskerDelta;
	private Vector3 _newWhiskerHistoryPosition;
	/// <summary>
	/// Extra degrees that turn bone 3 of each whisker outwards after flow and swim are applied.
	/// </summary>
	private float _pushWhiskerOutwardsAngle;

	/// <summary>
	/// Set at the end of Initialise, so any later Initialise call does nothing.
	/// </summary>
	private bool _initialised;

	/// <summary>
	/// Only the first call has any effect. The rig's first child must hold, in child order: left
	/// arm upper and lower, right arm upper and lower, left and right whiskers, body, horns, eyes
	/// closed and eyes open. The fixed indices used here and in UpdateAnimation need at least four
	/// bones per whisker.
	/// </summary>
	public void Initialise(int inSkinPatternIndex, int inColourBaseIndex, int inColourSpotIndex, Vec2 inStartPosition, float inInitialSteerAngleInRadians = 0)
	{
		if (!_initialised)
		{
			// Init Steer old angles
			_PastSteerAnglesInRadians = new float[PAST_STEER_ANGLES_COUNT];
			for (int i = 0; i < _PastSteerAnglesInRadians.Length; i++)
			{
				// Every slot starts at the initial angle, so the first ticks see no change and
				// report no circling.
				_PastSteerAnglesInRadians[i] = inInitialSteerAngleInRadians;
			}
			_PastSteerAnglePointer = 0;

			_dragonRig = transform.GetChild(0);
			
			Color baseColour = GeneticsClass.GetBaseColor(inColourBaseIndex, inSkinPatternIndex);
			Color spotColour = GeneticsClass.GetSpotColor(inColourSpotIndex, inSkinPatternIndex);
			
			Texture2D spotTex = AssetBundleManager.LoadAsset<Texture2D>("zk2_server_skins", "dragonTopDownSkin" + Common.ZeroPad(inSkinPatternIndex, 2), false); 
			Texture2D overlayTex = AssetBundleManager.LoadAsset<Texture2D>("zk2_dragonrealm", "Dragon_SkinOverlay", false); 
			Texture2D maskTex = AssetBundleManager.LoadAsset<Texture2D>("zk2_dragonrealm", "Dragon_SkinAlphaMask", false);
			
			_LArmUpperSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(0).GetComponent<SpriteMeshInstance>();
			_LArmLowerSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(1).GetComponent<SpriteMeshInstance>();
			_RArmUpperSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(2).GetComponent<SpriteMeshInstance>();
			_RArmLowerSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(3).GetComponent<SpriteMeshInstance>();
			
			_LWhiskersSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(4).GetComponent<SpriteMeshInstance>();
			_RWhiskersSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(5).GetComponent<SpriteMeshInstance>();

			_bodySpriteMeshInstance = _dragonRig.GetChild(0).GetChild(6).GetComponent<SpriteMeshInstance>();
			
			_headHornsSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(7).GetComponent<SpriteMeshInstance>();
			
			_eyesClosedSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(8).GetComponent<SpriteMeshInstance>();
			_eyesOpenedSpriteMeshInstance = _dragonRig.GetChild(0).GetChild(9).GetComponent<SpriteMeshInstance>();

			// Copy the material before setting colours and textures, so this dragon's tint does
			// not alter the shared material that other renderers draw with.
			_bodySpriteMeshInstance.sharedMaterial = new Material(_bodySpriteMeshInstance.sharedMaterial);
			_bodySpriteMeshInstance.sharedMaterial.SetColor("_BaseColor", baseColour);
			_bodySpriteMeshInstance.sharedMaterial.SetColor("_SpotColor", spotColour);
			_bodySpriteMeshInstance.sharedMaterial.SetTexture("_SpotTex", spotTex);
			_bodySpriteMeshInstance.sharedMaterial.SetTexture("_OverlayTex", overlayTex);
			_bodySpriteMeshInstance.sharedMaterial.SetTexture("_MainTex", maskTex);
			
			// Scales only the rig in X and Y to TargetScale, leaving Z at 1.
			ScaleDragonXY(TargetScale);

			_eyesOpen = true;
			_nextEyesTick = 0;
			// Blinks are made by scaling this bone to zero and back.
			_EyesOpenedBone = _eyesOpenedSpriteMeshInstance.bones[0].transform;
			
			// Body
			
			int _bodyCount = _bodySpriteMeshInstance.bones.Count;
			_bodyBones = new Transform[_bodyCount];
			_bodyBoneLengths = new float[_bodyCount];
			for (int i = 0; i < _bodyCount; i++)
			{
				_bodyBones[i] = _bodySpriteMeshInstance.bones[i].transform;
				_bodyBoneLengths[i] = _bodySpriteMeshInstance.bones[i].length;
			}
			
			float originZ = _bodyBones[0].position.z;
			// The head bone takes the start position but keeps its own Z depth.
			_bodyBones[0].position = new Vector3(inStartPosition.x, inStartPosition.y, originZ);

			// Initial facing is the steer angle plus PI radians, converted to degrees about Z.
			float targetRotation = inInitialSteerAngleInRadians + Mathf.PI;
			_bodyBones[0].rotation = Quaternion.AngleAxis(targetRotation * Mathf.Rad2Deg, swimAxis);

			_bodySwimAnimationTime = 0;
			_bodySwimAnimationWeight = 1;
			
			_headPositionHistory = new Vector3[HEAD_POS_HISTORY_LENGTH];
			_headHistoryPointer = 0;
			// Seed the newest slot with the placed head position.
			_headPositionHistory[_headHistoryPointer] = _bodyBones[0].position;
			
			//LOAD PREVIOUS POSITIONS
			for (int i = HEAD_POS_HISTORY_LENGTH - 1; i > 0; i--)
			{
				// Fill backwards from the last slot: each slot copies the slot after it (slot 249
				// wraps to slot 0) and moves 1.5 down in Y. So slot 249 = start − 1.5, slot 248 =
				// start − 3.0, and so on down to slot 1 = start − 373.5. Reading back from pointer
				// 0 therefore gives a straight trail below the head, spaced at the logging
				// minimum.
				int indexForward = i + 1;
				if (indexForward >= HEAD_POS_HISTORY_LENGTH)
				{
					indexForward -= HEAD_POS_HISTORY_LENGTH;
				}
				Vector3 tempPos = _headPositionHistory[ indexForward ];
				tempPos.y -= MIN_HEAD_DELTA_FOR_LOGGING;
				_headPositionHistory[ i ] = tempPos;
			}

			//ARMS
			_LArmBones = new Transform[2];
			_LArmBones[0] = _LArmUpperSpriteMeshInstance.bones[0].transform;
			_LArmBones[1] = _LArmLowerSpriteMeshInstance.bones[0].transform;
			
			_RArmBones = new Transform[2];
			_RArmBones[0] = _RArmUpperSpriteMeshInstance.bones[0].transform;
			_RArmBones[1] = _RArmLowerSpriteMeshInstance.bones[0].transform;

			_LArmBones[0].localRotation = Quaternion.AngleAxis(315, swimAxis);
			_LArmBones[1].localRotation = Quaternion.AngleAxis(-130, swimAxis);
			_RArmBones[0].localRotation = Quaternion.AngleAxis(LWHISKER_1_ORIGIN_ANGLE, swimAxis);
			_RArmBones[1].localRotation = Quaternion.AngleAxis(130, swimAxis);
						
			// -1 marks the speed as unset: the idle branch replaces it with 0.4 on first use, and
			// the moving branch overwrites it every tick.
			_armRotationSpeed = -1;
			// An identity target means no target yet, and the idle branch then picks a random one
			// for that bone.
			_armRotationTargets = new [] {
				Quaternion.identity,
				Quaternion.identity,
				Quaternion.identity,
				Quaternion.identity
			};
			_armRotationAdditionalOffsets = new [] {0f, 0f, 0f, 0f};

			// Captured once; the arm slide during turns is measured from these values.
			_LArmDefaultPositionY = _LArmBones[0].localPosition.y;
			_RArmDefaultPositionY = _RArmBones[0].localPosition.y;

			// Start each arm bone at its rest angle. These angles are also the centres of idle
			// targets and the low-speed ends of moving targets.
			_LArmBones[0].localRotation = Quaternion.AngleAxis(LARM_0_ORIGIN_ANGLE, swimAxis);
			_LArmBones[1].localRotation = Quaternion.AngleAxis(LARM_1_ORIGIN_ANGLE, swimAxis);
			_RArmBones[0].localRotation = Quaternion.AngleAxis(RARM_0_ORIGIN_ANGLE, swimAxis);
			_RArmBones[1].localRotation = Quaternion.AngleAxis(RARM_1_ORIGIN_ANGLE, swimAxis);

			//Whiskers
			
			int count = _LWhiskersSpriteMeshInstance.bones.Count;
			_LWhiskerBones = new Transform[count];
			_LWhiskerBoneLengths = new float[count];
			for (int i = 0; i < count; i++)
			{
				_LWhiskerBones[i] = _LWhiskersSpriteMeshInstance.bones[i].transform;
				_LWhiskerBoneLengths[i] = _LWhiskersSpriteMeshInstance.bones[i].length;
			}
			
			int rCount = _RWhiskersSpriteMeshInstance.bones.Count;
			_RWhiskerBones = new Transform[rCount];
			_RWhiskerBoneLengths = new float[rCount];
			for (int i = 0; i < rCount; i++)
			{
				_RWhiskerBones[i] = _RWhiskersSpriteMeshInstance.bones[i].transform;
				_RWhiskerBoneLengths[i] = _RWhiskersSpriteMeshInstance.bones[i].length;
			}
			
			//Inits
			_LWhiskerBones[0].localRotation = Quaternion.AngleAxis(LWHISKER_0_ORIGIN_ANGLE, swimAxis);
			_LWhiskerBones[1].localRotation = Quaternion.AngleAxis(LWHISKER_1_ORIGIN_ANGLE, swimAxis);
			_LWhiskerBones[2].localRotation = Quaternion.AngleAxis(LWHISKER_2_ORIGIN_ANGLE, swimAxis);
			_RWhiskerBones[0].localRotation = Quaternion.AngleAxis(RWHISKER_0_ORIGIN_ANGLE, swimAxis);
			_RWhiskerBones[1].localRotation = Quaternion.AngleAxis(RWHISKER_1_ORIGIN_ANGLE, swimAxis);
			_RWhiskerBones[2].localRotation = Quaternion.AngleAxis(RWHISKER_2_ORIGIN_ANGLE, swimAxis);

			_LWhiskerAnimationTime = 0;
			_RWhiskerAnimationTime = Mathf.PI; //Animate Right whisker out of phase with left

			_LWhiskerBonePositionHistory = new Vector3[WHISKER_HISTORY_LENGTH];
			_RWhiskerBonePositionHistory = new Vector3[WHISKER_HISTORY_LENGTH];
			_LWhiskerHistoryPointer = 0;
			_RWhiskerHistoryPointer = 0;
			// Whisker trails follow bone 3 of each whisker, the first bone laid along the trail;
			// bones 0 to 2 are posed by target angles instead.
			_LWhiskerBonePositionHistory[_LWhiskerHistoryPointer] = _LWhiskerBones[LWHISKER_BONE_LEADER_INDEX].position;
			_RWhiskerBonePositionHistory[_RWhiskerHistoryPointer] = _RWhiskerBones[RWHISKER_BONE_LEADER_INDEX].position;
			
			//LOAD PREVIOUS POSITIONS
			for (int i = WHISKER_HISTORY_LENGTH - 1; i > 0; i--)
			{
				// Same backward fill as the head trail but 1 unit apart: slot 149 = tip − 1 in Y,
				// down to slot 1 = tip − 149.
				int indexForward = i + 1;
				if (indexForward >= WHISKER_HISTORY_LENGTH)
				{
					indexForward -= WHISKER_HISTORY_LENGTH;
				}
				Vector3 tempPos = _LWhiskerBonePositionHistory[ indexForward ];
				tempPos.y -= 1;
				_LWhiskerBonePositionHistory[ i ] = tempPos;
			}
			for (int i = WHISKER_HISTORY_LENGTH - 1; i > 0; i--)
			{
				int indexForward = i + 1;
				if (indexForward >= WHISKER_HISTORY_LENGTH)
				{
					indexForward -= WHISKER_HISTORY_LENGTH;
				}
				Vector3 tempPos = _RWhiskerBonePositionHistory[ indexForward ];
				tempPos.y -= 1;
				_RWhiskerBonePositionHistory[ i ] = tempPos;
			}

			// This object's Animator receives the FadeIn and FadeOut triggers for the glow.
			_glowAnimator = GetComponent<Animator>();
			
			_initialised = true;
		}
	}

	public void DisableTrailRenderer()
	{
		// Deactivates the trail's whole GameObject; nothing in this class reactivates it.
		_trailRenderer.gameObject.SetActive(false);
	}

	/// <summary>
	/// Write-only. Copies the current start colour with the new alpha into both ends, so any
	/// separate end colour is replaced by the start colour.
	/// </summary>
	public float TrailAlpha
	{
		set
		{
			Color color = _trailRenderer.startColor;
			color.a = value;
			_trailRenderer.startColor = color;
			_trailRenderer.endColor = color;
		}
	}

	public void StopEmittingTrailParticles()
	{
		// EmissionModule is a struct view onto the particle system, so setting enabled on this
		// local copy still takes effect.
		ParticleSystem.EmissionModule em = _trailParticleSystem.emission;
		em.enabled = false;
	}

	private void ScaleDragonXY(float inSize)
	{
		_dragonRig.localScale = new Vector3(inSize, inSize, 1.0f);
	}

	/// <summary>
	/// inSpeed drives the effects and pose scaling, the head bone is moved to
	/// inDragonHeadBonePosition, and inCurrentUpdateTick schedules blinks. inElapsedSeconds scales
	/// every easing rate, and rates above 1 saturate because Lerp clamps t. The order inside
	/// matters: trail logging before flow, flow before swim, and whisker flow and swim before the
	/// outward push.
	/// </summary>
	public void UpdateAnimation(float inElapsedSeconds,  int inCurrentUpdateTick, float inSpeed, Vec2 inDragonHeadBonePosition, float inSteerAngleInRadians, bool inEyesForcedClosed = false)
	{
		if (inSpeed >= MIN_PARTICLE_EFFCECT_SPEED)
		{
			// Play and the fade-in trigger fire only on the transition, not on every tick above
			// the threshold.
			if (_trailParticleSystem.isPlaying == false)
			{
				_trailParticleSystem.Play();
				_glowAnimator.SetTrigger(FADE_IN_HASH);
			}
		}
		else
		{
			if (_trailParticleSystem.isPlaying)
			{
				_trailParticleSystem.Stop();
				_glowAnimator.SetTrigger(FADE_OUT_HASH);
			}
		}

		// Speed is divided by 155 and clamped to [0.15, 1]: inSpeed 10 gives 0.15, 31 gives 0.2,
		// 77.5 gives 0.5 and 200 gives 1. The 0.15 floor keeps speed-scaled motion from ever fully
		// stopping.
		float speedPercentage = Mathf.Min(Mathf.Max(inSpeed / 155f, 0.15f), 1);
		
		//START Steer Circling
		_PastSteerAnglePointer++;
		if (_PastSteerAnglePointer >= PAST_STEER_ANGLES_COUNT)
		{
			// Advance first and then write, so the pointer always marks the newest angle.
			_PastSteerAnglePointer = 0;
		}
		_PastSteerAnglesInRadians[_PastSteerAnglePointer] = inSteerAngleInRadians;
		
		int LeftRightCircling = 0;
		int PastListSubPointer = 0;
		float sum = 0;
		// The sum telescopes: after step i it equals the newest angle minus the angle i ticks ago,
		// and each step counts the sign of that net change. LeftRightCircling therefore ranges
		// from −3 to 3; angles 0.1, 0.2, 0.3, 0.4 (oldest to newest) give sums 0.1, 0.2, 0.3 and a
		// result of 3.
		for (int i = 1; i < PAST_STEER_ANGLES_COUNT; i++)
		{
			PastListSubPointer = _PastSteerAnglePointer - i + 1;
			if (PastListSubPointer < 0) { PastListSubPointer += PAST_STEER_ANGLES_COUNT; }
			sum += _PastSteerAnglesInRadians[PastListSubPointer];
			PastListSubPointer = _PastSteerAnglePointer - i;
			if (PastListSubPointer < 0) { PastListSubPointer += PAST_STEER_ANGLES_COUNT; }
			sum -= _PastSteerAnglesInRadians[PastListSubPointer];

			if (sum < 0)
			{
				LeftRightCircling--;
			}
			else if (sum > 0)
			{
				LeftRightCircling++;
			}
		}
		
		//END Steer Circling

		_bodyBones[0].position = new Vector3(inDragonHeadBonePosition.x, inDragonHeadBonePosition.y, _bodyBones[0].position.z);
		
		//BODY
		_headPastPosition = _headPositionHistory[_headHistoryPointer];
		// While the head is more than 1.5 units from the newest trail point, append a point that
		// is either 5 units toward the head or the head itself. A head 12 units away logs points
		// at 5, 10 and 12; a head 1.2 units away logs nothing. Only X and Y are measured.
		_headCurrentPosition = _bodyBones[0].position;
		_headDelta = _headCurrentPosition - _headPastPosition;
		while (((Vector2)_headDelta).sqrMagnitude > MIN_HEAD_DELTA_FOR_LOGGING * MIN_HEAD_DELTA_FOR_LOGGING)
		{
			if (((Vector2)_headDelta).sqrMagnitude > MAX_HEAD_DELTA_FOR_LOGGING * MAX_HEAD_DELTA_FOR_LOGGING)
			{
				_newHeadHistoryPosition = _headPastPosition + (_headDelta.normalized * MAX_HEAD_DELTA_FOR_LOGGING);
			}
			else
			{
				_newHeadHistoryPosition = _headCurrentPosition;
			}
			_headHistoryPointer++;
			if (_headHistoryPointer >= HEAD_POS_HISTORY_LENGTH) { _headHistoryPointer = 0; }
			_headPositionHistory[ _headHistoryPointer ] = _newHeadHistoryPosition;
			_headPastPosition = _newHeadHistoryPosition;
			_headDelta = _headCurrentPosition - _headPastPosition;
		}
		
		// Lays every body bone after the head along the trail, writing absolute world rotations
		// that are rebuilt fresh each tick.
		AnimateFlowOnBoneSpine(ref _headPositionHistory, ref _bodyBones, ref _bodyBoneLengths, BODY_BONE_LEADER_INDEX, _headHistoryPointer, HEAD_POS_HISTORY_LENGTH);

		//BODY SWIM
		_isBodyStraight = true;
		// Compares world rotations of neighbouring bones from the head back, skipping the last
		// four. Any joint bent more than 5 degrees (the head-delta constant reused as an angle)
		// marks the body as curved.
		for (int i = 1; i < _bodyBones.Length - 4; i++)
		{
			if (Quaternion.Angle(_bodyBones[i].rotation, _bodyBones[i-1].rotation) > MAX_HEAD_DELTA_FOR_LOGGING)
			{
				_isBodyStraight = false;
				break;
			}
		}
			
		if (_isBodyStraight)
		{
			// A straight body regains the full wave at rate 1.2 × clamp(speed, 0.5, 1.2); a bent
			// body fades toward 0.1 at the slower rate 0.8 × clamp(speed, 0.5, 1).
			_bodySwimAnimationWeight = Mathf.Lerp(_bodySwimAnimationWeight, 1, 1.2f * Mathf.Clamp(speedPercentage, 0.5f, 1.2f) * inElapsedSeconds);
		}
		else
		{
			_bodySwimAnimationWeight = Mathf.Lerp(_bodySwimAnimationWeight, 0.1f, 0.8f * Mathf.Clamp(speedPercentage, 0.5f, 1) * inElapsedSeconds);
		}
		
		// Body swim uses phase speed 0.5, a base amplitude of 3 degrees and flex 0.0175. It must
		// follow AnimateFlowOnBoneSpine, because it multiplies onto the rotations that call just
		// set.
		AnimateSwimOnBoneSpine(ref _bodyBones, BODY_BONE_LEADER_INDEX, speedPercentage, inElapsedSeconds, ref _bodySwimAnimationTime, 0.5f, 3 * Mathf.Deg2Rad, 0.0175f, _bodySwimAnimationWeight);
		
		//ARMS
		
		_armsParentTurnAngle = _bodyBones[2].localEulerAngles.z;
		// Bone 2's local Z angle is mapped to (−180, 180], so 350 becomes −10; this signed turn is
		// what the arms react to.
		if (_armsParentTurnAngle > 180) { _armsParentTurnAngle -= 360; }

		_newArmLocalPosition = _LArmBones[0].transform.localPosition;
		// Left arm target Y: the turn is divided by −45 (the RWHISKER_1 constant) and clamped by
		// Lerp to 0–1. A turn of −22.5 targets default + 2.5, and positive turns target the
		// default. The Y is eased at rate elapsed × 1.5 × speed.
		_newArmLocalPosition.y = Mathf.Lerp(_newArmLocalPosition.y, Mathf.Lerp(_LArmDefaultPositionY, _LArmDefaultPositionY + 5, _armsParentTurnAngle / RWHISKER_1_ORIGIN_ANGLE), inElapsedSeconds * MIN_HEAD_DELTA_FOR_LOGGING * speedPercentage);
		_LArmBones[0].transform.localPosition = _newArmLocalPosition;
		
		_newArmLocalPosition = _RArmBones[0].transform.localPosition;
		// Mirror for the right arm using turn / 45, so a turn of 45 or more targets default − 5.
		_newArmLocalPosition.y = Mathf.Lerp(_newArmLocalPosition.y, Mathf.Lerp(_RArmDefaultPositionY, _RArmDefaultPositionY - 5, _armsParentTurnAngle / LWHISKER_1_ORIGIN_ANGLE), inElapsedSeconds * MIN_HEAD_DELTA_FOR_LOGGING * speedPercentage);
		_RArmBones[0].transform.localPosition = _newArmLocalPosition;

		// Idle pose below 0.2, which means inSpeed under 31.
		if (speedPercentage < 0.2f)
		{
			if (_armRotationSpeed < 0) _armRotationSpeed = 0.4f;
			_armsIdleNeedsNewTarget = false;
			// i maps to bones: 0 and 1 are left upper and lower, 2 and 3 are right upper and
			// lower; i / 2 picks the side and i % 2 picks the segment.
			for (int i = 0; i < _armRotationTargets.Length; i++)
			{
				if (i / 2 > 0)
				{
					_armsIdleCurrentRotation = _RArmBones[i % 2].localRotation;
				}
				else
				{
					_armsIdleCurrentRotation = _LArmBones[i % 2].localRotation;
				}
				// A bone needs a new target when it has none yet or has come within 0.5 degrees of
				// its target. The flag is cleared only before the loop, so once one index needs a
				// target, every later index in the same pass also gets one.
				if (_armRotationTargets[i] == Quaternion.identity)
				{
					_armsIdleNeedsNewTarget = true;
				}
				else if (Quaternion.Angle(_armsIdleCurrentRotation, _armRotationTargets[i]) < 0.5f)
				{
					_armsIdleNeedsNewTarget = true;
				}
				if (_armsIdleNeedsNewTarget)
				{
					// Caps the rate at 0.4 so the arms drift slowly once the dragon stops moving.
					if (_armRotationSpeed > 0.4f) _armRotationSpeed = 0.4f;
					if (i % 2 == 0)
					{
						_armsIdleNewRotationTarget = i/2 > 0 ? RARM_0_ORIGIN_ANGLE : LARM_0_ORIGIN_ANGLE;
						// Upper bones pick within ±10 degrees of rest, lower bones within ±15.
						_armsIdleNewRotationTarget += UnityEngine.Random.Range(-10f, 10f);
					}
					else
					{
						_armsIdleNewRotationTarget = i/2 > 0 ? RARM_1_ORIGIN_ANGLE : LARM_1_ORIGIN_ANGLE;
						_armsIdleNewRotationTarget += UnityEngine.Random.Range(-15f, 15f);
					}
					_armRotationTargets[i] = Quaternion.AngleAxis(_armsIdleNewRotationTarget, swimAxis);
				}
			}
		}
		else
		{
			// While moving, arms ease at a rate of 0.8 to 1.2, rising with speed.
			_armRotationSpeed = Mathf.Lerp(0.8f, 1.2f, speedPercentage);
			
			// Turn offsets apply only past 15 degrees of turn, using percentage = turn / 25
			// clamped by Lerp. A turn of 20 gives offsets 12, 0, 20, −20, and turns beyond 25
			// saturate at 15, 0, 25, −25. Within ±15 the offsets decay toward zero at rate 1.5 ×
			// elapsed.
			if (Mathf.Abs(_armsParentTurnAngle) > 15)
			{
				float percentage;
				if (_armsParentTurnAngle > 0)
				{
					percentage = _armsParentTurnAngle / 25;
					_armRotationAdditionalOffsets[0] = Mathf.Lerp(0f, 15f, percentage);
					_armRotationAdditionalOffsets[1] = Mathf.Lerp(0f, 0f, percentage);
					_armRotationAdditionalOffsets[2] = Mathf.Lerp(0f, 25f, percentage);
					_armRotationAdditionalOffsets[3] = Mathf.Lerp(0f, -25f, percentage);
				}
				else if (_armsParentTurnAngle < 0)
				{
					percentage = _armsParentTurnAngle / -25;
					_armRotationAdditionalOffsets[0] = Mathf.Lerp(0f, -25f, percentage);
					_armRotationAdditionalOffsets[1] = Mathf.Lerp(0f, 25f, percentage);
					_armRotationAdditionalOffsets[2] = Mathf.Lerp(0f, -15f, percentage);
					_armRotationAdditionalOffsets[3] = Mathf.Lerp(0f, 0f, percentage);
				}
			}
			else
			{
				for (int i = 0; i < _armRotationAdditionalOffsets.Length; i++)
				{
					_armRotationAdditionalOffsets[i] = Mathf.Lerp(_armRotationAdditionalOffsets[i], 0, MIN_HEAD_DELTA_FOR_LOGGING * inElapsedSeconds);
				}
			}
			
			// Targets move from the rest angles toward tucked angles (−3, −165, 3, 165) as speed
			// rises, then add the turn offsets; at speed 1 the left upper target is −3 plus its
			// offset.
			_armRotationTargets[0] = Quaternion.AngleAxis(Mathf.Lerp(LARM_0_ORIGIN_ANGLE, -3, speedPercentage) + _armRotationAdditionalOffsets[0], swimAxis);
			_armRotationTargets[1] = Quaternion.AngleAxis(Mathf.Lerp(LARM_1_ORIGIN_ANGLE, -165, speedPercentage) + _armRotationAdditionalOffsets[1], swimAxis);
			_armRotationTargets[2] = Quaternion.AngleAxis(Mathf.Lerp(RARM_0_ORIGIN_ANGLE, 3, speedPercentage) + _armRotationAdditionalOffsets[2], swimAxis);
			_armRotationTargets[3] = Quaternion.AngleAxis(Mathf.Lerp(RARM_1_ORIGIN_ANGLE, 165, speedPercentage) + _armRotationAdditionalOffsets[3], swimAxis);
		}

		// Ease all four arm bones toward their targets; Quaternion.Lerp clamps t, so a t above 1
		// snaps straight to the target.
		_LArmBones[0].localRotation = Quaternion.Lerp(_LArmBones[0].localRotation, _armRotationTargets[0], inElapsedSeconds * _armRotationSpeed);
		_LArmBones[1].localRotation = Quaternion.Lerp(_LArmBones[1].localRotation, _armRotationTargets[1], inElapsedSeconds * _armRotationSpeed);
		_RArmBones[0].localRotation = Quaternion.Lerp(_RArmBones[0].localRotation, _armRotationTargets[2], inElapsedSeconds * _armRotationSpeed);
		_RArmBones[1].localRotation = Quaternion.Lerp(_RArmBones[1].localRotation, _armRotationTargets[3], inElapsedSeconds * _armRotationSpeed);

		//WHISKER
		_whiskerAnimationSpeed = Mathf.Lerp(0.1f, 2.5f, speedPercentage);
		// Fixed swept poses apply when at least two of the three steer changes agree on a side.
		// The else branch moves from the rest angles toward narrower ones as speed rises; for
		// example, left bone 0 goes from −110 at speed 0 to −60 at speed 1.
		if (LeftRightCircling >= 2)
		{
			LWhiskerBone0TargetRotation = Quaternion.AngleAxis(-60, swimAxis);
			LWhiskerBone1TargetRotation = Quaternion.AngleAxis(40, swimAxis);
			LWhiskerBone2TargetRotation = Quaternion.AngleAxis(7.5f, swimAxis);
			RWhiskerBone0TargetRotation = Quaternion.AngleAxis(65, swimAxis);
			RWhiskerBone1TargetRotation = Quaternion.AngleAxis(-20, swimAxis);
			RWhiskerBone2TargetRotation = Quaternion.AngleAxis(-15, swimAxis);
		}
		else if (LeftRightCircling <= -2)
		{
			LWhiskerBone0TargetRotation = Quaternion.AngleAxis(-65, swimAxis);
			LWhiskerBone1TargetRotation = Quaternion.AngleAxis(20, swimAxis);
			LWhiskerBone2TargetRotation = Quaternion.AngleAxis(15, swimAxis);
			RWhiskerBone0TargetRotation = Quaternion.AngleAxis(60, swimAxis);
			RWhiskerBone1TargetRotation = Quaternion.AngleAxis(-40, swimAxis);
			RWhiskerBone2TargetRotation = Quaternion.AngleAxis(-7.5f, swimAxis);
		}
		else
		{
			LWhiskerBone0TargetRotation = Quaternion.AngleAxis(LWHISKER_0_ORIGIN_ANGLE + 50 * speedPercentage, swimAxis);
			LWhiskerBone1TargetRotation = Quaternion.AngleAxis(LWHISKER_1_ORIGIN_ANGLE - 5 * speedPercentage, swimAxis);
			LWhiskerBone2TargetRotation = Quaternion.AngleAxis(LWHISKER_2_ORIGIN_ANGLE - 27.5f * speedPercentage, swimAxis);
			RWhiskerBone0TargetRotation = Quaternion.AngleAxis(RWHISKER_0_ORIGIN_ANGLE - 50 * speedPercentage, swimAxis);
			RWhiskerBone1TargetRotation = Quaternion.AngleAxis(RWHISKER_1_ORIGIN_ANGLE + 5 * speedPercentage, swimAxis);
			RWhiskerBone2TargetRotation = Quaternion.AngleAxis(RWHISKER_2_ORIGIN_ANGLE + 27.5f * speedPercentage, swimAxis);
			
			//Whiskers flop about in idle
			_whiskerAnimationSpeed *= 0.75f;
		}

		_LWhiskerBones[0].localRotation = Quaternion.Lerp(_LWhiskerBones[0].localRotation, LWhiskerBone0TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		_LWhiskerBones[1].localRotation = Quaternion.Lerp(_LWhiskerBones[1].localRotation, LWhiskerBone1TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		_LWhiskerBones[2].localRotation = Quaternion.Lerp(_LWhiskerBones[2].localRotation, LWhiskerBone2TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		_RWhiskerBones[0].localRotation = Quaternion.Lerp(_RWhiskerBones[0].localRotation, RWhiskerBone0TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		_RWhiskerBones[1].localRotation = Quaternion.Lerp(_RWhiskerBones[1].localRotation, RWhiskerBone1TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		_RWhiskerBones[2].localRotation = Quaternion.Lerp(_RWhiskerBones[2].localRotation, RWhiskerBone2TargetRotation, _whiskerAnimationSpeed * inElapsedSeconds);
		
		// Same trail logging as the head, for left whisker bone 3, with 1 and 3 unit thresholds.
		_whiskerPastPosition = _LWhiskerBonePositionHistory[_LWhiskerHistoryPointer];
		_whiskerCurrentPosition = _LWhiskerBones[LWHISKER_BONE_LEADER_INDEX].position;
		_whiskerDelta = _whiskerCurrentPosition - _whiskerPastPosition;
		while (((Vector2)_whiskerDelta).sqrMagnitude > MIN_WHISKER_DELTA_FOR_LOGGING * MIN_WHISKER_DELTA_FOR_LOGGING)
		{
			if (((Vector2)_whiskerDelta).sqrMagnitude > MAX_WHISKER_DELTA_FOR_LOGGING * MAX_WHISKER_DELTA_FOR_LOGGING)
			{
				_newWhiskerHistoryPosition = _whiskerPastPosition + (_whiskerDelta.normalized * MAX_WHISKER_DELTA_FOR_LOGGING);
			}
			else
			{
				_newWhiskerHistoryPosition = _whiskerCurrentPosition;
			}
			_LWhiskerHistoryPointer++;
			if (_LWhiskerHistoryPointer >= WHISKER_HISTORY_LENGTH) { _LWhiskerHistoryPointer = 0; }
			_LWhiskerBonePositionHistory[ _LWhiskerHistoryPointer ] = _newWhiskerHistoryPosition;
			_whiskerPastPosition = _newWhiskerHistoryPosition;
			_whiskerDelta = _whiskerCurrentPosition - _whiskerPastPosition;
		}
		
		// The right whisker pass reuses the scratch fields from the left pass, which are
		// overwritten here.
		_whiskerPastPosition = _RWhiskerBonePositionHistory[_RWhiskerHistoryPointer];
		_whiskerCurrentPosition = _RWhiskerBones[RWHISKER_BONE_LEADER_INDEX].position;
		_whiskerDelta = _whiskerCurrentPosition - _whiskerPastPosition;
		while (((Vector2)_whiskerDelta).sqrMagnitude > MIN_WHISKER_DELTA_FOR_LOGGING * MIN_WHISKER_DELTA_FOR_LOGGING)
		{
			if (((Vector2)_whiskerDelta).sqrMagnitude > MAX_WHISKER_DELTA_FOR_LOGGING * MAX_WHISKER_DELTA_FOR_LOGGING)
			{
				_newWhiskerHistoryPosition = _whiskerPastPosition + (_whiskerDelta.normalized * MAX_WHISKER_DELTA_FOR_LOGGING);
			}
			else
			{
				_newWhiskerHistoryPosition = _whiskerCurrentPosition;
			}
			_RWhiskerHistoryPointer++;
			if (_RWhiskerHistoryPointer >= WHISKER_HISTORY_LENGTH) { _RWhiskerHistoryPointer = 0; }
			_RWhiskerBonePositionHistory[ _RWhiskerHistoryPointer ] = _newWhiskerHistoryPosition;
			_whiskerPastPosition = _newWhiskerHistoryPosition;
			_whiskerDelta = _whiskerCurrentPosition - _whiskerPastPosition;
		}
		
		// Whisker flow starts from bone 3 and swim from bone 2. Bones from 3 on follow their trail
		// plus a small wave (0.01 rad base amplitude), while bones 0 to 2 keep their eased pose.
		AnimateFlowOnBoneSpine(ref _LWhiskerBonePositionHistory, ref _LWhiskerBones, ref _LWhiskerBoneLengths, LWHISKER_BONE_LEADER_INDEX, _LWhiskerHistoryPointer, WHISKER_HISTORY_LENGTH);
		AnimateSwimOnBoneSpine(ref _LWhiskerBones, 2, speedPercentage, inElapsedSeconds, ref _LWhiskerAnimationTime, 0.5f, 0.01f, 0.02f);

		AnimateFlowOnBoneSpine(ref _RWhiskerBonePositionHistory, ref _RWhiskerBones, ref _RWhiskerBoneLengths, RWHISKER_BONE_LEADER_INDEX, _RWhiskerHistoryPointer, WHISKER_HISTORY_LENGTH);
		AnimateSwimOnBoneSpine(ref _RWhiskerBones, 2, speedPercentage, inElapsedSeconds, ref _RWhiskerAnimationTime, 0.5f, 0.01f, 0.02f);

		//Corkscrew the whisker heads at idle - various min lengths are a bit awkward, so compensate with pushing them outwards
		_pushWhiskerOutwardsAngle = Mathf.Lerp(14, 8, speedPercentage * 2);
		_LWhiskerBones[3].localRotation *= Quaternion.AngleAxis(-_pushWhiskerOutwardsAngle, swimAxis);
		_RWhiskerBones[3].localRotation *= Quaternion.AngleAxis(_pushWhiskerOutwardsAngle, swimAxis);
		
		//Eyes

		if (inCurrentUpdateTick > _nextEyesTick)
		{
			// The first eligible tick only schedules the first blink, 500 to 6999 ticks ahead
			// (integer Random.Range excludes the max).
			if (_nextEyesTick == 0)
			{
				_nextEyesTick = inCurrentUpdateTick + UnityEngine.Random.Range(500, 7000);
			}
			else
			{
				if (_eyesOpen)
				{
					// Eyes close by zeroing the open-eyes bone scale for 200 ticks, then reopen
					// for another random 500 to 6999 ticks.
					_eyesOpen = false;
					_EyesOpenedBone.localScale = Vector3.zero;
					_nextEyesTick = inCurrentUpdateTick + 200;
				}
				else
				{
					_eyesOpen = true;
					_EyesOpenedBone.localScale = Vector3.one;
					_nextEyesTick = inCurrentUpdateTick + UnityEngine.Random.Range(500, 7000);
				}
			}
		}
	}

		
	/// <summary>
	/// For each bone after inLeadBoneIndex, walks the trail backwards from the newest point until a
	/// point lies at least the previous bone's length from the previous bone. It then finds where
	/// the circle of that length around the previous bone crosses the segment to the next newer
	/// point, and turns the previous bone toward it. The search pointer carries over between bones,
	/// so each bone searches only further back than the one before.
	/// </summary>
	private void AnimateFlowOnBoneSpine(ref Vector3[] inBonePositionHistory, ref Transform[] inBoneTransforms,
		ref float[] inBoneLengths, int inLeadBoneIndex, int inHistoryPointerIndex, int inHistoryLength)
	{
		int tempPointer = inHistoryPointerIndex;
		
		float dragonBodyBoneCount = inBoneTransforms.Length;
		for (int i = inLeadBoneIndex + 1; i < dragonBodyBoneCount; i++)
		{
			int parentBonePointer = i - 1;

			float targetLength = inBoneLengths[parentBonePointer];
			float targetLengthSqrd = targetLength * targetLength;
			// Read after the previous iteration turned the bone before, so it reflects this tick's
			// pose.
			Vector3 parentBonePosition = inBoneTransforms[parentBonePointer].position;
			float sqrdDistance = 0;

			while (true)
			{
				// Only X and Y are compared, through the Vector2 conversion.
				Vector2 test = inBonePositionHistory[tempPointer] - parentBonePosition;
				sqrdDistance = test.sqrMagnitude;

				if (sqrdDistance < targetLengthSqrd)
				{
					tempPointer--;
					if(tempPointer < 0) { tempPointer += inHistoryLength; }
				}
				else
				{
					break;
				}
			}

			// Outer is the first point far enough away and inner is the next newer one (wrapping),
			// so the circle crosses between them.
			int outerPointer = tempPointer;
			int innerPointer = tempPointer + 1;
			if (innerPointer >= inHistoryLength) { innerPointer -= inHistoryLength; }
		
			Vector2 targetPosition;
			FindBoneTargetPos(parentBonePosition, targetLength, inBonePositionHistory[innerPointer], inBonePositionHistory[outerPointer], out targetPosition);

			Vector2 deltaPosition = targetPosition - new Vector2(parentBonePosition.x, parentBonePosition.y);
			// Targets almost straight along −X get an explicit 180 degree turn about Z, since
			// opposite vectors give FromToRotation no unique axis.
			if (deltaPosition.x < 0 && Mathf.Abs(deltaPosition.y) < 0.2f)
			{
				inBoneTransforms[parentBonePointer].rotation = Quaternion.Euler(0,0,180);
			}
			else
			{
				inBoneTransforms[parentBonePointer].rotation = Quaternion.FromToRotation(Vector3.right, new Vector3(deltaPosition.x, deltaPosition.y, 0));
			}
		}
	}

	private void AnimateSwimOnBoneSpine(ref Transform[] inBoneTransforms, int inLeadBoneIndex, float inSwimSpeedPercentage, float inElapsedSeconds, ref float inSwimAnimationTime, float inSwimAnimationSpeed, float inSwimAnimationMagnitudeFactor, float inSwimAnimationFlexFactor, float inSwimAnimationWeight = 1)
	{
		// powerFactor is 0.6 + 0.5 × speed: 0.675 at the 0.15 floor and 1.1 at full speed.
		float dragonBodyBoneCount = inBoneTransforms.Length;
		float powerFactor = 0.6f + 0.5f * inSwimSpeedPercentage;
		//For SINE tail motion
		for (int i = inLeadBoneIndex + 1; i < dragonBodyBoneCount - 1; i++)
		{
			// The phase advances once per bone, so one call adds (bones swung) × elapsed × speed
			// to inSwimAnimationTime.
			inSwimAnimationTime += inElapsedSeconds * inSwimSpeedPercentage;
			// Each bone lags the previous one by 0.52 rad, giving a wave that travels down the
			// spine.
			float swimAngle = inSwimAnimationTime * inSwimAnimationSpeed - (i * 0.52f);
			// Amplitude in degrees is magnitude × power × (1 + flex × i^2.6) × cos. For the body
			// at full speed, bone 1 swings up to 3 × 1.1 × 1.0175 ≈ 3.36 degrees, and later bones
			// swing more.
			float zwagtest = inSwimAnimationMagnitudeFactor * powerFactor * (1f + inSwimAnimationFlexFactor * Mathf.Pow(i, 2.6f)) * Mathf.Cos(swimAngle) * Mathf.Rad2Deg;

			// Multiplies onto the current rotation, so it relies on the flow step having set these
			// rotations fresh this tick; otherwise the offsets would accumulate. The loop stops
			// one bone before the last.
			inBoneTransforms[i].rotation *= Quaternion.AngleAxis(zwagtest * inSwimAnimationWeight, swimAxis);
		}
	}

	#region COLLISION MATHS	

	// Where the line through inPoint1 and inPoint2 meets the circle of inRadius round inCentre: returns how many points (0, 1 or 2).
	public static int FindLineCircleIntersections(Vector2 inCentre, float inRadius, Vector2 inPoint1, Vector2 inPoint2, out Vector2 outIntersection1, out Vector2 outIntersection2)
	{
		// Solves |inPoint1 + t·d − centre|² = r² for t: a = d·d, b = 2 f·d, c = f·f − r². The
		// points lie on the infinite line, with t not limited to 0..1.
		Vector2 d = inPoint2 - inPoint1, f = inPoint1 - inCentre;
		float a = Vector2.Dot(d, d), b = 2 * Vector2.Dot(f, d), det = b * b - 4 * a * (Vector2.Dot(f, f) - inRadius * inRadius);
		// Coincident input points (a ≈ 0) or a negative discriminant return 0, with both outputs
		// set to NaN.
		if (a <= 0.0000001f || det < 0) { outIntersection1 = outIntersection2 = new Vector2(float.NaN, float.NaN); return 0; }
		float root = Mathf.Sqrt(det);
		outIntersection1 = inPoint1 + d * ((-b + root) / (2 * a));
		outIntersection2 = inPoint1 + d * ((-b - root) / (2 * a));
		// A discriminant of exactly zero counts as a tangent with one point, and both outputs are
		// then equal.
		return det == 0 ? 1 : 2;
	}
		
	/// <summary>
	/// Inclusive bounding-box test. For a point already on the line through both ends, as
	/// FindLineCircleIntersections produces, lying inside the box means lying on the segment.
	/// </summary>
	public static bool CheckIfIntersectionIsBetweenSegmentPoints(Vector2 inIntersectionPoint, Vector2 inSegmentStart, Vector2 inSegmentEnd)
	{
		float SegLeft, SegRight;
		if (inSegmentStart.x > inSegmentEnd.x)
		{
			SegLeft = inSegmentEnd.x;
			SegRight = inSegmentStart.x;
		}
		else
		{
			SegLeft = inSegmentStart.x;
			SegRight = inSegmentEnd.x;
		}

		float SegUp, SegDown;
		if (inSegmentStart.y > inSegmentEnd.y)
		{
			SegDown = inSegmentEnd.y;
			SegUp = inSegmentStart.y;
		}
		else
		{
			SegDown = inSegmentStart.y;
			SegUp = inSegmentEnd.y;
		}

		if (SegRight < inIntersectionPoint.x) { return false; }
		if (SegLeft > inIntersectionPoint.x) { return false; }
		if (SegUp < inIntersectionPoint.y) { return false; }
		if (SegDown > inIntersectionPoint.y) { return false; }

		return true;
	}
    
	public static void FindBoneTargetPos(Vector3 inParentBonePos, float inParentBoneLength, Vector3 inInnerPoint, Vector3 inOuterPoint, out Vector2 outBoneTargetPos)
	{
		Vector2 intersection;
		Vector2 altintersection;
		// The line through the two trail points meets the circle whose radius is the parent bone's
		// length around the parent.
		int intersectionCount = FindLineCircleIntersections(inParentBonePos, inParentBoneLength, inInnerPoint, inOuterPoint, out intersection, out altintersection);
		
		if (intersectionCount == 0)
		{
			Debug.Log("No intersections found!!! " + inParentBonePos + ", " + inParentBoneLength + ", " + inInnerPoint + ", " + inOuterPoint);
		}
		
		if (intersectionCount == 1)
		{
			outBoneTargetPos = intersection;
		}
		else
		{
			// Prefer the first root if it lies between the two trail points; otherwise take the
			// other one.
			if(CheckIfIntersectionIsBetweenSegmentPoints(intersection, inInnerPoint, inOuterPoint))
			{
				outBoneTargetPos = intersection;
			}
			else
			{
				outBoneTargetPos = altintersection;
			}
		}
	}
	#endregion

	/// <summary>
	/// True once Initialise has completed.
	/// </summary>
	public bool Initialised { get { return _initialised; } }

	/// <summary>
	/// Names the head's index in the array returned by GetBones.
	/// </summary>
	public enum eSpine { Head = BODY_BONE_LEADER_INDEX }

	/// <summary>
	/// Returns the live array built in Initialise, which is null before it runs.
	/// </summary>
	public Transform[] GetBones() { return _bodyBones; }

	/// <summary>
	/// Fixed X/Y scale applied to the rig in Initialise.
	/// </summary>
	private float TargetScale { get { return 1.45f; } }
}
