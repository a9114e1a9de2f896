using UnityEngine;
using lib.utils;
using SimpleJSON;

/// <summary>
/// Prey dart3 class, a dart fish with fins whose animation speeds up when it is in danger
/// </summary>
public class PreyDart3Class : PreyDartClass
{
	private static string defaultAnimationName = "DartFishwithFinAnimation";

	public PreyDart3Class()
	{
	}

	/// <summary>
	/// Replaces the dart FrameRender and plays its own clip. Danger speeds the clip by the speed
	/// ratio, so speed_fast 150 over 100 gives 1.5.
	/// </summary>
	public override void FrameRender()
	{

		if (_animation != null)
		{
			if (_status == NORMAL)
			{
				_animation[defaultAnimationName].speed = 1f;
			}
			else if (_status == PREDATOR_DETECTED)
			{
				_animation[defaultAnimationName].speed = _attributes.speed_fast / _attributes.speed_normal;
			}
			else
			{
				_animation[defaultAnimationName].speed = _attributes.speed_fastest / _attributes.speed_normal;
			}
		}
	}
}
