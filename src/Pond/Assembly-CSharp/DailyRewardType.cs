/// <summary>
/// The kinds of prize a day of the daily login rewards can give (the "prize" of the pond data's dailyLogin list).
/// </summary>
public enum DailyRewardType
{
	INVALID = 0,
	AGILITY_BOOST,
	SPEED_BOOST,
	ALL_BOOST,
	PEARLS,
	GEMS,
	MISSING_KOI,
	MYSTERY_KOI
}
