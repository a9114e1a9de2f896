using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 11: gem crafting. With the server's gems data, level 1 takes 5 of prey 1 and 3 of prey 2 to craft gem 1, and
// gem 1 to craft the portal.
[Collection( "Played game" )]
public class GemTests : PondScene.Kept
{
	private static void Eat( int inPreyType, int inCount )
	{
		for( int i = 0; i < inCount; ++i )
		{
			PreyBaseClass prey = null;
			Assert.True( TestGame.RunUntil( () => ( prey = PondClass.Obj.PreyManager.InUsePreys.Find( p => p.Type == inPreyType && !p.IsDead ) ) != null, 600 ) );
			PondClass.Obj.Fish.Eat( prey );
		}
	}

	private static List<CraftPanelClass> Rows( PopupLevelUnlockClass inPopup )
	{
		return (List<CraftPanelClass>)Program.Field( inPopup, "_unlockEquationRowList" );
	}

	// The koi in the pond eats the prey of its level's gems, crafts the gems and with them the portal (the last row), and
	// swims to the portal, which opens (or, the last, lets it ascend).
	internal static void CraftAndOpenThePortal()
	{
		GemProgressDataClass gems = PondClass.Obj.Fish.Genetics.Gems;
		int portal = gems.length - 1;
		for( int row = 0; row < portal; ++row )
			foreach( bool first in new[] { true, false } )
				if( ( first || gems.RowHasSecond( row ) ) && gems.ItemTypeForRow( row, first ) == GemItemType.prey )
					Eat( gems.ItemIDForRow( row, first ), gems.ItemCountForRow( row, first ) );
		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		for( int row = 0; row < portal; ++row )
			UiTests.Tap( Rows( popup )[row].CraftButton );
		Assert.True( TestGame.RunUntil( () => Rows( popup )[portal].Count02.text == "1/1" && ( !gems.RowHasSecond( portal ) || Rows( popup )[portal].Count01.text == "1/1" ), 60 ) );
		UiTests.Tap( Rows( popup )[portal].CraftButton );
		AlertManager.Alerts.Find( a => a.Message.StartsWith( "You are about to Activate the final portal" ) )?.PressButton( "Yes" );	// a mate in the pond leaves
		InfoPanelClass goTo = null;	// unless the koi is at the symbol, "Expand pond" shows: the player taps it and the koi swims there
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened || PondClass.Obj.IsAscending || ( ( goTo = PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelExpandPondClass ) ) ) != null && goTo.CurrentTransitionState == InfoPanelClass.TransitionState.Extended ), 600 ) );
		if( goTo != null )
			UiTests.Tap( goTo.GetComponentInChildren<Button>() );
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened || PondClass.Obj.IsAscending, 1200 ) );
	}

	[Fact]
	public void EatenPreyCraftAGemThatCraftsThePortalWhichOpensAndClearsTheCounts()
	{
		GeneticsClass koi = PondScene.Koi( 2, 0, 1, 2, 442 );
		PondScene.Enter( koi );
		GemProgressDataClass gems = koi.Gems;
		Eat( 1, 5 );
		Eat( 2, 3 );
		Assert.True( gems.CanCraftRow( 0 ) );

		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		List<CraftPanelClass> rows = Rows( popup );
		Assert.Equal( "5/5", rows[0].Count01.text );
		Assert.Equal( "3/3", rows[0].Count02.text );
		Assert.Equal( "0/1", rows[1].Count02.text );
		Assert.Equal( "Activate", rows[1].CraftButton.name );

		UiTests.Tap( rows[0].CraftButton );
		Assert.True( gems.IsRowCompleted( 0 ) );
		Assert.Equal( 1, gems.ItemCollectedForRow( 1, true ) );
		Assert.True( koi.Session.IsActionAlreadyAdded( "CRAFT|0" ) );
		Assert.True( TestGame.RunUntil( () => rows[1].Count02.text == "1/1", 60 ) );
		UiTests.Tap( rows[1].CraftButton );
		Assert.True( gems.PortalCrafted );

		// The popup closes and the koi swims to the portal, which opens: the pond grows and the counts start over.
		Assert.True( TestGame.RunUntil( () => gems.PortalOpened, 1200 ) );
		Assert.Equal( 0, gems.ItemCollectedForRow( 0, true ) );
		Assert.False( gems.IsRowCompleted( 0 ) );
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
			Assert.Equal( i <= 5 ? 0 : -1, row );
		}
		Assert.Equal( 0, gems.CountPreysRemaining( 1 ) );
		Assert.Equal( 3, gems.CountPreysRemaining( 2 ) );
		Assert.Equal( 17, gems.AssignGemIDFromPreyEquation( 1 ) );	// gem 1 takes the colour of prey 1
		Assert.Equal( "1-0^5-0-0-0-0^0-0-0-0-0", gems.ToString() );
		Assert.False( gems.CanCraftRow( 0 ) );

		UiTests.Tap( PondClass.Obj.GemCraftingButtonController.GemCraftingButton );
		PopupLevelUnlockClass popup = UiTests.Shown<PopupLevelUnlockClass>();
		UiTests.Tap( Rows( popup )[0].CraftButton );
		UiTests.Tap( Rows( popup )[1].CraftButton );
		Assert.Equal( new[] { "Cannot craft gem: You need to catch more prey", "Cannot activate symbol: You need to craft more gems" },
			AlertManager.Alerts.GetRange( AlertManager.Alerts.Count - 2, 2 ).ConvertAll( a => a.Title + ": " + a.Message ) );
		AlertManager.Alerts[AlertManager.Alerts.Count - 1].Close();
		AlertManager.Alerts[AlertManager.Alerts.Count - 1].Close();
		Assert.False( gems.IsRowCompleted( 0 ) );

		gems.AwardBonusGem( 1 );	// a gem found as treasure goes to the row that takes it
		Assert.Equal( 1, gems.ItemCollectedForRow( 1, true ) );
		Assert.Equal( gems.ToString(), new GemProgressDataClass( gems.ToString() ).ToString() );
		UiTests.Tap( popup.CloseButton );
		Assert.True( TestGame.RunUntil( () => !popup.gameObject.activeSelf, 60 ) );
	}
}
