// Stand-in for the Unity engine (UnityEngine): the global random number source.
namespace UnityEngine
{
	/// <summary>
	/// Unseedable here: this stub has no InitState, unlike Unity's Random.
	/// </summary>
	public static class Random
	{
		private static readonly System.Random _random = new System.Random();

		public static float value { get { return _random.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + _random.NextInt64((long)max - min));
			}
			if (min > max)
			{
				return (int)(min - _random.NextInt64((long)min - max));
			}
			return min;
		}
	}
}
