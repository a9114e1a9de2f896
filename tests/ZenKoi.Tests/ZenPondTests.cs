// The zen pond (My Pond unlocks; decorations are bought, placed, moved, edited and saved; a friend's pond is visited).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, so these tests never share the game's
/// static state with each other at the same time.
/// </summary>
[Collection( "Played game" )]
public class ZenPondTests : IDisposable
{
	private const int LILY = 2;	// the item data's essence decoration

	private readonly ScreenZenPondClass _screen;
	private readonly ScreenNavigator _nav;
	private readonly GameDataClass _data;
	/// <summary>
	/// The client essence when the test began. Dispose writes it back, so tests may set or grant
	/// essence freely.
	/// </summary>
	private readonly int _essence;
	/// <summary>
	/// The types of the screens on the navigator stack at construction. Dispose compares the stack
	/// by type against this, not by instance.
	/// </summary>
	private readonly Type[] _stack;

	/// <summary>
	/// xUnit builds a fresh instance for each test, so the game is played and the snapshot is taken
	/// again before every test. Dispose undoes each test's changes afterwards.
	/// </summary>
	public ZenPondTests()
	{
		_screen = Open();
		_nav = GameController.Obj.screenNavigator;
		_data = GameClass.Obj.GameData;
		_essence = _data.EssenceCurrency;
		_stack = Stack().Select( screen => screen.GetType() ).ToArray();
	}

	private static List<ScreenPanelBaseClass> Stack()
	{
		// Reads the navigator's private static stack by reflection. The null target is required
		// because the field is static.
		return (List<ScreenPanelBaseClass>)typeof( ScreenNavigator ).GetField( "_screenStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static ).GetValue( null );
	}

	// Cancels an edit (as the back button does) and leaves the screens as they were; the player's essence is as it was.
	public void Dispose()
	{
		// Essence is restored first, before any cancelled edit or screen change could react to the
		// test's amount.
		_data.EssenceCurrency = _essence;
		if( ZenPondTouchHandlerClass.IsEditing )
			_screen.BackButtonTriggeredHandler();
		// The stack is rebuilt only when it differs. It is reset to the last recorded screen, then
		// rewritten with every recorded type in order.
		if( !Stack().Select( screen => screen.GetType() ).SequenceEqual( _stack ) )
		{
			_nav.ResetStackToScreen( _stack.Last() );
			_nav.RewriteStack( _stack );
		}
		// Waits until the navigator has finished any transition, within 100 steps of RunUntil.
		// Otherwise the next test could start mid-transition.
		Assert.True( TestGame.RunUntil( () => !_nav.IsInTransition, 100 ) );
		// Iterates over an array copy, so alerts that Destroy takes out of the list can't disturb
		// the loop.
		foreach( AlertClass alert in AlertManager.Alerts.ToArray() )
			alert.Destroy();
	}

	// The zen pond screen. The player is past the intro (the koi pond holds the player's koi), as a player who reaches
	// the zen pond is.
	private static ScreenZenPondClass Open()
	{
		TestGame.Play();
		PondScene.KoiSwims();
		return GameController.Obj.GetScreen<ScreenZenPondClass>();
	}

	// Touches the zen pond at a point of the world (or lifts the finger there) for one frame.
	private static void Touch( Vector2 inWorld, bool inDown )
	{
		// Input works in screen pixels, so the world point is projected through the main camera.
		Input.mousePosition = Camera.main.WorldToScreenPoint( inWorld );
		Input.SetMouseButton( 0, inDown );
		Engine.Frame();
	}

	private static void Drag( Vector2 inFrom, Vector2 inTo )
	{
		// Holds the finger down for 11 frames at the fractions 0, 0.1 … 1 of the way. From (0,0)
		// to (100,50) the positions are (0,0), (10,5) … (100,50), so the drag starts and ends
		// exactly on the given points.
		for( int i = 0; i <= 10; ++i )
			Touch( Vector2.Lerp( inFrom, inTo, i / 10f ), true );
		Touch( inTo, false );
	}

	private void Click( string inButton, Component inOf = null )
	{
		// With no component given, the button is looked up on the zen pond screen. The 15 frames
		// let the tap's effect play out.
		UiTests.Tap( inOf ?? _screen, inButton );
		Engine.Frames( 15 );
	}

	// Enters the player's pond with a decoration chosen in the decoration shop (as its list item does) or none.
	private void EnterMyPond( int? inTid )
	{
		_screen.SetContext( null, inTid );
		_nav.PushScreen( _screen );
		// The pond is usable only once it is the active screen and no transition is running.
		Assert.True( TestGame.RunUntil( () => _nav.activeScreen == _screen && !_nav.IsInTransition, 100 ) );
	}

	private static List<ZenPondDecorationDataClass> Saved()
	{
		// Rebuilds the decoration list from the fake server's stored version and data, so it
		// reflects only what has actually been saved.
		return ZenPondDecorationDataClass.MakeZenPondDecorationsFromServerData( TestGame.Server.Player.ZenPondVersion, TestGame.Server.Player.ZenPondData );
	}

	private static bool SavedAt( Vector2 inAt )
	{
		// An exact float match on a lily, which depends on the saved position equalling the
		// client's.
		return Saved().Any( d => d.tid == LILY && d.x == inAt.x && d.y == inAt.y );
	}

	[Fact]
	public void DecorationIsBoughtPlacedMovedAndSavedAndAFriendsPondLoads()
	{
		int price = ZenPondDecorationManagerClass.GetEssencePriceAsInt( LILY ).Value;
		// The price is granted on both the server and the client so the buy can go through. The
		// totals after the grant are kept for the checks at 121 and 122.
		int serverEssence = TestGame.Server.Player.Essence += price;	// gathered by the player's dragons
		int essence = _data.EssenceCurrency += price;
		int owned;
		// With no entry, TryGetValue leaves owned at 0.
		TestGame.Server.Player.DecorationsOwned.TryGetValue( LILY, out owned );

		_nav.Push( typeof( ScreenShopClass ) );
		Assert.True( TestGame.RunUntil( () => !_nav.IsInTransition, 100 ) );
		_nav.Push( typeof( ScreenShopDecorationClass ) );
		// Re-evaluated on each call, because the shop's list items only appear after it loads. It
		// picks the item whose JSON index is the lily.
		Func<ListItemDecorationClass> listed = () => GameController.Obj.GetScreen<ScreenShopDecorationClass>().GetComponentsInChildren<ListItemDecorationClass>()
			.FirstOrDefault( i => i.Data is ListItemDataDecorationClass data && data.JsonData["index"].AsInt == LILY );
		Assert.True( TestGame.RunUntil( () => listed() != null && !_nav.IsInTransition, 300 ) );
		Engine.Frames( 10 );
		// Tapping the list item leads to the zen pond with the lily selected as a preview.
		UiTests.Tap( listed().GetComponent<RipplingButtonClass>() );
		Assert.True( TestGame.RunUntil( () => _nav.activeScreen == _screen && !_nav.IsInTransition, 300 ) );
		ZenPondDecorationDataClass lily = ZenPondClass.Obj.SelectedDecorationData;
		Assert.Equal( LILY, lily.tid );
		Click( "_buyButton" );
		AlertManager.Alerts.Last().PressButton( "Yes" );
		// Waits until the server's count is exactly one above the count before the buy.
		Assert.True( TestGame.RunUntilServer( () => TestGame.Server.Player.DecorationsOwned.ContainsKey( LILY ) && TestGame.Server.Player.DecorationsOwned[LILY] == owned + 1, 300 ) );
		Assert.Equal( essence - price, _data.EssenceCurrency );
		Assert.Equal( serverEssence - price, TestGame.Server.Player.Essence );
		Assert.Contains( lily, _data.ZenPondDecorationPlacements );
		Assert.False( ZenPondTouchHandlerClass.IsEditing );

		// The lily is moved by (-150, -90) from where the buy placed it.
		Vector2 from = new Vector2( lily.x, lily.y ), to = from + new Vector2( -150f, -90f );
		// A tap (down then up) on the decoration selects it for editing before the drag.
		Touch( from, true );
		Touch( from, false );
		Assert.Same( lily, ZenPondClass.Obj.SelectedDecorationData );
		Drag( from, to );
		Click( "_confirmButton" );
		Assert.False( ZenPondTouchHandlerClass.IsEditing );
		Assert.InRange( Vector2.Distance( to, new Vector2( lily.x, lily.y ) ), 0f, 1f );	// kept in whole units
		Vector2 moved = new Vector2( lily.x, lily.y );
		// Leaving the pond is what saves. The count check at 137 shows that no placement was
		// dropped or duplicated on the server.
		Click( "_backButton" );
		Assert.True( TestGame.RunUntilServer( () => SavedAt( moved ), 300 ) );
		Assert.Equal( _data.ZenPondDecorationPlacements.Count, Saved().Count );

		// A friend added on the friends screen is ranked there; its row visits the friend's pond.
		ScreenFriendsClass friends = GameController.Obj.GetScreen<ScreenFriendsClass>();
		_nav.Push( typeof( ScreenFriendsClass ) );
		GameFriendsClass.AddFriend( "zenpondfriend" );
		Assert.True( TestGame.RunUntilServer( () => AlertManager.Alerts.Exists( a => a.Title == "Success!" ), 300 ) );
		AlertManager.Alerts.Find( a => a.Title == "Success!" ).PressButton( "Ok" );
		ListItemRanking row = null;
		// The row is matched by its ranking data's Uid, not by the name passed to AddFriend.
		Assert.True( TestGame.RunUntilServer( () => ( row = friends.GetComponentsInChildren<ListItemRanking>().FirstOrDefault( r => ( (ListItemDataRankingClass)r.Data ).Uid == "fzenpondfriend" ) ) != null, 300 ) );
		// The row's visit button is private, so it is read by reflection.
		UiTests.Tap( (UnityEngine.UI.Button)Program.Field( row, "_actionButton" ) );
		Assert.True( TestGame.RunUntilServer( () => _nav.activeScreen == _screen && !_nav.IsInTransition, 300 ) );
		// In a friend's pond the player's moved lily is absent and the currency box is hidden.
		Assert.False( ScreenZenPondClass.IsInUserPond );
		Assert.Null( ZenPondDecorationManagerClass.GetNearestDecorationFromPosition( moved ) );
		Assert.False( _screen.CurrencyBox.gameObject.activeSelf );
	}

	[Fact]
	public void MyPondUnlocksWithEnoughEssenceGivingTheFirstDecorationPlacedAndSaved()
	{
		int first = GameClass.Obj.FirstFreeDecoTid;
		// The first free decoration is removed on both sides so the unlock can grant it again.
		_data.DecorationsOwned.Remove( first );	// not yet claimed
		TestGame.Server.Player.DecorationsOwned.Remove( first );
		PopupUnlockMyPond popup = GameController.Obj.GetPopup<PopupUnlockMyPond>();
		// One below the threshold must refuse the unlock. The increment at 165 brings essence to
		// exactly the threshold, which must allow it.
		_data.EssenceCurrency = GameClass.Obj.NumEssencesToUnlockMyPond - 1;
		Assert.False( GameClass.Obj.IsZenPondAccessible );
		Assert.False( popup.TrySetupForUnlockMyPond() );

		_data.EssenceCurrency++;
		Assert.True( GameClass.Obj.IsZenPondReadyToUnlock );
		Assert.True( popup.TrySetupForUnlockMyPond() );
		_nav.Push( typeof( PopupUnlockMyPond ) );
		Engine.Frames( 20 );
		Click( "_continueButton", popup );
		// Waits for both the server's ownership and the saved pond, since the unlock grants the
		// decoration and places it.
		Assert.True( TestGame.RunUntilServer( () => TestGame.Server.Player.DecorationsOwned.ContainsKey( first ) && Saved().Any( d => d.tid == first ), 300 ) );
		Assert.Same( _screen, _nav.activeScreen );
		Assert.Equal( first, ZenPondClass.Obj.SelectedDecorationData.tid );
		Assert.Contains( ZenPondClass.Obj.SelectedDecorationData, _data.ZenPondDecorationPlacements );
		// With essence at zero the pond stays accessible, so access no longer depends on essence
		// once it is unlocked.
		_data.EssenceCurrency = 0;
		Assert.True( GameClass.Obj.IsZenPondAccessible );
		Assert.False( GameClass.Obj.IsZenPondReadyToUnlock );
	}

	[Fact]
	public void DecorationNotOwnedIsAPreviewWithItsDoublingPriceThatTooLittleEssenceCannotBuy()
	{
		int owned;
		bool had = _data.DecorationsOwned.TryGetValue( LILY, out owned );
		// The price doubles with each one owned, up to the item data's cap: 0 owned gives 5, and 2
		// owned give 20.
		int price = Math.Min( 5 << owned, GameClass.Obj.ItemData["MaxDecoEssencePrice"].AsInt );
		// One essence short, hence the "1 more" in the message at 193.
		_data.EssenceCurrency = price - 1;
		EnterMyPond( LILY );
		ZenPondDecorationDataClass preview = ZenPondClass.Obj.SelectedDecorationData;
		Assert.Equal( price.ToString(), ( (UnityEngine.UI.Text)Program.Field( _screen, "_priceText" ) ).text );
		Assert.False( ( (RipplingButtonClass)Program.Field( _screen, "_confirmButton" ) ).gameObject.activeSelf );
		Click( "_buyButton" );
		AlertManager.Alerts.Last().PressButton( "Yes" );
		Assert.Contains( "You need 1 more essence", AlertManager.Alerts.Last().Message );
		AlertManager.Alerts.Last().PressButton( "No" );
		Assert.Equal( price - 1, _data.EssenceCurrency );
		Assert.DoesNotContain( preview, _data.ZenPondDecorationPlacements );
		Assert.Same( preview, ZenPondClass.Obj.SelectedDecorationData );

		// The shown decoration is captured before cancelling so the test can check that it was
		// hidden.
		ZenPondDecorationClass shown = ( (ZenPondTouchHandlerClass)Program.Field( ZenPondClass.Obj, "_touchHandler" ) ).CurrentDecoration;
		Click( "_cancelButton" );
		Assert.False( ZenPondTouchHandlerClass.IsEditing );
		Assert.False( shown.gameObject.activeSelf );

		// A player who owns many: the doubling stays at the cap and does not wrap round to a free price.
		_data.DecorationsOwned[LILY] = 40;
		try
		{
			Assert.Equal( GameClass.Obj.ItemData["MaxDecoEssencePrice"].AsInt, ZenPondDecorationManagerClass.GetEssencePriceAsInt( LILY ) );
		}
		finally
		{
			// Puts the owned count back exactly, removing the key if there was none.
			if( had )
				_data.DecorationsOwned[LILY] = owned;
			else
				_data.DecorationsOwned.Remove( LILY );
		}
	}

	[Fact]
	public void EditOfAPlacedDecorationIsDiscardedOrItIsRemovedAndTheKoiMakeWayWhileEditing()
	{
		// Owning one in storage places it without buying, so the buy button is hidden.
		_data.IncrementDecorationOwned( LILY );	// a lily in storage (a reward)
		EnterMyPond( LILY );
		ZenPondDecorationDataClass lily = ZenPondClass.Obj.SelectedDecorationData;
		Assert.False( ( (RipplingButtonClass)Program.Field( _screen, "_buyButton" ) ).gameObject.activeSelf );
		// The first koi is checked before and after confirming to see whether it wanders in view.
		ZenPondFishClass koi = ( (List<ZenPondFishClass>)Program.Field( ZenPondClass.Obj, "_fishList" ) )[0];
		Assert.False( (bool)Program.Field( koi, "_fishWanderInView" ) );
		Click( "_confirmButton" );
		Assert.Contains( lily, _data.ZenPondDecorationPlacements );
		Assert.True( (bool)Program.Field( koi, "_fishWanderInView" ) );

		Vector2 at = new Vector2( lily.x, lily.y );
		Touch( at, true );
		Touch( at, false );
		// The lily is moved by (80, 40) within this edit.
		Vector2 centre = at + new Vector2( 80f, 40f );
		Drag( at, centre );
		Assert.InRange( Vector2.Distance( centre, new Vector2( lily.x, lily.y ) ), 0f, 1f );	// kept in whole units
		// The rotation knob's world position comes from the touch handler's private editing tool.
		Vector2 knob = ( (DecorationEditingToolClass)Program.Field( Program.Field( ZenPondClass.Obj, "_touchHandler" ), "_editingTool" ) ).RotationKnobPosition;
		centre = new Vector2( lily.x, lily.y );
		// The drag target lies straight above the centre at 0.6 of the knob's distance. The test
		// expects 90 degrees and a scale below 1.
		Drag( knob, centre + new Vector2( 0f, ( knob - centre ).magnitude * 0.6f ) );	// a quarter turn, a little smaller
		Assert.Equal( 90f, lily.rotationInDegrees, 1 );
		Assert.True( lily.scale < 1f );
		Input.PressKey( KeyCode.Escape );	// while editing, the device's back button cancels the edit
		Engine.Frames( 2 );
		Assert.Same( _screen, _nav.activeScreen );
		Assert.False( ZenPondTouchHandlerClass.IsEditing );
		// Cancelling reverts the move as well as the rotation and scale, back to the confirmed
		// position.
		Assert.Equal( at, new Vector2( lily.x, lily.y ) );
		Assert.Equal( 0f, lily.rotationInDegrees, 1 );
		Assert.Equal( 1f, lily.scale, 2 );

		Click( "_backButton" );
		// Leaving saves the lily at its unmoved position.
		Assert.True( TestGame.RunUntilServer( () => SavedAt( at ), 300 ) );

		// Entered with no decoration chosen, so a tap selects the placed lily.
		EnterMyPond( null );
		Touch( at, true );
		Touch( at, false );
		Click( "_removeDecorationButton" );
		Assert.DoesNotContain( lily, _data.ZenPondDecorationPlacements );
		// Removing the lily returns it to storage rather than losing it.
		Assert.True( _data.HasMoreDecorationOfType( LILY ) );
		Click( "_backButton" );
		Assert.True( TestGame.RunUntilServer( () => !SavedAt( at ), 300 ) );
		// Takes back, on the client only, the lily given at 222.
		_data.DecorationsOwned[LILY]--;
	}
}
