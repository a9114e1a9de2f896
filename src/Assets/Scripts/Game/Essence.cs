/*
 * Manages collectible essences as a static, grow-only pool of instances. Init must run first to
 * create the prefab pools for hint particles and collection trails. ResetAndSpawn activates the
 * requested number of essences and flies each out from the world origin to a random spot. An
 * essence can be picked up only after it arrives. FrameUpdate_Static eats essences near the dragon
 * and sends a trail particle to a target, and OnEssenceCollected fires when that trail lands.
 * FireEssenceHints sends particles toward the two nearest collectible essences. The static events
 * let listeners such as EssenceHeaderCounter follow a round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using lib.utils;
using Random = UnityEngine.Random;

public class Essence : EasyMonoBehaviour {
	//
	// events
	public delegate void EssenceEventHandler(Essence essence);
	public static event EssenceEventHandler OnEssenceActivated;

	public delegate void EssenceResetHandler(int totalEssence);
	public static event EssenceResetHandler OnResetAndSpawn;

	public delegate void EssenceCollectedHandler();
	public static event EssenceCollectedHandler OnEssenceCollected;
	//
	// constants
	private const int EATING_DISTANCE_SQ = 4000;
	//
	// pools
	private static List<Essence> _essencePool = new List<Essence>();
	private static PrefabPool<EasyMonoBehaviour> _hintPool;
	private static PrefabPool<AcceleratorV2> _essenceTrailPool;
	//
	private bool _canBePickedUp = false;
	//
	private Animator _animator;
	private static readonly int START_DEFAULT_ANIM_HASH = Animator.StringToHash("StartDefault");
    //
	// accelerator Functions
	//
	public static void Init(GameObject inHintPrefab, Transform inHintParent, GameObject inEssenceTrailPrefab, Transform inEssenceTrailParent) {
		// Both pools judge an instance by its GameObject's activeSelf.
		_hintPool = new PrefabPool<EasyMonoBehaviour>(
			inPrefab: inHintPrefab,
			inParent: inHintParent,
			inActiveCheck: (EasyMonoBehaviour hint) => hint.gameObject.activeSelf
		);
		_essenceTrailPool = new PrefabPool<AcceleratorV2>(
			inPrefab: inEssenceTrailPrefab,
			inParent: inEssenceTrailParent,
			inActiveCheck: (AcceleratorV2 trail) => trail.gameObject.activeSelf
		);
	}
	public static void ResetAndSpawn(int inNumEssences, GameObject inEssencePrefab, Transform inEssenceHolder, Vector2 inDragonV2, Vector2 firstEssenceBtmLeftBounds, Vector2 firstEssenceTopRightBounds, float inMaxRadius, AnimationCurve inDisperseCurve, float inMinDuration, float inMaxDuration) {
		// spawn enough
		while (_essencePool.Count < inNumEssences) {
			Essence newEssence = Instantiate(inEssencePrefab).GetComponent<Essence>();
			newEssence._animator = newEssence.GetComponent<Animator>();
			_essencePool.Add(newEssence);
		}
		// place them randomly
		List<Vector2> placedV2s = new List<Vector2>();
		// About 134 units of spacing between essences, and 200 units (sqrt of 40000) of clearance
		// from the dragon.
		const float PLACE_EPSILON_SQ = 18000f;
		const int MAX_ATTEMPTS = 30;
		for (int i = 0; i < inNumEssences; i++) {
			Vector2 targetV2;
			int attempts = 0;
			while (true) {
				if (i == 0) { //first one is special, always spawn near the start
					// The first essence is placed in the given box without any spacing checks.
					Vector2 minBound = firstEssenceBtmLeftBounds;
					Vector2 maxBound = firstEssenceTopRightBounds;

					float x = Random.Range(minBound.x, maxBound.x);
					float y = Random.Range(minBound.y, maxBound.y);
					targetV2 = new Vector2(x, y);
					placedV2s.Add(targetV2);
					break;
				} else { //normal distribution
					float x = Random.Range(-inMaxRadius, inMaxRadius);
					float y = Random.Range(-inMaxRadius, inMaxRadius);
					targetV2 = new Vector2(x, y);

					bool dontPlace = false;
					for (int placedIndex = placedV2s.Count - 1; placedIndex >= 0; placedIndex--) {
						float sqrDist = (targetV2 - placedV2s[placedIndex]).sqrMagnitude;
						float playerSqrDist = (targetV2 - inDragonV2).sqrMagnitude;
						const float PLAYER_EPSILON_SQ = 40000f;
						if (sqrDist < PLACE_EPSILON_SQ
							|| playerSqrDist < PLAYER_EPSILON_SQ) {
							dontPlace = true;
							break;
						}
					}
					// After 30 rejections the next candidate is accepted even if it is too close,
					// so at most 31 candidates are tried per essence.
					if (dontPlace && attempts < MAX_ATTEMPTS) {
						attempts++;
					} else {
						placedV2s.Add(targetV2);
						break;
					}

				}
			}
			Essence essence = _essencePool[i];
			essence.gameObject.SetActive(true);
			essence.transform.SetParent(inEssenceHolder);
			// Each essence starts at world x,y = 0 at the holder's depth, and MoveToTarget carries
			// it outward.
			Vector3 newPos = Vector2.zero;
			newPos.z = inEssenceHolder.transform.position.z;
			essence.transform.position = newPos;
			// The flight time grows with squared distance. With inMaxRadius 1000 and a target at
			// (500, 0): 250000 / 1000000 = 0.25, which is then raised to inMinDuration if that is
			// larger.
			float duration = Mathf.Clamp(targetV2.sqrMagnitude / (inMaxRadius * inMaxRadius), inMinDuration, inMaxDuration);
			essence.StartCoroutine(essence.MoveToTarget(targetV2, duration, inDisperseCurve));
			// The animation plays slowed until StartDefault fires. The int overload of
			// Random.Range adds 0 to 6 whole seconds after arrival.
			essence._animator.speed = 0.3f;
			CoroutineUtility.DelayCall(duration + Random.Range(0, 7), () => { 
				// essence may be deactivated if collected or something
				if (essence.gameObject.activeInHierarchy) {
					essence._animator.SetTrigger(START_DEFAULT_ANIM_HASH);
				}
			});
		}

		// Raised once every essence is placed, carrying the total for counters to reset to.
		if (OnResetAndSpawn != null) {
			OnResetAndSpawn(inNumEssences);
		}
	}

	private IEnumerator MoveToTarget(Vector2 inTargetV2, float inDuration, AnimationCurve inCurve) {
		// Pickup is blocked for the whole flight.
		_canBePickedUp = false;
		float elapsedTime = 0;
		do {
			elapsedTime += Time.deltaTime;
			// The curve value scales the target, so 0 is the origin and 1 is the target. Once
			// elapsed reaches the duration, the last frame uses the curve at 1.
			float time = inCurve.Evaluate(Mathf.Clamp01(elapsedTime / inDuration));
			Vector3 newV3 = transform.position;
			newV3.x = time * inTargetV2.x;
			// Only x and y are overwritten, so the holder depth set at spawn is kept.
			newV3.y = time * inTargetV2.y;
			transform.position = newV3;
			yield return null;
		} while (elapsedTime < inDuration);
		_canBePickedUp = true;
	}

	public static void FrameUpdate_Static(Vector2 inDragonV2, Vector2 inEssenceParticleTrailTarget) {
		for (int i = _essencePool.Count - 1; i >= 0; i--) {
			Essence essence = _essencePool[i];
			if (!essence._canBePickedUp)
				continue;
			if (!essence.gameObject.activeInHierarchy)
				continue;
			Vector2 essenceV2 = essence.transform.position;
			float sqrDist = (inDragonV2 - essenceV2).sqrMagnitude;
			// The dragon's position is compared with the essence's world position.
			if (sqrDist < EATING_DISTANCE_SQ) { //eat any essence that is within the dragons mouth
				AcceleratorV2 essenceTrail = _essenceTrailPool.Get();
				ParticleSystem trailParticleSystem = essenceTrail.GetComponent<ParticleSystem>();
				ParticleSystem.EmissionModule trailEmission = trailParticleSystem.emission;
				trailEmission.enabled = true;
				const float ACCEL_SPEED = 1500f;
				// The trail flies at 1500 toward the target. On arrival, emission stops after 0.35
				// of the particle lifetime and the trail resets after 2 lifetimes, so live
				// particles can fade. OnEssenceCollected therefore fires when the trail lands, not
				// when the essence is eaten.
				essenceTrail.Accelerate(essence.transform.position, inEssenceParticleTrailTarget, ACCEL_SPEED, delegate(AcceleratorV2 accelerated) {
					float duration = trailParticleSystem.main.startLifetime.constantMax;
					CoroutineUtility.DelayCall(0.35f * duration, () => {
						trailEmission.enabled = false;
					});
					CoroutineUtility.DelayCall(2f * duration, () => {
						essenceTrail.RuntimeReset();;
					});
					if (OnEssenceCollected!= null) {
						OnEssenceCollected();
					}
				});
				// The essence is deactivated at once so it cannot be eaten again on later frames,
				// while OnEssenceActivated fires immediately.
				essence.gameObject.SetActive(false);

				if (OnEssenceActivated != null)
					OnEssenceActivated(essence);
			}
		}

		// Trails move only through these calls, so FrameUpdate_Static must run every frame while
		// trails are in flight.
		foreach (var particle in _essenceTrailPool) {
			if (particle.gameObject.activeSelf)
				particle.FrameUpdate();
		}
	}

	public static void RuntimeReset_Static() {
		// all essence will have already been activated or will be deactivated
		for (int i = _essencePool.Count - 1; i >= 0; i--) {
			Essence essence = _essencePool[i];
			essence.gameObject.SetActive(false);
		}

		foreach (var particle in _essenceTrailPool) {
			particle.RuntimeReset();
		}
	}

	public static void FireEssenceHints(Vector2 inV2) {
		// Returns up to two targets, or fewer when fewer essences are collectible.
		List<Essence> hintDragons = GetNearestActiveEssences(inV2, 2);
		for (int i = hintDragons.Count - 1; i >= 0; i--) {
			Vector2 toV2 = hintDragons[i].transform.position;
			EasyMonoBehaviour hint = _hintPool.Get();
			hint.transform.localPosition = inV2;
			hint.gameObject.SetActive(true);
			ParticleSystem hintParticleSystem = hint.GetComponent<ParticleSystem>();
			ParticleSystem.EmissionModule hintEmission = hintParticleSystem.emission;
			hintEmission.enabled = true;
			// Each hint starts at inV2 and eases in to the essence's position over one second.
			var easeIn = new Tween(hint, 1f, Common.Transitions.EASE_IN, false);
			easeIn.moveTo(toV2.x, toV2.y);
			easeIn.Activate();
			// The same fade pattern as the trails: emission stops at 0.35 lifetimes, and the hint
			// is deactivated at 2 lifetimes, which frees it in the pool.
			easeIn.OnComplete += delegate(object sender, System.EventArgs e) {
				var duration = hintParticleSystem.main.startLifetime.constantMax;
				CoroutineUtility.DelayCall(0.35f * duration, () => {
					hintEmission.enabled = false;
				});
				CoroutineUtility.DelayCall(2f * duration, () => {
					hint.gameObject.SetActive(false);
				});
			};
		}
	}
		
	/// <summary>
	/// Collects the active essences that can be picked up, measures their localPosition against
	/// inV2, sorts ascending by squared distance, and keeps the first inCount. OrderBy is stable,
	/// so ties keep the reverse pool order of the scan.
	/// </summary>
	private static List<Essence> GetNearestActiveEssences(Vector2 inV2, int inCount) {
		List<Essence> nearestEssence = new List<Essence>();
		List<KeyValuePair<Essence, float>> essenceSqrDistList = new List<KeyValuePair<Essence, float>>();
		for (int i = _essencePool.Count - 1; i >= 0; i--) {
			Essence essence = _essencePool[i];
			if (!essence._canBePickedUp)
				continue;
			if (!essence.gameObject.activeInHierarchy)
				continue;
			Vector2 essenceV2 = essence.transform.localPosition;
			essenceSqrDistList.Add(new KeyValuePair<Essence, float>(essence, (essenceV2 - inV2).sqrMagnitude));
		}
		// sort list by sqrDist
		essenceSqrDistList = essenceSqrDistList.OrderBy(kvp => kvp.Value).Take(inCount).ToList();

		for (int i = 0; i < essenceSqrDistList.Count; i++) {
			nearestEssence.Add(essenceSqrDistList[i].Key);
		}
		return nearestEssence;
	}
}
