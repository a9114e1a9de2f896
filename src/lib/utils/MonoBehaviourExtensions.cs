/*
 * Looks for the components on the first level of children only, unlike Unity's
 * GetComponentsInChildren, which also searches the object itself and every level below it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MonoBehaviourExtensions
{
	// The T components on the object's direct children (not deeper), in child order.
	public static T[] GetComponentsInImmediateChildren<T>(this GameObject inObject, bool inIncludeInactive = false) where T : Component
	{
		List<T> result = new List<T>();
		foreach (Transform child in inObject.transform)
		{
			T component = child.GetComponent<T>();
			// activeSelf is the child's own flag, so a child whose parent is inactive still counts
			// when its own flag is on. Only the first T on each child is taken.
			if (component != null && (inIncludeInactive || child.gameObject.activeSelf))
			{
				result.Add(component);
			}
		}
		return result.ToArray();
	}

	public static T[] GetComponentsInImmediateChildren<T>(this Component inComponent, bool inIncludeInactive = false) where T : Component
	{
		return inComponent.gameObject.GetComponentsInImmediateChildren<T>(inIncludeInactive);
	}
}
