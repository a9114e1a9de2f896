/*
 * Golden leaf-like variant of PreyLeafClass. It supplies its own animation name and a 0.3
 * animation speed multiplier for both danger statuses. It replaces normal movement with the leaf's
 * move-to-spot routine, aimed at the stinging plant picked during the last turn.
 */
using UnityEngine;
using lib.utils;
using SimpleJSON;

/// <summary>
/// Prey goldie class, a golden leaf like prey that moves towards its chosen plant spot.
/// </summary>
public class PreyGoldieClass : PreyLeafClass
{
	private static string _defaultAnimationName = "GoldieAnimation";
	private static float _predatorDetectedAnimationSpeedMultiplier = 0.3f;
	private static float _fatalAnimationSpeedMultiplier = 0.3f;

	protected override string defaultAnimationName {
		get {
			return _defaultAnimationName;
		}
	}
	protected override float predatorDetectedAnimationSpeedMultiplier {
		get {
			return _predatorDetectedAnimationSpeedMultiplier;
		}
	}
    protected override float fatalAnimationSpeedMultiplier {
		get {
			return _fatalAnimationSpeedMultiplier;
		}
	}
	public PreyGoldieClass()
	{
	}

    /// <summary>
    /// _stingingPlace is set only when a turn found a stinging plant within distance_detect while
    /// the fish pull was non-zero; otherwise it is null.
    /// </summary>
    protected override void PerformMove(float inElapsedSeconds, float inCurrentTick) {
		PerformMoveTowardsHidingSpot(inElapsedSeconds, inCurrentTick, _stingingPlace);
	}
}
