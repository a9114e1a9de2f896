/*
 * Steers and boosts the player's dragon on top of DragonControlClass and fades its mesh through
 * the material's base-colour alpha. Each frame, FrameUpdate caps the time step and copies the tap.
 * If the dragon is beyond the pond's move limit, it replaces the tap with one pointing back to the
 * origin. It then hands over to the base update. Boost adds a timed speed or turn-rate effect
 * whose removal callback clears the matching glow flag.
 */
using UnityEngine;
using lib.utils;
using System;
using AssetBundles;

public class PlayerDragonClass : DragonControlClass {
	private const bool CONTRAIL = true;
	//
	Vec2 _tapVector;
	bool _speedGlowing, _agilityGlowing;
	bool _outsideMoveLimit;
	//
	private const string MATERIAL_BASE_COLOR_STRING = "_BaseColor";
	private Material _material;
	private int _baseColorID;
	//
	//
	//
	public override float alpha {
		// Caches the first child SkinnedMeshRenderer's material on first use and reads alpha
		// through _baseColorID, which Initialise sets.
		get {
			if (_material == null)
				_material = GetComponentInChildren<SkinnedMeshRenderer>().material;
			if (_material == null)
				return 0f;
			return _material.GetColor(_baseColorID).a;
		}
		set {
			if (_material == null)
				_material = GetComponentInChildren<SkinnedMeshRenderer>().material;
			if (_material == null)
				return;
			Color matColor = _material.GetColor(_baseColorID);
			matColor.a = value;
			_material.SetColor(_baseColorID, matColor);
		}
	}

	public override void Initialise(GeneticsClass inGenetics, float inX, float inY, float inInitialOrientationInRadiansAnticlockwiseFrom3oClock) {
		transform.SetParent(DragonPondClass.Obj.GetHolder(DragonPondClass.eHolder.PlayerDragon).transform);
		base.Initialise(inGenetics, inX, inY, inInitialOrientationInRadiansAnticlockwiseFrom3oClock);
		name = "PlayerDragon";
		_tapVector = new Vec2(0f, 0f);
		_outsideMoveLimit = false;
		_baseColorID = Shader.PropertyToID(MATERIAL_BASE_COLOR_STRING);
	}
	//
	// frameupdate is called once every frame i.e. as fast as we can go
	//
	public override void FrameUpdate(float inElapsedSeconds, int inCurrentUpdateTick, Vec2 inTap, PreyBaseClass inPreyTouched) {
		_dragging = false;
		// Caps the step so one long frame moves the dragon at most 70 ms worth.
		if (inElapsedSeconds > 0.07f) { // not less than 70ms or 14fps!?
			inElapsedSeconds = 0.07f;
		}
		// moveV is destructively modified below, so we set up our usual one first
		Vec2 tappedV = null;
		if (inTap != null) {
			// Copies into _tapVector so the caller's inTap is untouched by the boundary override
			// and base update.
			tappedV = _tapVector.Copy(inTap);
		}
		//------------------------
		float boundaryAbolsute = DragonPondClass.Obj.WorldMoveLimit;
		// Squared distances avoid a square root: at (300,400) with limit 400, 250000 > 160000, so
		// the tap becomes (-300,-400).
		if (((x * x) + (y * y)) > (boundaryAbolsute * boundaryAbolsute)) {
			// Plays a boundary sound only on the frame the dragon first crosses the limit.
			if (!_outsideMoveLimit)
				AudioClass.Play(GameClass.SpaceBoundarySounds[Mathf.FloorToInt( UnityEngine.Random.value * GameClass.SpaceBoundarySounds.Length )]);
			_outsideMoveLimit = true;
			if (tappedV == null)
				tappedV = _tapVector;
			tappedV.Set(-x,-y); //tap back towards the middle
		} else {
			_outsideMoveLimit = false;
		}
        float prev_x = transform.localPosition.x;
        float prev_y = transform.localPosition.y;
        base.FrameUpdate(inElapsedSeconds, inCurrentUpdateTick, tappedV, inPreyTouched);
        if (inTap != null && inPreyTouched == null) { // successful tap but we didn't hit a prey
            float x_delta = _p.x - prev_x;
            float y_delta = _p.y - prev_y;
            // Shifts the tap by 75% of this frame's movement; once the dragon is within 20 units
            // of it, the tap marker is hidden.
            inTap.x += 0.75f * x_delta;
            inTap.y += 0.75f * y_delta;
            if (TempObjectsPool._vector2.Set(inTap.x - _p.x,inTap.y - _p.y).length < 20) {
                DragonPondClass.Obj.DragonClickTap.Hide();
			}
        }
    }


	public void Boost(int inAttribute,FlowerTreasureClass inOrbSource,int inIncrease,int inDurationSeconds) {
		int durationMS = inDurationSeconds;
		PreyRawAttributesClass effectObj = new PreyRawAttributesClass ();
		// Attribute 0 raises turn rate and 1 raises normal speed.
		if (inAttribute == 0) { // turn faster
			AudioClass.Play("Zen_SFX_BonusAg");
			effectObj.turn_rate_add = inIncrease;
			effectObj.unique_id = 2;
			AgilityGlowing = true;
			effectObj.removeCallback = AgilityGlowingStop;
		}
		if (inAttribute == 1) { // speed
			AudioClass.Play("Zen_SFX_BonusSp");
			effectObj.speed_normal_add = inIncrease;
			effectObj.unique_id = 1;
			SpeedGlowing = true;
			effectObj.removeCallback = SpeedGlowingStop;
		}
		// Expiry is current time plus seconds × 1000, e.g. 5 s adds 5000.
		effectObj.expiry = (uint)(DragonPondClass.Obj.GetCurrentTime() + (durationMS * 1000));
		effectObj.removeCallbackData = null;
		_effects.AddEffect(effectObj);
	}

	public bool SpeedGlowing {
		get { 
			return _speedGlowing;
		}
		// Stores only on an actual change between on and off.
		set {
			// fade up
			if (value && !_speedGlowing) {
				_speedGlowing = value;
			}
			// fade down
			if (!value && _speedGlowing) {
				_speedGlowing = value;
			}
		}
	}
	public void SpeedGlowingStop(object inValue) {
		SpeedGlowing = false;
	}
	public bool AgilityGlowing {
		get { 
			return _agilityGlowing;
		}
		set {
			// fade up
			if (value && !_agilityGlowing) {
				_agilityGlowing = value;
			}
			// fade down
			if (!value && _agilityGlowing) {
				_agilityGlowing = value;
			}
		}
	}
		public void AgilityGlowingStop(object inValue) {
		AgilityGlowing = false;
	}

	public float RotationDegreesZ {
		get {
			return DragonHeadRotation;
		}
	}
}
