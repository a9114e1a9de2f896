/*
 * Handler signature taking an error message and an inSilent flag.
 */
namespace lib.utils
{
	public delegate void HandleErrorDelegate(string inMessage, bool inSilent);
}
