using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Copies of a prefab under one parent; an inactive copy (by the given check) is reused before a new one is made.
public class PrefabPool<T> : IEnumerable<T> where T : Component
{
	private readonly GameObject _prefab;
	private readonly Transform _parent;
	private readonly Func<T, bool> _activeCheck;
	private readonly List<T> _items = new List<T>();

	public PrefabPool(GameObject inPrefab, Transform inParent, Func<T, bool> inActiveCheck)
	{
		_prefab = inPrefab;
		_parent = inParent;
		_activeCheck = inActiveCheck;
	}

	// A copy that was not active, now active.
	public T Get()
	{
		_items.RemoveAll(item => (UnityEngine.Object)item == null);
		T result = _items.Find(item => !_activeCheck(item));
		if ((UnityEngine.Object)result == null)
		{
			result = UnityEngine.Object.Instantiate(_prefab, _parent).GetComponent<T>();
			_items.Add(result);
		}
		result.gameObject.SetActive(true);
		return result;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return _items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
