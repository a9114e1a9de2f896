using UnityEngine;

namespace lib.utils
{
	// Shared scratch values for per-frame maths, to save allocations; valid only until the next use.
	public static class TempObjectsPool
	{
		public static Vector2 _point;
		public static Vec2 _vector2 = new Vec2(0f, 0f);
	}
}
