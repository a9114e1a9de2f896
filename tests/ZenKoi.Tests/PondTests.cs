using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 2 (play the pond: steer the koi, chase and eat prey, grow and level up), and the pond's parts the pond jobs share.
public static class PondScene
{
	private static bool _completed;

	// The played game, its main scene completed with the pond's parts that TestGame.Play does not build yet: the prey
	// and crafting prefabs, the pond's floor, portal symbols and level gauge's image, the crafting popup's rows, the egg
	// screens' offspring diagrams. The yield
	// egg animations (made at the start) get their clip; the main camera leaves the pond, which hides with its screen.
	// The prey pools the game fills at its start are filled again, and the pond is given the floor it looked for then.
	public static void Open()
	{
		TestGame.Play();
		if( _completed )
			return;
		_completed = true;
		GameObject koi = Array.Find( (GameObject[])Program.Field( PrefabInstantiator.Obj, "_prefabs" ), p => p.name == "Koi" );
		TestGame.Prefab<PreyDartClass>( "PreyDart" );
		TestGame.Prefab<PreyJellyClass>( "PreyJelly" );
		TestGame.Prefab<Image>( "UnlockPreyUI" );
		TestGame.Prefab<Image>( "UnlockPortalUI" );
		Child( TestGame.Prefab<Image>( "UnlockGemUI" ).gameObject, "Symbol", typeof( Image ) );

		foreach( string yield in new[] { "_eggToFishAnimation", "_portalOpenAnimation" } )
			( (YieldEggAnimationClass)typeof( PondClass ).GetField( yield, BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null ) ).GetComponent<Animation>().clip = new AnimationClip { name = "YieldEgg" };
		PondClass pond = PondClass.Obj;
		( (Camera)Program.Field( pond, "_mainSceneCamera" ) ).transform.SetParent( TestGame.Controller.transform );
		Program.SetField( pond, "_floorCircle", Child( pond.gameObject, "Floor", typeof( FloorTexturedClass ) ).GetComponent<FloorTexturedClass>() );
		for( int i = 0; i < 2; ++i )
			TestGame.Fill( Child( (GameObject)Program.Field( pond, "_symbolHolder" ), "Portal" + i, typeof( DecorationPondSymbolClass ) ).GetComponent<DecorationPondSymbolClass>() );
		DecoratorManagerClass.Obj.InitialisePools();
		foreach( Gauge gauge in ScreenPondClass.Obj.GetComponentsInChildren<Gauge>( true ) )
			if( gauge.GetComponent<Image>() == null )
				gauge.gameObject.AddComponent<Image>();
		typeof( PreyManagerClass ).GetField( "_preyPools", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, null );
		PreyManagerClass.InitialisePreyPools( pond );

		PopupLevelUnlockClass crafting = GameController.Obj.GetPopup<PopupLevelUnlockClass>();
		for( int i = 0; i < 4; ++i )
		{
			CraftPanelClass row = Child( crafting.gameObject, "Row" + i, typeof( CraftPanelClass ) ).GetComponent<CraftPanelClass>();
			row.Slot01 = Child( row.gameObject, "Slot01" );
			row.Slot02 = Child( row.gameObject, "Slot02" );
			row.Slot03 = Child( row.gameObject, "Slot03" );
			row.ImagePlus = Child( row.gameObject, "Plus" );
			row.ImageTick = Child( row.gameObject, "Tick" );
			row.Count01 = Child( row.gameObject, "Count01", typeof( Text ) ).GetComponent<Text>();
			row.Count02 = Child( row.gameObject, "Count02", typeof( Text ) ).GetComponent<Text>();
			row.Glowline = Child( row.gameObject, "Glowline", typeof( Image ) ).GetComponent<Image>();
			row.CraftButton = Child( row.gameObject, "CraftButton", typeof( PulsingButtonClass ) ).GetComponent<PulsingButtonClass>();
			Child( row.CraftButton.gameObject, "Label", typeof( Text ) );
			row.SlotImages = new System.Collections.Generic.List<GameObject>();
			( (System.Collections.Generic.List<CraftPanelClass>)Program.Field( crafting, "_unlockEquationRowList" ) ).Add( row );
		}

		foreach( ScreenPanelBaseClass screen in new ScreenPanelBaseClass[] { GameController.Obj.GetPopup<PopupNewEggClass>(), GameController.Obj.GetScreen<ScreenEggDetailsClass>() } )
		{
			PossibleOffspringsDiagramClass diagram = Child( screen.gameObject, "OffspringsDiagram", typeof( PossibleOffspringsDiagramClass ) ).GetComponent<PossibleOffspringsDiagramClass>();
			foreach( string label in new[] { "_parentsLabel", "_possibleOffspringsLabel", "_legendTickLabel" } )
				Program.SetField( diagram, label, Child( diagram.gameObject, label, typeof( Text ) ).GetComponent<Text>() );
			for( int i = 0; i < 10; ++i )
			{
				GameObject slot = Child( diagram.gameObject, i < 2 ? "Parent" + i : "Offspring" + i );
				if( i >= 2 )
					Child( slot, "Tick", typeof( Image ) );
				UnityEngine.Object.Instantiate( koi, slot.transform );
			}
			Program.SetField( screen, "_offspringsDiagram", diagram );
		}
	}

	// The player's koi, the one in the pond and the eggs, put back when a test of the pond jobs is done.
	public class Kept : IDisposable
	{
		private readonly GeneticsClass[] _koi;
		private readonly GeneticsClass _current;
		private readonly EggDataClass[] _eggs;

		public Kept()
		{
			Open();
			GameDataClass data = GameClass.Obj.GameData;
			_koi = data.FishList.ToArray();
			_current = data.CurrentPondFish;
			_eggs = data.EggList.ToArray();
		}

		public void Dispose()
		{
			GameDataClass data = GameClass.Obj.GameData;
			data.FishList.Clear();
			data.FishList.AddRange( _koi );
			data.CurrentPondFish = _current;
			data.EggList.Clear();
			data.EggList.AddRange( _eggs );
			Input.SetMouseButton( 0, false );
		}
	}

	// The player's koi are these, the first in the pond: the pond starts over with it as when a koi is chosen.
	public static void Enter( params GeneticsClass[] inKoi )
	{
		Open();
		GameDataClass data = GameClass.Obj.GameData;
		data.FishList.Clear();
		data.FishList.AddRange( inKoi );
		data.CurrentPondFish = inKoi[0];
		if( PondClass.Obj.PartnerFish != null )
			PondClass.Obj.RemovePartnerFish();
		ScreenPondClass.Obj.SetActive( false, ScreenPanelBaseClass.Mode.None );
		ScreenPondClass.Obj.SetActive( true, ScreenPanelBaseClass.Mode.None );
		Engine.Frame();
	}

	// A koi as the server sends it (fid~skin~base~spot~speed~agility~boosts~intelligence~xp~100~gifts~updated~gems~ascended).
	public static GeneticsClass Koi( int inFid, int inSkin, int inBase, int inSpot, int inXp, string inGems = "1-0" )
	{
		Open();
		return GeneticsClass.MakeFromString( inFid + "~" + inSkin + "~" + inBase + "~" + inSpot + "~1^10^1~1^10^1~0^0^0~1^10^1~" + inXp + "~100~0~0~" + inGems + "~0" );
	}

	// The server's answer to a communications tick, as the game handles it.
	public static void ServerAnswers( string inAnswer )
	{
		typeof( GameClass ).GetMethod( "CommunicationsTick_CompleteHandler", BindingFlags.Instance | BindingFlags.NonPublic )
			.Invoke( GameClass.Obj, new object[] { null, new ServerResponseEventArgs( null, new URLVariables( "result=ok&" + inAnswer ) ) } );
	}

	// Touches the pond at a point of the world (or lifts the finger) for one frame.
	public static void Touch( float inX, float inY, bool inDown )
	{
		Input.mousePosition = Camera.main.WorldToScreenPoint( new Vector3( inX, inY, 0f ) );
		Input.SetMouseButton( 0, inDown );
		Engine.Frame();
	}

	private static GameObject Child( GameObject inParent, string inName, params Type[] inComponents )
	{
		GameObject go = new GameObject( inName, inComponents );
		go.transform.SetParent( inParent.transform );
		return go;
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
		Vector2 dartAt = new Vector2( dart.x, dart.y ), jellyAt = new Vector2( jelly.x, jelly.y );

		PondScene.Touch( dart.x, dart.y, true );
		PondScene.Touch( dart.x, dart.y, false );
		Assert.True( TestGame.RunUntil( () => dart.IsDead, 900 ) );
		Assert.InRange( Vector2.Distance( new Vector2( koi.x, koi.y ), dartAt ), 0f, 60f );
		Assert.NotEqual( jellyAt, new Vector2( jelly.x, jelly.y ) );
		Assert.InRange( koi.Genetics.Xp, 40, 163 );	// the dart's 10 (and any prey it swam through on the way)
		Assert.Equal( 2, koi.Level );
		Assert.NotNull( PondClass.Obj.InfoPanelController.GetFirstInfoPanelOfType( typeof( InfoPanelLevelUpClass ) ) );
	}

	[Fact]
	public void LevelFollowsTheXpCurveAndTheKoiGrowsUntilItIsAnAdult()
	{
		int[] firstXp = { 0, 39, 164, 442, 948 };
		for( int level = 1; level <= 5; ++level )
		{
			Assert.Equal( level, GeneticsClass.LevelFromXp( firstXp[level - 1] ) );
			Assert.Equal( level - 1, GeneticsClass.LevelFromXp( firstXp[level - 1] - 1 ) );
		}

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
		koi.Genetics.GainXp( 500 );
		Assert.Equal( 3, levelsGained );
		Assert.Equal( 1, midLevels );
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
			float normal = prey.Type == 1 ? 1f : 0.5f;
			Assert.InRange( prey.MaxSpeedNormal(), normal * 0.9f, normal * 1.1f );
			Assert.InRange( prey.Speed, 0f, Mathf.Max( prey.MaxSpeedNormal(), Mathf.Max( prey.MaxSpeedFast(), prey.MaxSpeedFastest() ) ) + 0.001f );
		}
		PreyBaseClass dart = FirstPrey( 1 );
		Assert.True( koi.CanEat( dart, new lib.utils.Vec2( 0f, 25f ) ) );
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 25.5f ) ) );
		PreyRawAttributesClass inedible = new PreyRawAttributesClass { edible = 0f };
		dart.Effects.AddEffect( inedible );
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 0f ) ) );
		dart.Effects.RemoveEffect( inedible );
		dart.Die();
		Assert.False( koi.CanEat( dart, new lib.utils.Vec2( 0f, 0f ) ) );
		Assert.DoesNotContain( dart, PondClass.Obj.PreyManager.InUsePreys );
	}

	[Fact]
	public void BoostsAddFivePointsWhileTheirSecondsLast()
	{
		PondScene.Enter( PondScene.Koi( 2, 0, 1, 2, 0 ) );
		PlayerFishClass koi = PondClass.Obj.Fish;
		float speed = koi.EffectiveMaxSpeed, turn = koi.EffectiveMaxTurnSpeed;
		koi.Boost( GeneticsClass.eSpeed, 2f );
		koi.Boost( GeneticsClass.eAgility, 1f );
		Assert.Equal( speed + 5f / 10f * 75f, koi.EffectiveMaxSpeed, 3 );
		Assert.Equal( turn + 5f / 10f * 4.1f, koi.EffectiveMaxTurnSpeed, 3 );
		Assert.True( koi.SpeedGlowing && koi.AgilityGlowing );
		Assert.True( TestGame.RunUntil( () => !koi.AgilityGlowing, 45 ) );
		Assert.True( koi.SpeedGlowing );
		Assert.Equal( turn, koi.EffectiveMaxTurnSpeed, 3 );
		Assert.True( TestGame.RunUntil( () => !koi.SpeedGlowing, 45 ) );
		Assert.Equal( speed, koi.EffectiveMaxSpeed, 3 );
		Assert.Equal( 0u, koi.Genetics.GetBoostSeconds( GeneticsClass.eSpeed ) );
	}
}
