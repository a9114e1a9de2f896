// Stand-in for the Unity engine (UnityEngine): a curve of keys, evaluated as a Hermite spline.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Outside its keys the curve always holds the first or last value, as Unity's default clamp
	/// wrap mode does; Unity's other wrap modes are not offered.
	/// </summary>
	public class AnimationCurve
	{
		private Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set
			{
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return _keys.Length; } }

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
			{
				return 0f;
			}
			if (time <= _keys[0].time)
			{
				return _keys[0].value;
			}
			int last = _keys.Length - 1;
			if (time >= _keys[last].time)
			{
				return _keys[last].value;
			}
			int i = 0;
			while (time >= _keys[i + 1].time)
			{
				i++;
			}
			Keyframe k0 = _keys[i];
			Keyframe k1 = _keys[i + 1];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float dt = k1.time - k0.time;
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
				+ (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
		}
	}
}
