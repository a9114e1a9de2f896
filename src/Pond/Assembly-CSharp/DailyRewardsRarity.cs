/// <summary>
/// How a daily reward is shown: plain, the weekly special or the monthly mystery prize.
/// </summary>
public enum DailyRewardsRarity
{
	NONE = 0,
	SPECIAL,
	MYSTERY
}
