/*
 * Jelly prey variant that adds nothing beyond PreyJellyClass.
 */
using UnityEngine;
using lib.utils;
using SimpleJSON;


public class PreyJelly2Class : PreyJellyClass
{
	public PreyJelly2Class()
	{
	}
}
