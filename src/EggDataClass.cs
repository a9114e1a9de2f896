/**
 * Class used to hold data for an egg
 */
using UnityEngine;
using SimpleJSON;
using AssetBundles;
/// <summary>
/// Holds an egg's id, its two parents' genetics and its creation time, and derives the incubation
/// length, hatch time, remaining time, progress and hatch-now cost from them and from the game's
/// data tables.
/// </summary>
public class EggDataClass {
	private int _egid;
	private GeneticsClass _triggerFish, _partner;
	private int _created; // UNIX timestamp of creation

	/// <summary>
	/// A null or empty genetics string leaves that parent null, which later makes IncubationSeconds
	/// report an error and fall back to its default.
	/// </summary>
	public EggDataClass(int inEgid = 0, string inTriggerFishData = null, string inPartnerData = null, int inCreated = 0) {
		GeneticsClass triggerFishGenetics = null;
		GeneticsClass partnerFishGenetics = null;
		if (!string.IsNullOrEmpty(inTriggerFishData)) {
			triggerFishGenetics = new GeneticsClass ();
			triggerFishGenetics.InitialiseFromString (inTriggerFishData);
		}
		if (!string.IsNullOrEmpty(inPartnerData)) {
			partnerFishGenetics = new GeneticsClass ();
			partnerFishGenetics.InitialiseFromString (inPartnerData);
		}
		Initialise(inEgid, triggerFishGenetics, partnerFishGenetics, inCreated);
	}

	public EggDataClass(int inEgid = 0, GeneticsClass inTriggerFishData = null, GeneticsClass inPartnerData = null, int inCreated = 0) {
		Initialise(inEgid, inTriggerFishData, inPartnerData, inCreated);
	}

	private void Initialise(int inEgid = 0, GeneticsClass inTriggerFishData = null, GeneticsClass inPartnerData = null, int inCreated = 0) {
		_egid = inEgid;
		_triggerFish = inTriggerFishData;
		_partner = inPartnerData;
		_created = inCreated;
	}

	public int Egid {
		get {
			return _egid;
		}
	}

	public int Created {
		get {
			return _created;
		}
	}

	public int IncubationSeconds {
		get {
			// Egid -1 gets a fixed 10-second incubation and needs no parent genetics.
			if( _egid == -1 ) {
				return 10;
			}
			if (_triggerFish == null) {
				GameClass.HandleError("get IncubationSeconds: _triggerFish == null", false);
			} else if (_partner == null) {
				GameClass.HandleError("get IncubationSeconds: _partner == null", false);
			} else {
				int triggerFishPatternIndex = _triggerFish.SkinPatternIndex;
				int partnerPatternIndex = _partner.SkinPatternIndex;
				float triggerFishIncubationHours = 0.08f; // 4 minutes
				float partnerIncubationHours = 0.08f; // 4 minutes

				JSONArray data = GameClass.Obj.PondData["patternIncubationHours"].AsArray;
				// The lookup table is always 100 entries, filled from the first 100 items of
				// patternIncubationHours in PondData, and is re-read on every call.
				float[] patternIncubationHours = new float[100];
				for (int i = 0; i < patternIncubationHours.Length; i++) {
					patternIncubationHours[i] = data[i].AsFloat;
				}
				int patternIncubationHoursLength = patternIncubationHours.Length;
				float patternIncubationIncrementHours = GameClass.Obj.PondData["patternIncubationIncrementHours"].AsFloat;
				float fatternIncubationMaxHours = GameClass.Obj.PondData["patternIncubationMaxHours"].AsFloat;

				// Indices below 100 read the table directly; larger ones extrapolate linearly from
				// the last entry, so index 102 gets table[99] + 3 × the increment.
				if (triggerFishPatternIndex < patternIncubationHoursLength) {
					triggerFishIncubationHours = patternIncubationHours[triggerFishPatternIndex];
				} else {
					triggerFishIncubationHours = patternIncubationHours[patternIncubationHoursLength-1] + (patternIncubationIncrementHours * (triggerFishPatternIndex - (patternIncubationHoursLength-1)));
				}
				if (partnerPatternIndex < patternIncubationHoursLength) {
					partnerIncubationHours = patternIncubationHours[partnerPatternIndex];
				} else {
					partnerIncubationHours = patternIncubationHours[patternIncubationHoursLength-1] + (patternIncubationIncrementHours * (partnerPatternIndex - (patternIncubationHoursLength-1)));
				}
				// Each parent's hours are capped at patternIncubationMaxHours separately before
				// averaging.
				if( triggerFishIncubationHours > fatternIncubationMaxHours )
					triggerFishIncubationHours = fatternIncubationMaxHours;

				if( partnerIncubationHours > fatternIncubationMaxHours )
					partnerIncubationHours = fatternIncubationMaxHours;

				// Takes the mean of both parents' hours, converts it to seconds and truncates; for
				// example, 2 h and 4 h give 3 h = 10800 s.
				return (int)(((triggerFishIncubationHours + partnerIncubationHours) / 2.0f) * 60f * 60f);
			}
			// This fallback is reached only after HandleError reports a missing parent; 259200
			// seconds is 72 hours.
			return 259200; // will only end up here in case of error
		}
	}

	public int HatchNowCost {
		get {
			// For example, with 119 s remaining, 60 s intervals and a cost of 5: 120 / 60 = 2
			// intervals, so the cost is 10. Exactly 120 s remaining becomes 121 / 60, which is 3
			// intervals.
			float 	timeRemaining = ClientSecondsRemainingUntilHatch + 1.0f; // Round up
			float	hatchIntervalSeconds = GameClass.Obj.ItemData["Hatch_intervalSeconds"].AsFloat;
			int		cost = GameClass.Obj.ItemData ["Hatch_costPerInterval"].AsInt;
			return (int)(Mathf.CeilToInt (timeRemaining / hatchIntervalSeconds) * cost);
		}
	}

	/// <summary>
	/// This is the server-clock timestamp of the hatch: the creation time plus IncubationSeconds,
	/// recomputed from PondData on each read.
	/// </summary>
	public int ServerHatchTime {
		get {
			return _created + IncubationSeconds;
		}
	}

	/// <summary>
	/// The value turns negative once the hatch time has passed; it is not clamped.
	/// </summary>
	public int ClientSecondsRemainingUntilHatch { // get remaining time in seconds
		get {
			int hatchTime = ServerHatchTime;
			int timeNow = GameClass.Obj.ServerTimeNow;
			int difference = hatchTime-timeNow;
			return difference;
		}
	}

	public float PercentageOfIncubationComplete {
		get {
			// The current server time is estimated as the server time at game start plus the
			// seconds since; subtracting creation gives the egg's age. For example, 1800 s into a
			// 3600 s incubation gives 0.5, and Clamp01 keeps the result between 0 and 1.
			float elapsedTime = GameClass.Obj.ServerTimeAtGameStart - _created + GameClass.Obj.ElapsedTimeInSecondsSinceGameStart;
			float t = elapsedTime / IncubationSeconds;
			t = Mathf.Clamp01(t);
			return t;
		}
	}

	/// <summary>
	/// Exposes the trigger fish genetics in serialised form through ToFullString; the setter parses
	/// a string back with MakeFromString.
	/// </summary>
	public string SVR_triggerFishData {
		get {
			return _triggerFish.ToFullString();
		}
		set {
			_triggerFish = GeneticsClass.MakeFromString(value);
		}
	}

	/// <summary>
	/// This mirrors SVR_triggerFishData for the partner's genetics.
	/// </summary>
	public string SVR_partnerData {
		get {
			return _partner.ToFullString();
		}
		set {
			_partner = GeneticsClass.MakeFromString(value);
		}
	}
}
