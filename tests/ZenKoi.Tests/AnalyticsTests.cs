/*
 * Drives FirebaseAnalyticsClass and reads back FirebaseAnalytics.Records, taking its lock on each
 * read because the list is shared. Each test initialises the class first. Tests read only the last
 * record or the count, so records left by other tests don't matter.
 */
using System.Linq;
using Firebase.Analytics;
using Xunit;

// Game events reach analytics with their parameters, through FirebaseAnalyticsClass.
public class AnalyticsTests
{
	/// <summary>
	/// Enumerable.Last throws on an empty list, so callers log an event first.
	/// </summary>
	private static AnalyticsRecord Last() { lock( FirebaseAnalytics.Records ) return FirebaseAnalytics.Records.Last(); }

	[Fact]
	public void GameEventsReachAnalyticsWithTheirParameters()
	{
		FirebaseAnalyticsClass.Initialise( "player-1" );
		Assert.True( FirebaseAnalyticsClass.Initialized );

		FirebaseAnalyticsClass.LogCustomEvent( "egg_hatched", "fid", "12", "colour", "red" );
		AnalyticsRecord record = Last();
		Assert.Equal( "egg_hatched", record.Name );
		// The text value "12" is recorded as the long 12.
		Assert.Equal( 12L, record.Parameters[0].Value );
		Assert.Equal( "red", record.Parameters[1].Value );

		// An odd number of values is not a list of pairs: the event goes alone.
		FirebaseAnalyticsClass.LogCustomEvent( "odd_event", "fid" );
		Assert.Equal( "odd_event", Last().Name );
		Assert.Empty( Last().Parameters );
	}

	[Fact]
	public void CustomEventNamesAreCutToLengthAndInvalidOnesAreDropped()
	{
		FirebaseAnalyticsClass.Initialise( "player-1" );
		FirebaseAnalyticsClass.LogCustomEventWithTextParam( new string( 'a', 40 ), "screen", "pond" );
		Assert.Equal( new string( 'a', 32 ), Last().Name );

		int count;
		// The count taken before the call shows that the invalid name added no record.
		lock( FirebaseAnalytics.Records ) count = FirebaseAnalytics.Records.Count;
		FirebaseAnalyticsClass.LogCustomEventWithTextParam( "not valid!", "screen", "pond" );
		lock( FirebaseAnalytics.Records ) Assert.Equal( count, FirebaseAnalytics.Records.Count );
	}
}
