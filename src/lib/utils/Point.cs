/*
 * A mutable pair of float coordinates; setTo overwrites both.
 */
namespace lib.utils
{
	public class Point
	{
		public float x;
		public float y;

		public Point(float inX, float inY)
		{
			setTo(inX, inY);
		}

		public void setTo(float inX, float inY)
		{
			x = inX;
			y = inY;
		}
	}
}
