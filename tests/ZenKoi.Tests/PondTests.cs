using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// Job 2 (play the pond: steer the koi, chase and eat prey, grow and level up) and the main scene the pond jobs share.
public static class PondScene
{
	public static GameObject Root;

	// The main scene as Unity would load it (GameController, the screen canvases with the pond screen and the popups
	// the pond opens, the pond with its holders, the prefabs): its GameController starts the game with the server's
	// data, and the new player's IAP notice is answered.
	public static void Open()
	{
		if( Root != null )
			return;
		TestGame.Boot();
		Root = new GameObject( "MainScene" );
		SceneManager.MoveGameObjectToScene( Root, SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ) );
		Root.SetActive( false );
		GameController controller = Make<GameController>( Root, "GameController" );
		controller.ScreenCanvas = Make<Canvas>( Root, "ScreenCanvas", 0, typeof( ScreenNavigator ) );
		controller.PopupCanvas = Make<Canvas>( Root, "PopupCanvas" );
		Program.SetField( controller.ScreenCanvas.GetComponent<ScreenNavigator>(), "_canvases", new[] { controller.ScreenCanvas, controller.PopupCanvas } );
		GameObject screens = controller.ScreenCanvas.gameObject;
		GameObject pondScreen = Make<ScreenPondClass>( screens, "Screen_Pond" ).gameObject;
		Make<Image>( Make<FullScreenCircularGaugeClass>( pondScreen, "Gauge" ).gameObject, "Fill" );
		Make<InfoPanelControllerClass>( pondScreen, "InfoPanels", 2, typeof( Button ) );
		GameObject header = Make<ScreenPondHeaderClass>( pondScreen, "Header" ).gameObject;
		GameObject level = Make<LevelGaugeClass>( header, "LevelGauge" ).gameObject;
		Make<Gauge>( level, "Gauge", 0, typeof( Image ) );
		Make<Text>( level, "LevelNumber" );
		Make<HeaderPreyHintClass>( header, "PreyHint" );
		HeaderDragonPointsClass points = Make<HeaderDragonPointsClass>( header, "DragonPoints", 0, typeof( Button ) );
		Program.SetField( points, "_label", Make<Text>( points.gameObject, "Label" ) );
		Program.SetField( points, "_tooltipText", Make<Text>( Child( points.gameObject, "Tooltip" ), "Text" ) );
		Make<TextRiser>( pondScreen, "TextRiser", 0, typeof( Text ) );
		Make<GemCraftingButtonControllerClass>( pondScreen, "GemButton", 0, typeof( Image ), typeof( Button ) );
		Child( pondScreen, "DamageFrame", typeof( Image ), typeof( DamageFrameClass ) );
		Make<ScreenMainMenuClass>( screens, "Screen_MainMenu", 0 );
		Make<PopupVideoAdWatchedClass>( controller.PopupCanvas.gameObject, "Popup_VideoAdWatched", 0 );
		PopupLevelUnlockClass crafting = Make<PopupLevelUnlockClass>( controller.PopupCanvas.gameObject, "Popup_LevelUnlock", 1 );
		for( int i = 0; i < 4; ++i )
		{
			CraftPanelClass row = Make<CraftPanelClass>( crafting.gameObject, "Row" + i );
			Make<Text>( row.CraftButton.gameObject, "Label" );
			( (System.Collections.Generic.List<CraftPanelClass>)Program.Field( crafting, "_unlockEquationRowList" ) ).Add( row );
		}

		GameObject prefabs = Child( Root, "Prefabs" );
		prefabs.SetActive( false );
		GameObject koi = Koi( prefabs );
		PopupNewEggClass newEgg = Make<PopupNewEggClass>( controller.PopupCanvas.gameObject, "Popup_NewEgg", 3 );
		GameObject diagram = ( (PossibleOffspringsDiagramClass)Program.Field( newEgg, "_offspringsDiagram" ) ).gameObject;
		for( int i = 0; i < 10; ++i )
		{
			GameObject slot = Child( diagram, "Fish" + i );
			UnityEngine.Object.Instantiate( koi, slot.transform );
			Child( slot, "Tick", typeof( Image ) );
		}
		Program.SetField( Make<PrefabInstantiator>( Root, "PrefabInstantiator" ), "_prefabs", new[] {
			koi, Make<EggClass>( prefabs, "EggForScene" ).gameObject,
			Child( prefabs, "UiImage", typeof( Image ), typeof( EasyMonoBehaviour ) ),
			Child( prefabs, "UnlockPreyUI", typeof( Image ) ), Child( prefabs, "UnlockPortalUI", typeof( Image ) ),
			Child( Child( prefabs, "UnlockGemUI", typeof( Image ) ), "Symbol", typeof( Image ) ).transform.parent.gameObject,
			Animated( Child( prefabs, "YieldEgg", typeof( YieldEggAnimationClass ) ) ),
			Animated( Child( prefabs, "PreyDart", typeof( PreyDartClass ), typeof( SpriteRenderer ) ) ),
			Animated( Child( prefabs, "PreyJelly", typeof( PreyJellyClass ), typeof( SpriteRenderer ) ) ) } );

		PondClass pond = Make<PondClass>( Root, "Pond" );
		pond.GetComponentInChildren<PondBoundaryClass>( true ).gameObject.AddComponent<MeshRenderer>();
		Program.SetField( Make<ClickTapClass>( (GameObject)Program.Field( pond, "_clickTapHolder" ), "ClickTap" ), "_material", new Material( (Shader)null ) );
		Make<FloorTexturedClass>( pond.gameObject, "Floor" );
		for( int i = 0; i < 2; ++i )
			Make<DecorationPondSymbolClass>( (GameObject)Program.Field( pond, "_symbolHolder" ), "Portal" + i );
		Program.SetField( controller, "_pondObj", pond );
		foreach( ParticleSystem particles in Root.GetComponentsInChildren<ParticleSystem>( true ) )
			particles.gameObject.AddComponent<ParticleSystemRenderer>();
		foreach( Renderer renderer in Root.GetComponentsInChildren<Renderer>( true ) )
			renderer.sharedMaterial = new Material( (Shader)null );
		Root.SetActive( true );

		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count > 0, 600 ) );
		AlertManager.Alerts[0].PressButton( 0 );
		Assert.True( TestGame.RunUntil( () => PondClass.Obj.isInitialised, 60 ) );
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

	// A component on a new child object, its serialized fields filled as the scene's prefab holds them: objects by
	// children of their types (to the given depth), lists and arrays empty. The screen panels' optional header parts stay empty.
	public static T Make<T>( GameObject inParent, string inName, int inDepth = 2, params Type[] inBeside ) where T : Component
	{
		return (T)Make( typeof( T ), inParent, inName, inDepth, inBeside );
	}

	private static Component Make( Type inType, GameObject inParent, string inName, int inDepth, params Type[] inBeside )
	{
		GameObject go = Child( inParent, inName, inBeside );
		Component c = go.AddComponent( inType );
		for( Type t = inType; t.Assembly == typeof( PondClass ).Assembly && t != typeof( ScreenPanelBaseClass ); t = t.BaseType )
			foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
			{
				if( !( f.IsPublic || f.IsDefined( typeof( SerializeField ), false ) ) || f.GetValue( c ) != null )
					continue;
				bool shown = !f.IsDefined( typeof( HideInInspector ), false ) && inDepth > 0;
				if( f.FieldType.IsArray )
					f.SetValue( c, Array.CreateInstance( f.FieldType.GetElementType(), 0 ) );
				else if( f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof( System.Collections.Generic.List<> ) )
					f.SetValue( c, Activator.CreateInstance( f.FieldType ) );
				else if( shown && f.FieldType == typeof( GameObject ) )
					f.SetValue( c, Child( go, f.Name ) );
				else if( shown && typeof( Component ).IsAssignableFrom( f.FieldType ) && !f.FieldType.IsAbstract )
					f.SetValue( c, Make( f.FieldType, go, f.Name, inDepth - 1 ) );
			}
		return c;
	}

	private static GameObject Child( GameObject inParent, string inName, params Type[] inComponents )
	{
		GameObject go = new GameObject( inName, inComponents );
		go.transform.SetParent( inParent.transform );
		return go;
	}

	// A prefab that carries its animation clip.
	private static GameObject Animated( GameObject inPrefab )
	{
		inPrefab.AddComponent<AnimationAddOn>();
		inPrefab.AddComponent<Animation>().clip = new AnimationClip { name = inPrefab.name };
		return inPrefab;
	}

	// The koi prefab: its animation over a skinned mesh whose bones hold the eyes, fins and tail.
	private static GameObject Koi( GameObject inHolder )
	{
		GameObject koi = Child( inHolder, "Koi", typeof( FishAnimationClass ) );
		SkinnedMeshRenderer skin = Child( koi, "Skin", typeof( SkinnedMeshRenderer ) ).GetComponent<SkinnedMeshRenderer>();
		GameObject spine = Child( koi, "Spine" );
		Transform[] bones = new Transform[4];
		for( int i = 0; i < bones.Length; ++i )
		{
			bones[i] = Child( spine, "Bone" + i ).transform;
			bones[i].localPosition = new Vector3( -10f * i, 0f, 0f );
		}
		skin.bones = bones;
		Child( bones[0].gameObject, "EyeSpriteClosed", typeof( SpriteRenderer ) );
		Child( bones[0].gameObject, "EyeSpriteOpen", typeof( SpriteRenderer ) );
		Child( bones[1].gameObject, "FinSprite1", typeof( SpriteRenderer ), typeof( FishFinClass ) );
		Child( bones[1].gameObject, "FinSprite2", typeof( SpriteRenderer ), typeof( FishFinClass ) );
		Child( Child( Child( bones[3].gameObject, "TailHolder" ), "TailClass", typeof( SpriteRenderer ) ), "TailGlow", typeof( SpriteRenderer ) );
		return koi;
	}
}

public class PondTests
{
	private readonly ITestOutputHelper _out;
	public PondTests( ITestOutputHelper inOut ) { _out = inOut; }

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
		_out.WriteLine( "x " + koi.x + " " + koi.y + " " + dartAt + " " + jelly.x + " " + jellyAt + " " + Time.frameCount );
		Assert.InRange( Vector2.Distance( new Vector2( koi.x, koi.y ), dartAt ), 0f, 60f );
		Assert.NotEqual( jellyAt, new Vector2( jelly.x, jelly.y ) );
		Assert.Equal( 40, koi.Genetics.Xp );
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
