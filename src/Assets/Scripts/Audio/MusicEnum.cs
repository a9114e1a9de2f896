// Music triggers named by screen, as AudioClass.MusicPlay takes them.
public enum MusicEnum
{
	DRAGON_POND = AudioClass.DRAGON_REALM_START,
	RESULTS_SCREEN = AudioClass.DRAGON_REALM_END
}
