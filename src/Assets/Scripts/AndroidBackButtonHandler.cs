// Whether the device's back button may act; the game turns it off while input is disabled.
public static class AndroidBackButtonHandler
{
	public static bool IsInputEnabled = true;
}
