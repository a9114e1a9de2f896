namespace lib.utils
{
	// A seeded generator (Park-Miller): the same seed always gives the same sequence.
	public class RandomClass
	{
		private const int MODULUS = 2147483647;
		private const int MULTIPLIER = 16807;

		private int _seed = 1;

		public void SetSeed(uint inSeed)
		{
			_seed = (int)(inSeed % (MODULUS - 1)) + 1;
		}

		// 1 .. 2147483646
		public int GetInteger()
		{
			_seed = (int)((long)_seed * MULTIPLIER % MODULUS);
			return _seed;
		}

		// inMin .. inMax, both included
		public int GetIntegerRange(int inMin, int inMax)
		{
			if (inMax <= inMin)
			{
				return inMin;
			}
			return inMin + (int)((GetInteger() - 1) % ((long)inMax - inMin + 1));
		}
	}
}
