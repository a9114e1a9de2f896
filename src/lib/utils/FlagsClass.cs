/*
 * Each flag is stored as one character in a StringBuilder, '1' for set and '0' for clear. Set
 * grows the row with '0' as needed. Reads outside the row count as clear. The row's length and its
 * number of set flags are separate, so a row of zeros is still empty.
 */
using System.Text;

namespace lib.utils
{
	// A row of flags, written as a string of '0' and '1' (flag 0 first).
	public class FlagsClass
	{
		private readonly StringBuilder _flags;

		public FlagsClass()
		{
			_flags = new StringBuilder();
		}

		public FlagsClass(string inFlags)
		{
			_flags = new StringBuilder();
			if (inFlags != null)
			{
				foreach (char c in inFlags)
				{
					// Any character other than '1' becomes '0', so "1x1" becomes "101" and keeps
					// its length.
					_flags.Append(c == '1' ? '1' : '0');
				}
			}
		}

		public int Length
		{
			get { return _flags.Length; }
		}

		public bool IsEmpty()
		{
			return NumberOfSetFlags == 0;
		}

		public int NumberOfSetFlags
		{
			get
			{
				int count = 0;
				for (int i = 0; i < _flags.Length; i++)
				{
					if (_flags[i] == '1')
					{
						count++;
					}
				}
				return count;
			}
		}

		public bool IsSet(int inIndex)
		{
			return inIndex >= 0 && inIndex < _flags.Length && _flags[inIndex] == '1';
		}

		public void Set(int inIndex)
		{
			// Pads with clear flags up to the index: Set(3) on an empty row gives "0001".
			while (_flags.Length <= inIndex)
			{
				_flags.Append('0');
			}
			_flags[inIndex] = '1';
		}

		public void Reset()
		{
			// Reset shortens the row to zero length rather than clearing each flag.
			_flags.Clear();
		}
	}
}
