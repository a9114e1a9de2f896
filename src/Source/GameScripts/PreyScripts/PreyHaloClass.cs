/*
 * Halo fish variant of PreyAngelClass that only swaps in its own normal and faster swim animation
 * names.
 */
using UnityEngine;
using lib.utils;
using SimpleJSON;

public class PreyHaloClass : PreyAngelClass
{
	private static string _defaultAnimationName = "Halofish_swim";
	private static string _fastAnimationName = "Halofish_swim_faster";

	public PreyHaloClass()
	{
	}


	protected override string defaultAnimationName {
		get {
			return _defaultAnimationName;
		}
	}

	protected override string fastAnimationName {
		get {
			return _fastAnimationName;
		}
	}
}
