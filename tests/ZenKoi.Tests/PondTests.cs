using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Playing the pond (steer the koi, chase and eat prey, grow and level up), and the pond's state the pond jobs share.
public static class PondScene
{
	// The player's koi, the one in the pond, the eggs and the koi collection, put back when a test of the pond jobs is
	// done: the pond starts over with them.
	public class Kept : IDisposable
	{
		/// <summary>
		/// The lists are copied with ToArray, so later changes to the game's lists do not reach
		/// these copies.
		/// </summary>
		private readonly GeneticsClass[] _koi;
		private readonly GeneticsClass _current;
		private readonly EggDataClass[] _eggs;
		private readonly uint[] _collection;

		public Kept()
		{
			TestGame.Play();
			GameDataClass data = GameClass.Obj.GameData;
			_koi = data.FishList.ToArray();
			_current = data.CurrentPondFish;
			_eggs = data.EggList.ToArray();
			_collection = (uint[])data.FishCollection.Clone();
		}

		public void Dispose()
		{
			GameDataClass data = GameClass.Obj.GameData;
			data.FishList.Clear();
			data.FishList.AddRange( _koi );
			data.CurrentPondFish = _current;
			data.EggList.Clear();
			data.EggList.AddRange( _eggs );
			// The game's own collection array is refilled in place; the copy has its length, so
			// every element is written.
			_collection.CopyTo( data.FishCollection, 0 );
			// The finger is lifted, so a touch held when a test ends does not steer the restarted
			// koi.
			Input.SetMouseButton( 0, false );
			Start();
		}
	}

	// The player's koi are these, the first in the pond: the pond starts over with it as when a koi is chosen.
	public static void Enter( params GeneticsClass[] inKoi )
	{
		GameDataClass data = GameClass.Obj.GameData;
		data.FishList.Clear();
		data.FishList.AddRange( inKoi );
		// At least one koi must be given; an empty call throws here, after the koi list is already
		// cleared.
		data.CurrentPondFish = inKoi[0];
		Start();
	}

	// The pond screen on top of the main menu, as the game starts it: the pond starts over with the player's koi.
	public static void Start()
	{
		if( PondClass.Obj.PartnerFish != null )
			PondClass.Obj.RemovePartnerFish();
		GameController.Obj.screenNavigator.ResetStackToScreen( typeof( ScreenPondClass ) );
		// The main menu is put under the pond, so the stack matches the one the game starts with.
		GameController.Obj.screenNavigator.RewriteStack( typeof( ScreenMainMenuClass ), typeof( ScreenPondClass ) );
		// One frame lets the new screens take effect before a test reads the pond.
		Engine.Frame();
	}

	// The player's koi swims in the pond, past the first koi's intro (which holds the game's communications ticks).
	public static void KoiSwims()
	{
		if( PondClass.Obj.Fish == null )
		{
			// One xp takes the koi past the intro; the pond then starts over so the koi swims.
			GameClass.Obj.GameData.CurrentPondFish.GainXp( 1 );
			Start();
		}
	}

	// A koi as the server sends it (fid~skin~base~spot~speed~agility~boosts~intelligence~xp~100~gifts~updated~gems~ascended).
	public static GeneticsClass Koi( int inFid, int inSkin, int inBase, int inSpot, int inXp, string inGems = "1-0", int inSpeed = 1, int inAgility = 1 )
	{
		// For example, Koi( 2, 0, 1, 2, 30 ) gives
		// "2~0~1~2~1^10^1~1^10^1~0^0^0~1^10^1~30~100~0~0~1-0~0".
		return GeneticsClass.MakeFromString( inFid + "~" + inSkin + "~" + inBase + "~" + inSpot + "~" + inSpeed + "^10^" + inSpeed + "~" + inAgility + "^10^" + inAgility + "~0^0^0~1^10^1~" + inXp + "~100~0~0~" + inGems + "~0" );
	}

	// Touches the pond at a point of the world (or lifts the finger) for one frame.
	public static void Touch( float inX, float inY, bool inDown )
	{
		// Input reads screen positions, so the world point is mapped through the main camera.
		Input.mousePosition = Camera.main.WorldToScreenPoint( new Vector3( inX, inY, 0f ) );
		Input.SetMouseButton( 0, inDown );
		Engine.Frame();
	}
}

[Collection( "Played game" )]
public class PondTests : PondScene.Kept
{
	private static PreyBaseClass FirstPrey( int inType )
	{
		return PondClass.Obj.PreyManager.InUsePreys.Find( p => p.Type == inType && !p.IsDead );
	}

	[Fact]
	public void TappedPreyIsChasedAndEatenAndTheKoiLevelsUp()
	{
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 30 ) );
		PlayerFishClass koi = PondClass.Obj.Fish;
		Assert.True( TestGame.RunUntil( () => FirstPrey( 1 ) is PreyDartClass && FirstPrey( 2 ) is PreyJellyClass, 600 ) );
		PreyBaseClass dart = FirstPrey( 1 ), jelly = FirstPrey( 2 );
		// Both places are kept before the tap: the koi must end near the dart's first place, and
		// the jelly must have moved meanwhile.
		Vector2 dartAt = new Vector2( dart.x, dart.y ), jellyAt = new Vector2( jelly.x, jelly.y );

		PondScene.Touch( dart.x, dart.y, true );
		PondScene.Touch( dart.x, dart.y, false );
		Assert.True( TestGame.RunUntil( () => dart.IsDead, 900 ) );
		Assert.InRange( Vector2.Distance( new Vector2( koi.x, koi.y ), dartAt ), 0f, 60f );
		Assert.NotEqual( jellyAt, new Vector2( jelly.x, jelly.y ) );
		// The lower bound is 30 + 10 = 40; 163 is one below level 3's first xp of 164, so the koi
		// is still level 2.
		Assert.InRange( koi.Genetics.Xp, 40, 163 );	// the dart's 10 (and any prey it swam through on the way)
		Assert.Equal( 2, koi.Level );
		Assert.NotNull( PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelLevelUpClass ) ) );
	}

	[Fact]
	public void AKoiAtLevelTwoUnlocksItsAchievementFromTheServerWithItsReward()
	{
		GameDataClass data = GameClass.Obj.GameData;
		GameServer.GameServerPlayer server = TestGame.Server.Player;
		object flags = Program.Field( data, "_achievements" );
		string unlocked = server.Achievements;
		int pearls = data.PremiumCurrency, points = data.DragonPoints, serverPearls = server.Pearls, serverPoints = server.DragonPoints;
		// Empty flags on both sides, so the level 2 achievement can unlock again.
		Program.SetField( data, "_achievements", new lib.utils.FlagsClass() );
		server.Achievements = string.Empty;
		try
		{
			// 39 is level 2's first xp; the koi enters already at level 2.
			PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 39 ) );	// "Reach level 2": the server unlocks it at the koi's next tick
			Assert.True( TestGame.RunUntil( () => data.GetAchievementProgress( 0 ) == 1f, 2700 ) );
			Assert.Equal( "1", server.Achievements );
			Assert.Equal( new[] { pearls + 5, points + 5, serverPearls + 5, serverPoints + 5 }, new[] { data.PremiumCurrency, data.DragonPoints, server.Pearls, server.DragonPoints } );
			Assert.NotNull( UnityEngine.Object.FindObjectOfType<InfoPanelNewAchievementClass>() );
		}
		finally
		{
			Program.SetField( data, "_achievements", flags );
			server.Achievements = unlocked;
			data.PremiumCurrency = pearls;
			data.DragonPoints = points;
			server.Pearls = serverPearls;
			server.DragonPoints = serverPoints;
		}
	}

	[Fact]
	public void LevelFollowsTheXpCurveAndTheKoiGrowsUntilItIsAnAdult()
	{
		// firstXp[i] is the first xp of level i + 1; one xp less gives the level before, 0 for xp
		// -1.
		int[] firstXp = { 0, 39, 164, 442, 948 };
		for( int level = 1; level <= 5; ++level )
		{
			Assert.Equal( level, GeneticsClass.LevelFromXp( firstXp[level - 1] ) );
			Assert.Equal( level - 1, GeneticsClass.LevelFromXp( firstXp[level - 1] - 1 ) );
		}

		// 163 is level 2's last xp, so each gain below lands on a level's first xp.
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 163 ) );
		PlayerFishClass koi = PondClass.Obj.Fish;
		int levelsGained = 0, midLevels = 0;
		koi.Genetics.EVENT_LEVEL_GAINED += ( s, e ) => ++levelsGained;
		koi.Genetics.EVENT_MID_LEVEL_GAINED += ( s, e ) => ++midLevels;
		float[] lengths = new float[6];
		for( int level = 3; level <= 5; ++level )
		{
			koi.Genetics.GainXp( firstXp[level - 1] - koi.Genetics.Xp );
			lengths[level] = koi.VertebraeSpacing * 12f;
			Assert.Equal( level, koi.Level );
		}
		// 948 + 500 = 1448 still counts as level 5: three levels are gained in all.
		koi.Genetics.GainXp( 500 );
		Assert.Equal( 3, levelsGained );
		Assert.Equal( 1, midLevels );
		// Level 3 is 100 * ( 0.44 + 3 * 0.14 ) = 86 and level 4 is 100; at level 5 the length
		// stays at 100.
		Assert.Equal( 100f * ( 0.44f + 3 * 0.14f ), lengths[3], 3 );
		Assert.Equal( 100f * ( 0.44f + 4 * 0.14f ), lengths[4], 3 );
		Assert.Equal( lengths[4], lengths[5] );
		Assert.Equal( 5, koi.Genetics.UnspentAttributePoints );
		Assert.Contains( "adult", ScreenPondClass.Obj.TextRiser.GetComponent<Text>().text );
	}

	[Fact]
	public void PreyIsEatenOnlyAliveEdibleAndInTheMouthAndKeepsToItsSpeeds()
	{
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 0 ) );
		PlayerFishClass koi = PondClass.Obj.Fish;
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.PreyManager.InUsePreys.Count >= 10, 600 ) );
		foreach( PreyBaseClass prey in PondClass.Obj.PreyManager.InUsePreys )
		{
			// The dart (type 1) cruises near 1, other prey near 0.5, each within 10%.
			float normal = prey.Type == 1 ? 1f : 0.5f;
			Assert.InRange( prey.MaxSpeedNormal(), normal * 0.9f, normal * 1.1f );
			// The 0.001 is slack for float rounding; no speed may pass the largest of the three
			// caps.
			Assert.InRange( prey.Speed, 0f, Mathf.Max( prey.MaxSpeedNormal(), Mathf.Max( prey.MaxSpeedFast(), prey.MaxSpeedFastest() ) ) + 0.001f );
		}
		PreyBaseClass dart = FirstPrey( 1 );
		// The mouth reaches exactly 25 ahead: 25 is eaten, 25.5 is not.
		Assert.True( koi.CanEat( dart, new lib.utils.Vec2( 0f, 25f ) ) );
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 25.5f ) ) );
		PreyRawAttributesClass inedible = new PreyRawAttributesClass { edible = 0f };
		dart.Effects.AddEffect( inedible );
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 0f ) ) );
		// The effect is removed before Die, so only the death makes the next CanEat false.
		dart.Effects.RemoveEffect( inedible );
		dart.Die();
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 0f ) ) );
		Assert.DoesNotContain( dart, PondClass.Obj.PreyManager.InUsePreys );
	}

	[Fact]
	public void EveryKindOfPreyOfEachPortalLevelSpawnsMovesByItsOwnRulesAndIsEaten()
	{
		for( int level = 2; level <= 8; ++level )	// level 1's dart and jelly: above
		{
			// The gem string level + "-0" picks the portal level; speed and agility 10 let the koi
			// catch any prey.
			PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 30, level + "-0", 10, 10 ) );	// a fast, agile koi
			PlayerFishClass koi = PondClass.Obj.Fish;
			List<int> kinds = koi.Genetics.Gems.PreyIdList;	// the prey of the level's gem rows
			Assert.True( TestGame.RunUntil( () => kinds.TrueForAll( k => FirstPrey( k ) != null ), 600 ), "level " + level );
			foreach( int kind in kinds )
			{
				// one about 150 from the koi: not in its mouth at once, and soon reached
				PreyBaseClass prey = PondClass.Obj.PreyManager.InUsePreys.Where( p => p.Type == kind && !p.IsDead ).OrderBy( p => Mathf.Abs( Vector2.Distance( new Vector2( p.x, p.y ), new Vector2( koi.x, koi.y ) ) - 150f ) ).First();
				Assert.Equal( "Prey" + PreyManagerClass.PreyNameFromPreyID( kind ) + "Class", prey.GetType().Name );
				Vector2 at = new Vector2( prey.x, prey.y );
				Assert.True( TestGame.RunUntil( () => at != new Vector2( prey.x, prey.y ), 300 ), prey.GetType().Name + " does not move" );	// still a while, perhaps (teleporting)
				bool hid = false;	// inedible a while: puffed up, teleporting, withdrawn into its shell
				// At most 20 taps, each retargeted at where the prey has got to.
				for( int tap = 0; tap < 20 && !prey.IsDead && !hid; ++tap )	// the player taps it, again where it has got to
				{
					PondScene.Touch( prey.x, prey.y, true );
					PondScene.Touch( prey.x, prey.y, false );
					// The condition assigns hid, so a prey turning inedible ends the taps.
					TestGame.RunUntil( () => ( hid = !prey.Edible ) || prey.IsDead, 100 );
				}
				Assert.True( prey.IsDead || hid, prey.GetType().Name );	// eaten, unless its own rule kept it from the koi
			}
		}
	}

	[Fact]
	public void BoostsAddFivePointsWhileTheirSecondsLast()
	{
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 0 ) );
		PlayerFishClass koi = PondClass.Obj.Fish;
		float speed = koi.EffectiveMaxSpeed, turn = koi.EffectiveMaxTurnSpeed;
		koi.Boost( GeneticsClass.eSpeed, 2f );
		koi.Boost( GeneticsClass.eAgility, 1f );
		// Five of ten points: 0.5 * 75 = 37.5 more speed and 0.5 * 4.1 = 2.05 more turn speed.
		Assert.Equal( speed + 5f / 10f * 75f, koi.EffectiveMaxSpeed, 3 );
		Assert.Equal( turn + 5f / 10f * 4.1f, koi.EffectiveMaxTurnSpeed, 3 );
		Assert.True( koi.SpeedGlowing && koi.AgilityGlowing );
		// The one-second agility boost ends first while the two-second speed boost still runs.
		Assert.True( TestGame.RunUntil( () => !koi.AgilityGlowing, 45 ) );
		Assert.True( koi.SpeedGlowing );
		Assert.Equal( turn, koi.EffectiveMaxTurnSpeed, 3 );
		Assert.True( TestGame.RunUntil( () => !koi.SpeedGlowing, 45 ) );
		Assert.Equal( speed, koi.EffectiveMaxSpeed, 3 );
		Assert.Equal( 0u, koi.Genetics.GetBoostSeconds( GeneticsClass.eSpeed ) );
	}

	// Held far past the pond's edge, the touch does not take the koi out of the pond: at the edge it turns back.
	[Fact]
	public void TheKoiTurnsBackAtThePondsEdge()
	{
		PondScene.Enter( PondScene.Koi( 1, 0, 0, 2, 0 ) );
		ShopTests.PlayPastIntro();
		PlayerFishClass koi = PondClass.Obj.Fish;
		float limit = PondClass.Obj.WorldMoveLimit, farthest = 0f;
		// The loop ends once the koi passes limit + 100 (a failure) or after 600 frames.
		for( int frame = 0; frame < 600 && farthest < limit + 100f; ++frame )
		{
			PondScene.Touch( 2f * limit, 0f, true );
			farthest = Mathf.Max( farthest, new Vector2( koi.x, koi.y ).magnitude );
		}
		PondScene.Touch( 0f, 0f, false );
		Assert.InRange( farthest, limit, limit + 100f );
	}

	[Fact]
	public void TheFirstKoiSwimsToTheStartingSpeedBoostAFlowerShowsAndIsBoosted()
	{
		PondScene.Enter( PondScene.Koi( 1, 0, 0, 2, 0 ) );
		ShopTests.PlayPastIntro();
		PlayerFishClass koi = PondClass.Obj.Fish;
		// Pond time is counted in milliseconds: 30000 is 30 s.
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.GetCurrentTime() >= 30000, 900 ) );	// it comes once the pond has run 30 s
		FlowerTreasureClass flower = PondClass.Obj.GetHolder( PondClass.eHolder.Flower ).GetComponentsInChildren<FlowerTreasureClass>()[1];
		bool shown = false;
		for( int frame = 0; frame < 300 && !koi.SpeedGlowing; ++frame )
		{
			PondScene.Touch( flower.x, flower.y, true );
			shown |= PondClass.Obj.GetHolder( PondClass.eHolder.Treasure ).transform.Find( "SpeedEnergy" ) != null;
		}
		Assert.True( shown && koi.SpeedGlowing );
		// 29 or 30: a second may have passed since the boost began.
		Assert.InRange( koi.Genetics.GetBoostSeconds( GeneticsClass.eSpeed ), 29u, 30u );
		Assert.Contains( "OPEN_TREASURE|1^1^2^", GameClass.Obj.GameData.CurrentSession.toJSON() );
	}
}
