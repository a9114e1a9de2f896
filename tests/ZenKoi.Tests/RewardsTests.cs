// The day's reward and the video-ad reward; egg-ready local notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection( "Played game" )]
public class RewardsTests : IDisposable
{
	private readonly AlertClass[] _alerts;
	private readonly GameDataClass _data;
	private readonly List<EggDataClass> _eggs;

	public RewardsTests()
	{
		ShopTests.PlayPastIntro();
		// The alerts present now are kept, so Dispose destroys only those the tests add.
		_alerts = AlertManager.Alerts.ToArray();
		_data = GameClass.Obj.GameData;
		_eggs = _data.EggList.ToList();
		// The list is emptied, so only the tests' own eggs schedule notifications.
		_data.EggList.Clear();
	}

	public void Dispose()
	{
		// Ads are filled again for the tests that follow.
		AdRequest.Unfilled = false;
		// Iterated over a copy, since DeleteEgg removes from the list being walked.
		foreach( EggDataClass egg in _data.EggList.ToArray() )
			_data.DeleteEgg( egg.Egid );
		foreach( EggDataClass egg in _eggs )
			_data.AddEggToList( egg );
		foreach( AlertClass alert in AlertManager.Alerts.ToArray() )
			if( Array.IndexOf( _alerts, alert ) < 0 )
				alert.Destroy();
		ScreenNavigator nav = GameController.Obj.screenNavigator;
		nav.CloseAllPopupsImmediate();
		// Popups closed and the stack rebuilt with the menu under the pond, then two frames for it
		// to settle.
		nav.ResetStackToScreen( typeof( ScreenPondClass ) );
		nav.RewriteStack( typeof( ScreenMainMenuClass ), typeof( ScreenPondClass ) );
		Engine.Frames( 2 );
	}

	[Fact]
	public void TheDaysRewardShowsAndClaimingItAddsNoMore()
	{
		// The day's first start answers with its reward (the pearls it holds already have it); the game shows it.
		string[] login = _data.DailyRewards;
		// login[3] indexes the day's entry in the pond data's dailyLogin table.
		Assert.Equal( "pearls", (string)GameClass.Obj.PondData["dailyLogin"][int.Parse( login[3] )]["prize"] );
		PopupDailyRewardsClass daily = GameController.Obj.GetPopup<PopupDailyRewardsClass>();
		PopupClaimRewardsClass claimed = GameController.Obj.GetPopup<PopupClaimRewardsClass>();
		PulsingButtonClass claim = (PulsingButtonClass)Program.Field( daily, "_claimButton" ), next = (PulsingButtonClass)Program.Field( claimed, "_continueButton" );
		int pearls = _data.PremiumCurrency;
		daily.Show();
		Assert.True( TestGame.RunUntil( () => daily.isActiveAndEnabled && !GameController.Obj.screenNavigator.IsInTransition, 60 ) );
		Assert.Equal( "5 Pearls", Text( daily, "_todaysRewardLabel" ) );
		Assert.Equal( login[6] + "/" + login[7], Text( daily, "_weeklyDaysLeftText" ) );

		// Claimed: the reward and the pearls held show, and no more are added.
		UiTests.Tap( claim );
		Assert.True( TestGame.RunUntil( () => claimed.isActiveAndEnabled && !daily.isActiveAndEnabled, 60 ) );
		Assert.Equal( "5 Pearls", Text( claimed, "_todaysRewardText" ) );
		// The count shown equals the pearls held before claiming: the day's reward was already
		// added at start.
		Assert.Equal( "Current Pearls: " + pearls, Text( claimed, "_todaysRewardCountText" ) );
		UiTests.Tap( next );
		Assert.True( TestGame.RunUntil( () => !claimed.isActiveAndEnabled, 60 ) );
		Assert.Equal( pearls, _data.PremiumCurrency );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void AVideoWatchedFromTheStoreGivesItsPearlsOnBothSidesAndWithNoAdFilledTheStoreWaitsForAVideo()
	{
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		int serverPearls = server.Pearls, views = server.RewardedAdViews;
		AdsManager.Obj.ForceLoadRewardVideo();	// as the game asks each interval; the ad network fills it
		Assert.True( AdsManager.Obj.RewardVideoAvailable() );

		// The pearls store's video item: the video opens, plays to its end and closes; the game gives its pearls, thanks the
		// player and claims them on its next tick.
		ListItemPearlsClass video = ShopTests.OpenPearlsStore().First( i => (bool)Program.Field( i, "_isRewardVideoItem" ) );
		int pearls = _data.PremiumCurrency;
		UiTests.Tap( video.GetComponent<RipplingButtonClass>() );
		PopupVideoAdWatchedClass thanks = GameController.Obj.GetPopup<PopupVideoAdWatchedClass>();
		Assert.True( TestGame.RunUntil( () => thanks.isActiveAndEnabled && !GameController.Obj.screenNavigator.IsInTransition, 60 ) );
		Assert.Equal( "Thank you for watching a video.\nYou have earned 2 pearls.", Text( thanks, "_title" ) );
		Assert.Equal( pearls + 2, _data.PremiumCurrency );
		Assert.Equal( "Waiting for video", Text( video, "_longPriceOrVideoStatusText" ) );
		UiTests.Tap( (Component)Program.Field( thanks, "_noButton" ) );	// no other video later
		// Called directly, so the claim goes now instead of waiting for the timer.
		GameClass.Obj.CommunicationsTickHandler();	// the game's next tick, as its timer sends it
		Assert.True( TestGame.RunUntilServer( () => !thanks.isActiveAndEnabled && server.RewardedAdViews == views + 1, 600 ) );
		Assert.Equal( serverPearls + 2, server.Pearls );
		Assert.False( _data.WantToWatchAnotherVideoAd );
		// Reset for the rest of the test; the thanks popup's no button cleared it.
		_data.WantToWatchAnotherVideoAd = true;

		// With no ad filled, the next video never loads: the item says it waits for one and cannot be tapped; none shows.
		AdRequest.Unfilled = true;
		AdsManager.Obj.ForceLoadRewardVideo();
		Engine.Frames( 2 );
		Assert.False( AdsManager.Obj.RewardVideoAvailable() );
		Assert.False( AdsManager.DidVideoAdsFailPotentiallyCuzOfPermissions );
		Assert.Null( PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelIncentivisedAdsClass ) ) );
		Assert.Equal( "Waiting for video", Text( video, "_longPriceOrVideoStatusText" ) );
		Assert.False( video.GetComponent<RipplingButtonClass>().interactable );
		Assert.False( AdsManager.Obj.TryShowRewardVideo() );	// as the pond's "Earn pearls" panel asks
		Engine.Frames( 30 );
		Assert.Equal( pearls + 2, _data.PremiumCurrency );
		Assert.Equal( views + 1, server.RewardedAdViews );
		Assert.False( thanks.isActiveAndEnabled );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void AnEggAddedToTheListIsNotifiedWhenItIsReadyToHatch()
	{
		EggDataClass egg = NewEgg( 9001, 0 );
		_data.AddEggToList( egg );	// as the new egg popup's "Add to Egg list" does
		AndroidNotificationConfiguration notification = Assert.Single( EtceteraAndroid.ScheduledNotifications );
		// A second may tick between adding the egg and reading the time left.
		Assert.InRange( notification.secondsFromNow, egg.ClientSecondsRemainingUntilHatch, egg.ClientSecondsRemainingUntilHatch + 1 );
		Assert.Equal( "Zen Koi 2", notification.title );
		Assert.Equal( "All your eggs are ready to hatch!", notification.subtitle );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void TwoEggsAreNotifiedAtTheFirstAndTheLastAReadyEggIsRemindedNextDayAndNoEggIsNot()
	{
		_data.AddEggToList( NewEgg( 9002, 0 ) );
		_data.AddEggToList( NewEgg( 9003, 600 ) );
		List<AndroidNotificationConfiguration> notifications = EtceteraAndroid.ScheduledNotifications;
		Assert.Equal( new[] { "Your Koi egg is about to hatch!", "All your eggs are ready to hatch!" }, notifications.Select( n => n.subtitle ) );
		// The two eggs were laid 600 s apart, and so are their notifications.
		Assert.Equal( 600, notifications[1].secondsFromNow - notifications[0].secondsFromNow );
		Assert.Equal( new[] { 1, 2 }, notifications.Select( n => n.requestCode ) );

		_data.DeleteEgg( 9002 );
		_data.DeleteEgg( 9003 );
		// The scheduled list is the same object, emptied when the eggs are deleted.
		Assert.Empty( notifications );

		_data.AddEggToList( NewEgg( 9004, 7200 ) );
		// 86400 - 7200 = 85800: the reminder falls one day after the egg was laid.
		Assert.Equal( 85800, Assert.Single( notifications ).secondsFromNow );
	}

	private static string Text( Component inOwner, string inField )
	{
		return ( (Text)Program.Field( inOwner, inField ) ).text;
	}

	// An egg of the player's koi and a partner, laid so many seconds ago.
	private EggDataClass NewEgg( int inEgid, int inSecondsAgo )
	{
		// The laying time is the server's time now less the given seconds.
		return new EggDataClass( inEgid, _data.FishList[0], GeneticsClass.MakeFirstParent( -2, 0 ), GameClass.Obj.ServerTimeNow - inSecondsAgo );
	}
}
