/*
 * A callback with no arguments and no result, for plain notifications.
 */
namespace lib.utils
{
	public delegate void BasicCallback();
}
