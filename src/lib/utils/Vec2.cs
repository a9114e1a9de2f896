using System;

namespace lib.utils
{
	// A mutable 2D vector; the setters return the vector so that calls chain.
	public class Vec2
	{
		public float x;
		public float y;

		public Vec2(float inX, float inY)
		{
			x = inX;
			y = inY;
		}

		public float length
		{
			get { return (float)Math.Sqrt(x * x + y * y); }
		}

		public float lengthSquared
		{
			get { return x * x + y * y; }
		}

		// Anticlockwise from the positive x axis.
		public float AngleInRadians
		{
			get { return (float)Math.Atan2(y, x); }
		}

		public Vec2 Set(float inX, float inY)
		{
			x = inX;
			y = inY;
			return this;
		}

		public Vec2 Copy(Vec2 inOther)
		{
			return Set(inOther.x, inOther.y);
		}

		public Vec2 CopyAndNormalize(Vec2 inOther)
		{
			return Copy(inOther).Normalize();
		}

		public Vec2 Normalize()
		{
			float l = length;
			return l > 0f ? Set(x / l, y / l) : this;
		}

		public Vec2 Scale(float inFactor)
		{
			return Set(x * inFactor, y * inFactor);
		}

		public Vec2 Set(UnityEngine.Vector2 inVector)
		{
			return Set(inVector.x, inVector.y);
		}

		public Vec2 Sum(Vec2 inOther)
		{
			return Set(x + inOther.x, y + inOther.y);
		}

		public Vec2 Subtract(Vec2 inOther)
		{
			return Set(x - inOther.x, y - inOther.y);
		}

		public Vec2 rotate(float inRadians)
		{
			float c = (float)Math.Cos(inRadians), s = (float)Math.Sin(inRadians);
			return Set(x * c - y * s, x * s + y * c);
		}

		public Vec2 PolarToCartesian(float inLength, float inRadians)
		{
			return Set(inLength * (float)Math.Cos(inRadians), inLength * (float)Math.Sin(inRadians));
		}

		// Moves towards inTarget by the part inElapsedSeconds * inSpeed of the remaining distance.
		public Vec2 InterpTo(Vec2 inTarget, float inElapsedSeconds, float inSpeed)
		{
			float t = Math.Min(1f, Math.Max(0f, inElapsedSeconds * inSpeed));
			return Set(x + (inTarget.x - x) * t, y + (inTarget.y - y) * t);
		}

		// The angle that turns this vector onto inOther.
		public float AngleBetween(Vec2 inOther)
		{
			return inOther.AngleInRadians - AngleInRadians;
		}

		// AngleBetween brought into (-PI, PI].
		public float RangedAngleBetween(Vec2 inOther)
		{
			double a = AngleBetween(inOther) % (Math.PI * 2);
			if (a > Math.PI)
			{
				a -= Math.PI * 2;
			}
			else if (a <= -Math.PI)
			{
				a += Math.PI * 2;
			}
			return (float)a;
		}

		public static float Distance(Vec2 inA, Vec2 inB)
		{
			float dx = inA.x - inB.x, dy = inA.y - inB.y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		// Where line AB meets line EF, or null; with inAsSegments the point must lie on both segments.
		public static Vec2 CheckLineIntersection(Vec2 inA, Vec2 inB, Vec2 inE, Vec2 inF, bool inAsSegments)
		{
			float a1 = inB.y - inA.y, b1 = inA.x - inB.x, c1 = inB.x * inA.y - inA.x * inB.y;
			float a2 = inF.y - inE.y, b2 = inE.x - inF.x, c2 = inF.x * inE.y - inE.x * inF.y;
			float denominator = a1 * b2 - a2 * b1;
			if (denominator == 0f)
			{
				return null;
			}
			Vec2 point = new Vec2((b1 * c2 - b2 * c1) / denominator, (a2 * c1 - a1 * c2) / denominator);
			if (inAsSegments && !(OnSegment(point, inA, inB) && OnSegment(point, inE, inF)))
			{
				return null;
			}
			return point;
		}

		private static bool OnSegment(Vec2 inPoint, Vec2 inStart, Vec2 inEnd)
		{
			const float EPSILON = 0.0001f;
			return inPoint.x >= Math.Min(inStart.x, inEnd.x) - EPSILON && inPoint.x <= Math.Max(inStart.x, inEnd.x) + EPSILON
				&& inPoint.y >= Math.Min(inStart.y, inEnd.y) - EPSILON && inPoint.y <= Math.Max(inStart.y, inEnd.y) + EPSILON;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
