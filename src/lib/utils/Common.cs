/*
 * General helpers: gated console logging, time and text formatting, bit counting, angle wrapping,
 * list shuffling and de-duplication, version comparison and eased interpolation. The only shared
 * state is the two allow switches and the set of one-time texts that OutputAppendText reads. The
 * other methods use only their arguments, Unity's clock or Unity's random generator. Transition
 * clamps a time into a 0..1 ratio and hands it to Ease, which picks a curve and calls Bounce for
 * the bounce shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using lib.Consts;

namespace lib.utils
{
	public static class Common
	{
		public enum Transitions
		{
			LINEAR,
			EASE_IN,
			EASE_OUT,
			EASE_IN_OUT,
			EASE_OUT_BACK,
			EASE_OUT_BOUNCE
		}

		public static class TextOutputLevel
		{
			/// <summary>
			/// A level bit outside LogLevel's values; since it is non-zero, allowDebug gates it.
			/// </summary>
			public const uint Eggs = 0x00000100u;
		}

		public static bool allowTrace = true;
		public static bool allowDebug = true;

		private static readonly HashSet<string> _oneTimeTexts = new HashSet<string>();
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		// Level 0 is a trace, any other level a debug message; FORCE_CONSOLE prints either way.
		public static void OutputAppendText(string inText, uint inLevel = 0u)
		{
			// FORCE_CONSOLE skips both allow switches, though ONE_TIME still drops repeats.
			bool forced = (inLevel & (uint)LogLevel.FORCE_CONSOLE) != 0;
			if (!forced && !(inLevel == 0u ? allowTrace : allowDebug))
			{
				return;
			}
			// HashSet.Add returns false for a text already seen, so a ONE_TIME text prints once.
			// Only texts that got past the allow check are recorded, so a text dropped while
			// logging was off can still print later.
			if ((inLevel & (uint)LogLevel.ONE_TIME) != 0 && !_oneTimeTexts.Add(inText))
			{
				return;
			}
			if ((inLevel & (uint)LogLevel.WARNING) != 0)
			{
				Debug.LogWarning(inText);
			}
			else
			{
				Debug.Log(inText);
			}
		}

		public static int getTimer()
		{
			// Milliseconds since startup, truncated; realtimeSinceStartup is not slowed or paused
			// by Time.timeScale.
			return (int)(Time.realtimeSinceStartup * 1000f);
		}

		public static string ZeroPad(long inValue, int inDigits)
		{
			// Pads only, never cuts: ZeroPad(7, 2) gives "07", ZeroPad(123, 2) gives "123".
			return inValue.ToString(CultureInfo.InvariantCulture).PadLeft(inDigits, '0');
		}

		public static string SafeSubstring(string inText, int inStart, int inLength)
		{
			// Null text or a start at or past the end gives an empty string; the length is then
			// clipped, so ("koi", 1, 10) gives "oi".
			if (inText == null || inStart >= inText.Length)
			{
				return string.Empty;
			}
			return inText.Substring(inStart, Math.Min(inLength, inText.Length - inStart));
		}

		public static int NumberOfSetBits(uint inValue)
		{
			int count = 0;
			// Each pass clears the lowest set bit, so the loop runs once per set bit: 0b1011 takes
			// three passes and returns 3.
			for (; inValue != 0; inValue &= inValue - 1)
			{
				count++;
			}
			return count;
		}

		public static int ConvertToUnixTimestampInt(DateTime inDate)
		{
			// ToUniversalTime treats an Unspecified DateTime as local time; the cast truncates
			// fractional seconds.
			return (int)(inDate.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
		}

		public static float NormaliseAngleRadians(float inAngle)
		{
			// C#'s % keeps the sign of the dividend, so this leaves a value in (-2π, 2π), and the
			// folds below bring it into (-π, π]: 3π/2 becomes -π/2.
			inAngle %= Mathf.PI * 2f;
			if (inAngle > Mathf.PI)
			{
				inAngle -= Mathf.PI * 2f;
			}
			else if (inAngle <= -Mathf.PI)
			{
				inAngle += Mathf.PI * 2f;
			}
			return inAngle;
		}

		public static void RemoveDuplicates<T>(ref List<T> ioList)
		{
			HashSet<T> seen = new HashSet<T>();
			// HashSet.Add is true only the first time a value is met, so FindAll keeps each first
			// occurrence in order and the caller's variable gets the new list.
			ioList = ioList.FindAll(seen.Add);
		}

		public static void ShuffleList<T>(List<T> ioList)
		{
			for (int i = ioList.Count - 1; i > 0; i--)
			{
				// Fisher–Yates: Unity's int Range excludes its maximum, so j is 0..i and each
				// order is equally likely.
				int j = UnityEngine.Random.Range(0, i + 1);
				T temp = ioList[i];
				ioList[i] = ioList[j];
				ioList[j] = temp;
			}
		}

		// "3 days", "1 hour", "20 minutes", "5 seconds": the largest unit only.
		public static string DelayToString(int inSeconds)
		{
			// Negative input counts as zero, giving "0 seconds". Each unit is floored: 90000 gives
			// "1 day".
			inSeconds = Math.Max(0, inSeconds);
			if (inSeconds >= 86400)
			{
				return Plural(inSeconds / 86400, "day");
			}
			if (inSeconds >= 3600)
			{
				return Plural(inSeconds / 3600, "hour");
			}
			if (inSeconds >= 60)
			{
				return Plural(inSeconds / 60, "minute");
			}
			return Plural(inSeconds, "second");
		}

		// "2d 5h", "5h 3m", "3m 20s", "20s": the two largest units.
		public static string DelayToShortString(int inSeconds)
		{
			inSeconds = Math.Max(0, inSeconds);
			// Example 93784: d = 1, h = 26 % 24 = 2, m = 1563 % 60 = 3, s = 4, so this returns "1d
			// 2h".
			int d = inSeconds / 86400, h = inSeconds / 3600 % 24, m = inSeconds / 60 % 60, s = inSeconds % 60;
			if (d > 0)
			{
				return d + "d " + h + "h";
			}
			if (h > 0)
			{
				return h + "h " + m + "m";
			}
			if (m > 0)
			{
				return m + "m " + s + "s";
			}
			return s + "s";
		}

		// "1d 2h 3m 4s", leaving out the leading units that are zero.
		public static string DelayToFullString(int inSeconds)
		{
			inSeconds = Math.Max(0, inSeconds);
			int d = inSeconds / 86400, h = inSeconds / 3600 % 24, m = inSeconds / 60 % 60, s = inSeconds % 60;
			string result = s + "s";
			// Inner zero units are kept once a larger unit shows: 3604 gives "1h 0m 4s".
			if (d > 0 || h > 0 || m > 0)
			{
				result = m + "m " + result;
			}
			if (d > 0 || h > 0)
			{
				result = h + "h " + result;
			}
			if (d > 0)
			{
				result = d + "d " + result;
			}
			return result;
		}

		// "4:05" or "1:02:05"
		public static string DelayToTimeCode(int inSeconds)
		{
			inSeconds = Math.Max(0, inSeconds);
			// Hours are not folded into days: 90061 gives "25:01:01".
			int h = inSeconds / 3600, m = inSeconds / 60 % 60, s = inSeconds % 60;
			return h > 0 ? h + ":" + ZeroPad(m, 2) + ":" + ZeroPad(s, 2) : m + ":" + ZeroPad(s, 2);
		}

		// Negative when inA is the older version, 0 when equal, positive when newer ("1.10.2" > "1.9").
		public static int CompareVersionNumbers(string inA, string inB)
		{
			string[] a = (inA ?? string.Empty).Split('.');
			string[] b = (inB ?? string.Empty).Split('.');
			// A missing part counts as 0, so "1.0" equals "1". TryParse leaves 0 for a non-numeric
			// part. "1.10.2" against "1.9" is decided at the second part, 10 > 9.
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				int va = 0, vb = 0;
				if (i < a.Length)
				{
					int.TryParse(a[i], out va);
				}
				if (i < b.Length)
				{
					int.TryParse(b[i], out vb);
				}
				if (va != vb)
				{
					return va < vb ? -1 : 1;
				}
			}
			return 0;
		}

		public static string GetAndroidLocaleLanguage()
		{
			string name = CultureInfo.CurrentUICulture.Name;
			// Returns the full culture name such as "en-US"; the invariant culture has an empty
			// name, which falls back to "en".
			return string.IsNullOrEmpty(name) ? "en" : name;
		}

		// Eased value at inTime of a change from inFrom to inTo lasting inDuration.
		public static float Transition(float inTime, float inFrom, float inTo, float inDuration, Transitions inTransition)
		{
			// A zero or negative duration jumps straight to inTo. The time is clamped, so results
			// before the start or after the end stay at the end values unless the curve
			// overshoots. Example: 0 to 10 over 2 s at time 1 with EASE_IN gives ratio 0.5, eased
			// 0.125, result 1.25.
			float ratio = inDuration <= 0f ? 1f : Mathf.Clamp01(inTime / inDuration);
			return inFrom + (inTo - inFrom) * Ease(ratio, inTransition);
		}

		private static float Ease(float inRatio, Transitions inTransition)
		{
			switch (inTransition)
			{
				case Transitions.EASE_IN:
					return inRatio * inRatio * inRatio;
				case Transitions.EASE_OUT:
					float inv = inRatio - 1f;
					return inv * inv * inv + 1f;
				case Transitions.EASE_IN_OUT:
					// Runs each half of the range through the in or out curve at double speed and
					// scales it into its half: ratio 0.25 gives EASE_IN(0.5) * 0.5 = 0.0625.
					return inRatio < 0.5f ? Ease(inRatio * 2f, Transitions.EASE_IN) * 0.5f : Ease(inRatio * 2f - 1f, Transitions.EASE_OUT) * 0.5f + 0.5f;
				case Transitions.EASE_OUT_BACK:
					float back = inRatio - 1f;
					// Overshoots above 1 before settling; at 0 the product is (-1)(-1) = 1 less 1,
					// giving 0, and at 1 it gives 1.
					return back * back * (2.70158f * back + 1.70158f) + 1f;
				case Transitions.EASE_OUT_BOUNCE:
					return Bounce(inRatio);
				default:
					// LINEAR and any unlisted value pass the ratio through unchanged.
					return inRatio;
			}
		}

		private static float Bounce(float inRatio)
		{
			const float s = 7.5625f, p = 2.75f;
			// Four parabolic arcs with peaks 1, 0.75, 0.9375 and 0.984375 on ratio ranges split at
			// 1, 2 and 2.5 over 2.75. The last arc ends at exactly 1 when the ratio is 1.
			if (inRatio < 1f / p)
			{
				return s * inRatio * inRatio;
			}
			if (inRatio < 2f / p)
			{
				inRatio -= 1.5f / p;
				return s * inRatio * inRatio + 0.75f;
			}
			if (inRatio < 2.5f / p)
			{
				inRatio -= 2.25f / p;
				return s * inRatio * inRatio + 0.9375f;
			}
			inRatio -= 2.625f / p;
			return s * inRatio * inRatio + 0.984375f;
		}

		private static string Plural(int inCount, string inUnit)
		{
			// Only a count of exactly 1 is singular, so 0 gives "0 seconds".
			return inCount + " " + inUnit + (inCount == 1 ? string.Empty : "s");
		}
	}
}
