/// <summary>
/// Music triggers of screens, as AudioClass.MusicPlay takes them.
/// </summary>
public enum MusicEnum
{
	DRAGON_POND = 14,		// AudioClass.DRAGON_REALM_START: the pond music stops, the realm plays its own sound
	RESULTS_SCREEN = 15		// AudioClass.DRAGON_REALM_END: back to the menu music
}
