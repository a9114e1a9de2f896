using System.Globalization;
using System.Reflection;
using lib.locale;
using Xunit;

// Text in the player's language comes from the language file downloaded from the server, the offline table before it.
public class LocTests
{
	/// <summary>
	/// Loc keeps its state in private static fields; a misspelt name gives null here and the
	/// GetValue or SetValue call on it throws.
	/// </summary>
	private static FieldInfo Static( string inName ) { return typeof( Loc ).GetField( inName, BindingFlags.NonPublic | BindingFlags.Static ); }

	// Runs the check on a device set to the given locale, then puts the booted game's language back.
	private static void OnDevice( string inLocale, System.Action inCheck )
	{
		// All three fields and the culture are read before anything changes, so the finally block
		// can put back exactly what the booted game had.
		CultureInfo culture = CultureInfo.CurrentUICulture;
		object language = Static( "_language" ).GetValue( null );
		object dictionary = Static( "_languageDictionary" ).GetValue( null );
		object loaded = Static( "_loadedForGetterSetterOnly" ).GetValue( null );
		try
		{
			CultureInfo.CurrentUICulture = new CultureInfo( inLocale );
			// With _language cleared, Loc.Language is worked out again from the culture just set.
			Static( "_language" ).SetValue( null, null );
			inCheck();
		}
		finally
		{
			CultureInfo.CurrentUICulture = culture;
			Static( "_language" ).SetValue( null, language );
			Static( "_languageDictionary" ).SetValue( null, dictionary );
			Static( "_loadedForGetterSetterOnly" ).SetValue( null, loaded );
		}
	}

	[Theory]
	[InlineData( "fr-FR", "OK", "Actualités", "Oui" )]
	[InlineData( "de-DE", "Ok", "Neuigkeiten", "Ja" )]
	public void TextComesFromTheDownloadedFileAfterTheOfflineTable( string inLocale, string inOk, string inNews, string inYes )
	{
		TestGame.Boot();
		OnDevice( inLocale, () =>
		{
			// Marked as not loaded, so Loc.Loaded below turns true only through this test's Load.
			Static( "_loadedForGetterSetterOnly" ).SetValue( null, false );
			OfflineLoc.Initialise(); // as ZKGameInitialiser does before the server answers
			Assert.Equal( inOk, Loc.T( "Ok", "IDS_OK" ) );
			// An id the offline table lacks reads as "?????".
			Assert.Equal( "?????", Loc.T( "News", "IDS_NEWS_HEADER" ) );

			Loc.Load( GameClass.ProcessServerFileLoadResult ); // as GameClass.LoadLoc does
			Assert.True( TestGame.RunUntilServer( () => Loc.Loaded, 300 ) );
			Assert.Equal( inNews, Loc.T( "News", "IDS_NEWS_HEADER" ) );
			Assert.Equal( inYes, Loc.T( "Yes" ) ); // the id made from the text: IDS_YES
			Assert.Equal( "?????", Loc.T( "Ok", "IDS_OK" ) ); // the file replaced the offline table
		} );
	}

	[Fact]
	public void LanguageFollowsTheDeviceLocaleAndEnglishTextIsKept()
	{
		TestGame.Boot();
		OnDevice( "zh-CN", () => Assert.Equal( "zh-Hans", Loc.Language ) );
		OnDevice( "zh-TW", () => Assert.Equal( "zh-Hant", Loc.Language ) );
		OnDevice( "pt-PT", () => Assert.Equal( "pt-BR", Loc.Language ) );
		OnDevice( "ru-RU", () =>
		{
			Assert.Equal( "en", Loc.Language ); // not supported: English
			Assert.Equal( "Retry", Loc.T( "Retry", "IDS_RETRY" ) );
		} );
	}
}
