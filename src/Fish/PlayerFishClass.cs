using System;
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

// The player's koi in the pond: steered by touch, eats prey (xp, gem progress), carries boosts and gem orbs.
public class PlayerFishClass : FishControlClass
{
	private const float BOOST_STAT_POINTS = 5.0f;	// a boost adds this much to the stat (of 10)

	/// <summary>
	/// Indexed by GeneticsClass.eAgility and eSpeed, which the loop in FrameUpdate walks in order,
	/// so both must lie in 0..1.
	/// </summary>
	private PreyRawAttributesClass[] _boostEffects = new PreyRawAttributesClass[2];
	private float[] _boostSecondsElapsed = new float[2];
	private List<OrbClass> _orbs = new List<OrbClass>();
	private bool _swimmingUpward;
	private Vec2 _upwardTarget = new Vec2(0, 0);
	private bool _outsideMoveLimit;
	private Vec2 _boundaryTarget = new Vec2(0, 0);

	public override void Initialise(GeneticsClass inGenetics, float inX, float inY, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock = 0.0f)
	{
		base.Initialise(inGenetics, inX, inY, inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
		// Boost seconds already stored in the genetics get their effects and glow back when the
		// koi is created.
		RefreshBoost(GeneticsClass.eAgility);
		RefreshBoost(GeneticsClass.eSpeed);
	}

	// Prey can be eaten once it is alive, edible and within the koi's mouth.
	public bool CanEat(PreyBaseClass inPrey, Vec2 inVectorFromFishToPrey)
	{
		if (inPrey == null || inPrey.IsDead || !inPrey.Edible || inVectorFromFishToPrey.length > Genetics.MouthSize)
		{
			return false;
		}
		return inPrey.CanBeEaten(this);
	}

	// Eating gives the prey's food points as xp and counts the prey for the session (and the gem rows).
	public override void Eat(PreyBaseClass inPrey)
	{
		base.Eat(inPrey);
		inPrey.Eaten();
		PlayBiteAnimation();
		if (Genetics.Session != null)
		{
			Genetics.Session.Eat(inPrey.Type);
		}
		Genetics.GainXp(inPrey.FoodPoints);
	}

	public void PlayBiteAnimation()
	{
		GameObject bite = _animation != null ? _animation.biteAnimObject : null;
		if (bite != null)
		{
			bite.SetActive(false);
			bite.SetActive(true);
			Animation animation = bite.GetComponent<Animation>();
			if (animation != null)
			{
				animation.Play();
			}
		}
	}

	// The koi grows with its level.
	public void LevelUp()
	{
		Refresh();
	}

	// Adds seconds of a boost (GeneticsClass.eAgility or eSpeed); it lasts while the koi swims.
	public void Boost(int inBoostType, float inSeconds)
	{
		// Rounded to whole seconds, halves to even: 0.4 adds nothing, 2.5 adds 2.
		Genetics.ModifyBoostSeconds(inBoostType, Mathf.RoundToInt(inSeconds));
		RefreshBoost(inBoostType);
	}

	private void RefreshBoost(int inBoostType)
	{
		bool on = Genetics != null && Genetics.GetBoostSeconds(inBoostType) > 0;
		PreyRawAttributesClass effect = _boostEffects[inBoostType];
		// The effect is added once per boost and removed when it runs out, so extra seconds extend
		// it rather than stacking another +5.
		if (on && effect == null)
		{
			effect = _boostEffects[inBoostType] = new PreyRawAttributesClass();
			if (inBoostType == GeneticsClass.eSpeed)
			{
				effect.speed_normal_add = BOOST_STAT_POINTS;
				effect.unique_id = EffectsClass.UNIQUE_SPEED_BOOST;
			}
			else
			{
				effect.turn_rate_add = BOOST_STAT_POINTS;
				effect.unique_id = EffectsClass.UNIQUE_AGILIY_BOOST;
			}
			_effects.AddEffect(effect);
		}
		else if (!on && effect != null)
		{
			_effects.RemoveEffect(effect);
			_boostEffects[inBoostType] = null;
		}
		if (inBoostType == GeneticsClass.eSpeed)
		{
			SpeedGlowing = on;
		}
		else
		{
			AgilityGlowing = on;
		}
	}

	// A boost that runs out offers another: one the player holds ("Boost Again?"), else the shop's ("More Boost?").
	private void BoostEnded(int inBoostType)
	{
		GameDataClass data = GameClass.Obj.GameData;
		System.Type panel;
		if (inBoostType == GeneticsClass.eSpeed)
		{
			panel = data.BoostSpeed > 0 ? typeof(InfoPanelBoostSpeedAgainClass) : typeof(InfoPanelBuySpeedBoostClass);
		}
		else
		{
			panel = data.BoostAgility > 0 ? typeof(InfoPanelBoostAgilityAgainClass) : typeof(InfoPanelBuyAgilityBoostClass);
		}
		PondClass.Obj.InfoPanelController.InitialiseUniqueInfoPanel(panel, 3f);
	}

	public bool SpeedGlowing
	{
		get { return _animation != null && _animation.TailGlow; }
		set { if (_animation != null) _animation.TailGlow = value; }
	}

	public bool AgilityGlowing
	{
		get { return _animation != null && _animation.FinGlow; }
		set { if (_animation != null) _animation.FinGlow = value; }
	}

	public void SwimUpward()
	{
		_swimmingUpward = true;
	}

	public void StopSwimmingUpward()
	{
		_swimmingUpward = false;
	}

	public override void FrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, bool inMouseButtonState, Vec2 inTap, PreyBaseClass inPreyTouched)
	{
		for (int type = GeneticsClass.eAgility; type <= GeneticsClass.eSpeed; type++)
		{
			if (_boostEffects[type] == null)
			{
				continue;
			}
			// Fractions carry over: frames of 0.4 s give 0.4, 0.8, 1.2, then 1 s is taken off and
			// 0.2 kept. Only running boosts count down.
			_boostSecondsElapsed[type] += inElapsedSeconds;
			int wholeSeconds = Mathf.FloorToInt(_boostSecondsElapsed[type]);
			if (wholeSeconds > 0)
			{
				_boostSecondsElapsed[type] -= wholeSeconds;
				Genetics.ModifyBoostSeconds(type, -wholeSeconds);
				RefreshBoost(type);
				// The offer panel appears only on the tick the effect was removed.
				if (_boostEffects[type] == null)
				{
					BoostEnded(type);
				}
			}
		}
		if (_swimmingUpward)
		{
			// Swimming upward overrides the tap with a point 1000 units above and ignores touched
			// prey.
			inTap = _upwardTarget.Set(x, y + 1000.0f);
			inPreyTouched = null;
		}
		float limit = PondClass.Obj.WorldMoveLimit;
		if (x * x + y * y > limit * limit)	// past the pond's edge it sounds the boundary once and turns back through the middle
		{
			// The sound plays only on the frame the koi crosses out, not on every frame it stays
			// outside.
			if (!_outsideMoveLimit)
			{
				AudioClass.Play(GameClass.BoundarySounds[Mathf.FloorToInt(UnityEngine.Random.value * GameClass.BoundarySounds.Length)]);
			}
			_outsideMoveLimit = true;
			inTap = _boundaryTarget.Set(-x, -y);
		}
		else
		{
			_outsideMoveLimit = false;
		}
		base.FrameUpdate(inElapsedSeconds, inCurrentUpdateTick, inMouseButtonState, inTap, inPreyTouched);
	}

	// An orb (gem or pearl) flies from inSource to the koi and follows it.
	public void AddOrb(string inType, int inId, GameObject inSource, float inDelaySeconds)
	{
		OrbClass orb = new GameObject("Orb").AddComponent<OrbClass>();
		orb.Initialise(inType, inId, inSource);
		orb.transform.position = inSource != null ? inSource.transform.position : transform.position;
		orb.Follow(this, inDelaySeconds);
		_orbs.Add(orb);
	}

	// The orbs the koi carries fly into the portal; inOnComplete runs when the last has arrived.
	public void ReleaseGemOrbsToPortal(GameObject inPortal, Action inOnComplete)
	{
		// waiting is shared by every callback; each arrival counts it down and the last one runs
		// inOnComplete. With no orbs it runs at once.
		int waiting = _orbs.Count;
		if (waiting == 0)
		{
			if (inOnComplete != null)
			{
				inOnComplete();
			}
			return;
		}
		Vector3 target = inPortal.transform.position;
		for (int i = 0; i < _orbs.Count; i++)
		{
			// Each orb starts 0.2 s after the previous one, so the third leaves after 0.4 s.
			_orbs[i].AccelerateToDestinationFromFlower(inPortal, target.x, target.y, i * 0.2f, () =>
			{
				if (--waiting == 0 && inOnComplete != null)
				{
					inOnComplete();
				}
			});
		}
		// Released orbs are no longer held here, so OnDestroy will not dispose them.
		_orbs.Clear();
	}

	private void OnDestroy()
	{
		foreach (OrbClass orb in _orbs)
		{
			orb.dispose();
		}
		_orbs.Clear();
	}
}
