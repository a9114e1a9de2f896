/*
 * The hidden host is made on first use and survives scene loads. DelayCall returns the enumerator
 * it started; passing that same enumerator to StopPreviousCoroutine cancels the wait before the
 * callback runs. Stopping does nothing while no host exists.
 */
using System;
using System.Collections;
using UnityEngine;

// Runs coroutines for code that is not a MonoBehaviour, on a hidden object that lives across scenes.
public class CoroutineUtility : MonoBehaviour
{
	private static CoroutineUtility _obj;

	private static CoroutineUtility Obj
	{
		get
		{
			if (_obj == null)
			{
				GameObject host = new GameObject("CoroutineUtility");
				DontDestroyOnLoad(host);
				_obj = host.AddComponent<CoroutineUtility>();
			}
			return _obj;
		}
	}

	public static IEnumerator DelayCall(float inDelaySeconds, Action inCallback)
	{
		IEnumerator routine = DelayRoutine(inDelaySeconds, inCallback);
		Obj.StartCoroutine(routine);
		return routine;
	}

	public static Coroutine StartCoroutineImmediate(IEnumerator inRoutine)
	{
		return Obj.StartCoroutine(inRoutine);
	}

	public static void StopPreviousCoroutine(IEnumerator inRoutine)
	{
		if (inRoutine != null && _obj != null)
		{
			_obj.StopCoroutine(inRoutine);
		}
	}

	private static IEnumerator DelayRoutine(float inDelaySeconds, Action inCallback)
	{
		yield return new WaitForSeconds(inDelaySeconds);
		inCallback();
	}
}
