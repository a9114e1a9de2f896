using System.Collections.Generic;

// Objects made once and reused: Get hands out one that is free, Release gives it back.
public class Pool<T> where T : class
{
	private readonly List<T> _items = new List<T>();
	private readonly List<bool> _inUse = new List<bool>();

	public void Add(T inItem, bool inInUse = true)
	{
		_items.Add(inItem);
		_inUse.Add(inInUse);
	}

	// A free item, or null when all are in use.
	public T Get()
	{
		int index;
		return Get(out index);
	}

	// outIndex is the item's place in the pool, -1 when none is free.
	public T Get(out int outIndex)
	{
		outIndex = _inUse.IndexOf(false);
		if (outIndex < 0)
		{
			return null;
		}
		_inUse[outIndex] = true;
		return _items[outIndex];
	}

	public void Release(T inItem)
	{
		int index = _items.IndexOf(inItem);
		if (index >= 0)
		{
			_inUse[index] = false;
		}
	}
}
