using lib.utils;

// A koi stat (speed, agility, intelligence): Base is what the koi was born with, Value what it has now
// (Base plus the level points spent on it), Cap the most it can reach. Kept in the fish string as "base^cap^value".
public class Attribute
{
	private int _base;
	private int _cap;
	private int _value;

	public Attribute(int inBase, int inCap, int inValue)
	{
		_base = inBase;
		_cap = inCap;
		_value = inValue;
	}

	public int Value
	{
		get { return _value; }
		set { _value = value < 0 ? 0 : (value > _cap ? _cap : value); }
	}

	public int Base
	{
		get { return _base; }
	}

	public int Cap
	{
		get { return _cap; }
	}

	// The stat as the game uses it: Value 0 gives inMin, Value at Cap gives inMax.
	public float GetGameValue(float inMin, float inMax)
	{
		return _cap <= 0 ? inMin : inMin + (inMax - inMin) * _value / _cap;
	}

	// A new koi is born with a small random stat and no points spent.
	public void InitialiseFromRandom(RandomClass inRandom)
	{
		int top = _cap / 5;
		_base = inRandom != null ? inRandom.GetIntegerRange(0, top) : UnityEngine.Random.Range(0, top + 1);
		_value = _base;
	}

	public void InitialiseFromString(string inData)
	{
		string[] parts = inData.Split('^');
		if (parts.Length < 3)
		{
			Value = int.Parse(parts[0]);
			return;
		}
		_base = int.Parse(parts[0]);
		_cap = int.Parse(parts[1]);
		Value = int.Parse(parts[2]);
	}

	public string toData()
	{
		return _base + "^" + _cap + "^" + _value;
	}
}
