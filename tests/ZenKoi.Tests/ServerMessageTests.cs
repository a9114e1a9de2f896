using Xunit;

// The messages the game sends and receives: the form fields survive a round trip, with the sequence number.
public class ServerMessageTests
{
	[Fact]
	public void UrlVariablesRoundTripWithRepeatedNamesEscapesAndSequence()
	{
		URLVariables vars = new URLVariables( null );
		vars.AddField( "name", "Koi & Carp=1" );
		vars.AddField( "fid", "7" );
		vars.AddField( "fid", "8" );
		vars.seq = 42u;

		URLVariables back = new URLVariables( vars.ToString() );
		Assert.Equal( "Koi & Carp=1", back.getSingleValue( "name" ) );
		Assert.Equal( new[] { "7", "8" }, back.getValues( "fid" ) );
		Assert.Equal( 42u, back.seq );
		Assert.Null( back.getSingleValue( "missing" ) );
		int value;
		Assert.False( back.tryGetSingleIntValue( "name", out value ) );
		Assert.True( new URLVariables( "a=1+2" ).getSingleValue( "a" ) == "1 2" );
	}
}
