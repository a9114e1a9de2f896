/*
 * Dart prey variant that adds nothing of its own to PreyDartClass.
 */
using UnityEngine;
using lib.utils;
using SimpleJSON;


public class PreyDart2Class : PreyDartClass
{
	public PreyDart2Class()
	{
	}
}
