using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Gem crafting. With the server's gems data, level 1 takes 5 of prey 1 and 3 of prey 2 to craft gem 1, and
// gem 1 to craft the portal.
[Collection( "Played game" )]
public class GemTests : PondScene.Kept
{
	// The koi eats prey of the kind, as the player has it eat them by tapping each, until the level's gems want no more of
	// it. The game adds one prey of a random kind of the level's list each pond tick (half a second) while the pond holds
	// fewer than its cap, and a prey leaves only when it dies; so while none of the kind swims, the player makes room by
	// eating the prey nearest the koi. With at most three kinds a level, 60 ticks with room all miss the kind once in 10^10
	// runs ((2/3)^60).
	private static void Eat( int inPreyType )
	{
		GemProgressDataClass gems = PondClass.Obj.Fish.Genetics.Gems;
		// The loop ends when the level's gems want none of the kind; ticks counts only the passes
		// where none of the kind swims, not the prey eaten.
		for( int ticks = 0; gems.CountPreysRemaining( inPreyType ) > 0; )
		{
			// The egg popup pauses the pond, so it goes before any tap or wait.
			ReleaseAnEggLaid();
			PreyBaseClass prey = Nearest( p => p.Type == inPreyType );
			if( prey != null )
			{
				TapToEat( prey );
				continue;
			}
			// Fails after 60 passes without the kind, the bound worked out above.
			Assert.True( ++ticks <= 60, "no prey " + inPreyType + " in 60 ticks" );
			// At the cap no prey is added until one dies, so the nearest edible prey is eaten to
			// make room.
			if( PondClass.Obj.PreyManager.InUsePreys.Count >= PreyManagerClass.MAX_PREYS_SIZE[PondClass.Obj.PondSizeIndex] )
				TapToEat( Nearest( p => p.Edible ) );
			// A short wait; if none of the kind comes, the next pass counts another tick.
			TestGame.RunUntil( () => Nearest( p => p.Type == inPreyType ) != null, 16 );
		}
	}

	/// <summary>
	/// The live prey nearest the koi among those the predicate takes, or null when there is none;
	/// on a tie the earlier in the list stays.
	/// </summary>
	private static PreyBaseClass Nearest( System.Predicate<PreyBaseClass> inWhich )
	{
		Vector2 koi = new Vector2( PondClass.Obj.Fish.x, PondClass.Obj.Fish.y );
		PreyBaseClass nearest = null;
		foreach( PreyBaseClass prey in PondClass.Obj.PreyManager.InUsePreys )
			if( !prey.IsDead && inWhich( prey ) && ( nearest == null || Vector2.Distance( new Vector2( prey.x, prey.y ), koi ) < Vector2.Distance( new Vector2( nearest.x, nearest.y ), koi ) ) )
				nearest = prey;
		return nearest;
	}

	// The player taps the prey, again where it has got to, until it dies (its object goes back to its pool, to swim again
	// as a new prey, perhaps in the same frame).
	private static void TapToEat( PreyBaseClass inPrey )
	{
		// The event, not IsDead, tells of the death: the pooled object may already swim again as a
		// new prey when the taps end.
		bool died = false;
		System.EventHandler dies = ( o, e ) => died = true;
		inPrey.PreyDiedEvent += dies;
		// At most 20 taps, each aimed where the prey is now.
		for( int tap = 0; tap < 20 && !died; ++tap )
		{
			ReleaseAnEggLaid();
			PondScene.Touch( inPrey.x, inPrey.y, true );
			PondScene.Touch( inPrey.x, inPrey.y, false );
			TestGame.RunUntil( () => died, 100 );
		}
		// Unhooked so handlers do not pile up on a pooled prey that swims again.
		inPrey.PreyDiedEvent -= dies;
		Assert.True( died, inPrey.GetType().Name + " not eaten" );
	}

	// An adult koi's partner lays their egg while the koi feeds, and its popup pauses the pond: the player releases it.
	private static void ReleaseAnEggLaid()
	{
		// Does nothing unless the egg popup is the active screen.
		if( !( GameController.Obj.screenNavigator.activeScreen is PopupNewEggClass ) )
			return;
		UiTests.Tap( UiTests.Shown<PopupNewEggClass>(), "_releaseEggButton" );
		AlertClass release = null;
		Assert.True( TestGame.RunUntil( () => ( release = AlertManager.Alerts.Find( a => a.Message.StartsWith( "This egg will be permanently removed" ) ) ) != null, 100 ) );
		release.PressButton( "Yes" );
		// The pond stays paused until the release is done.
		Assert.True( TestGame.RunUntil( () => !PondClass.Paused, 300 ) );
	}

	private static List<CraftPanelClass> Rows( PopupLevelUnlockClass inPopup )
	{
		// Rows in popup order; the last is the portal.
		return (List<CraftPanelClass>)Program.Field( inPopup, "_unlockEquationRowList" );
	}

	// The koi in the pond eats the prey of its level's gems, crafts the gems and with them the portal (the last row), and
	// swims to the portal, which opens (or, the last, lets it ascend).
	internal static void CraftAndOpenThePortal()
	{
		GemProgressDataClass gems = PondClass.Obj.Fish.Genetics.Gems;
		// The portal is the last row.
		int portal = gems.length - 1;
		foreach( int kind in gems.PreyIdList )
			Eat( kind );
		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		// Each gem row is crafted in order before the portal.
		for( int row = 0; row < portal; ++row )
			UiTests.Tap( Rows( popup )[row].CraftButton );
		// Count01 is checked only when the portal row takes a second gem.
		Assert.True( TestGame.RunUntil( () => Rows( popup )[portal].Count02.text == "1/1" && ( !gems.RowHasSecond( portal ) || Rows( popup )[portal].Count01.text == "1/1" ), 60 ) );
		UiTests.Tap( Rows( popup )[portal].CraftButton );
		// Only the final portal asks; with no such alert nothing is pressed.
		AlertManager.Alerts.Find( a => a.Message.StartsWith( "You are about to Activate the final portal" ) )?.PressButton( "Yes" );	// a mate in the pond leaves
		InfoPanelClass goTo = null;	// unless the koi is at the symbol, "Expand pond" shows: the player taps it and the koi swims there
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened || PondClass.Obj.IsAscending || ( ( goTo = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelExpandPondClass ) ) ) != null && goTo.CurrentTransitionState == InfoPanelClass.TransitionState.Extended ), 600 ) );
		if( !gems.PortalOpened && !PondClass.Obj.IsAscending )	// the koi may have reached it before
			UiTests.Tap( goTo.GetComponentInChildren<Button>() );
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened || PondClass.Obj.IsAscending, 1200 ) );
	}

	[Fact]
	public void EatenPreyCraftAGemThatCraftsThePortalWhichOpensAndClearsTheCounts()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442, "1-0", 10, 10 );	// a fast, agile koi: the player's taps catch its prey
		PondScene.Enter( koi );
		GemProgressDataClass gems = koi.Gems;
		// With the gems data above, this eats 5 of prey 1 and 3 of prey 2.
		Eat( 1 );
		Eat( 2 );
		Assert.True( gems.CanCraftRow( 0 ) );

		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		List<CraftPanelClass> rows = Rows( popup );
		Assert.Equal( "5/5", rows[0].Count01.text );
		Assert.Equal( "3/3", rows[0].Count02.text );
		// The portal row wants one gem and has none yet.
		Assert.Equal( "0/1", rows[1].Count02.text );
		Assert.Equal( "Activate", rows[1].CraftButton.name );

		UiTests.Tap( rows[0].CraftButton );
		Assert.True( gems.IsRowCompleted( 0 ) );
		// Crafting row 0 gives one gem to row 1.
		Assert.Equal( 1, gems.ItemCollectedForRow( 1, true ) );
		// The craft is kept in the session as action "CRAFT|0".
		Assert.True( koi.Session.IsActionAlreadyAdded( "CRAFT|0" ) );
		// The label shows the gem later, so the test waits for it.
		Assert.True( TestGame.RunUntil( () => rows[1].Count02.text == "1/1", 60 ) );
		UiTests.Tap( rows[1].CraftButton );
		Assert.True( gems.PortalCrafted );

		// The popup closes and the koi swims to the portal, which opens: the pond grows and the counts start over.
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened, 1200 ) );
		// Once the portal opens, the counts start over.
		Assert.Equal( 0, gems.ItemCollectedForRow( 0, true ) );
		Assert.False( gems.IsRowCompleted( 0 ) );
		// The pond grows from size 0 to size 1.
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.PondSizeIndex == 1, 200 ) );
	}

	[Fact]
	public void ARowCraftsOnlyWhenFullAndEachPreyCountsOnceForTheFirstRowWantingIt()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 );
		PondScene.Enter( koi );
		GemProgressDataClass gems = koi.Gems;
		bool first;
		int row, count;
		for( int i = 1; i <= 6; ++i )
		{
			gems.OnPreyEaten( 1, out first, out row, out count );
			// The sixth prey 1 goes to no row, -1, since row 0 takes only 5.
			Assert.Equal( i <= 5 ? 0 : -1, row );
		}
		Assert.Equal( 0, gems.CountPreysRemaining( 1 ) );
		Assert.Equal( 3, gems.CountPreysRemaining( 2 ) );
		Assert.Equal( 17, gems.AssignGemIDFromPreyEquation( 1 ) );	// gem 1 takes the colour of prey 1
		Assert.Equal( "1-0^5-0-0-0-0^0-0-0-0-0", gems.ToString() );
		// Prey 2 is still 3 short.
		Assert.False( gems.CanCraftRow( 0 ) );

		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		UiTests.Tap( Rows( popup )[0].CraftButton );
		UiTests.Tap( Rows( popup )[1].CraftButton );
		// Both taps fail, each with its own alert, in tap order.
		Assert.Equal( new[] { "Cannot craft gem: You need to catch more prey", "Cannot activate symbol: You need to craft more gems" },
			AlertManager.Alerts.GetRange( AlertManager.Alerts.Count - 2, 2 ).ConvertAll( a => a.Title + ": " + a.Message ) );
		AlertManager.Alerts[AlertManager.Alerts.Count - 1].Close();
		AlertManager.Alerts[AlertManager.Alerts.Count - 1].Close();
		Assert.False( gems.IsRowCompleted( 0 ) );

		gems.AwardBonusGem( 1 );	// a gem found as treasure goes to the row that takes it
		Assert.Equal( 1, gems.ItemCollectedForRow( 1, true ) );
		// The string form, read back, gives the same progress.
		Assert.Equal( gems.ToString(), new GemProgressDataClass( gems.ToString() ).ToString() );
		UiTests.Tap( popup.CloseButton );
		Assert.True( TestGame.RunUntil( () => !popup.gameObject.activeSelf, 60 ) );
	}
}
