using System.Collections.Generic;
using UnityEngine;

public static class MonoBehaviourExtensions
{
	/// <summary>
	/// The components of type T on the direct children of inParent (not deeper), in child order.
	/// </summary>
	public static List<T> GetComponentsInImmediateChildren<T>(GameObject inParent, bool inIncludeInactive = false) where T : Component
	{
		List<T> result = new List<T>();
		Transform parent = inParent.transform;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (inIncludeInactive || child.gameObject.activeInHierarchy)
			{
				result.AddRange(child.GetComponents<T>());
			}
		}
		return result;
	}
}
