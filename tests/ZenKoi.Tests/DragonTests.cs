using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Anima2D;
using SimpleJSON;
using lib.utils;
using Xunit;

// Jobs 6 and 7: a koi's dragon is awakened into the dragon realm, gathers essences that light a constellation and
// the results popup banks them; dragon and koi collections and achievements list their state and give their rewards.
// They build the screens and the one dragon realm they use (the realm feeds static essence pools and constellation
// handlers once), and run before the played game's collection.
public class DragonTests : IDisposable
{
	private static DragonPondClass _realm;
	private static GameController _controller;
	private static ScreenNavigator _navigator;
	private static GameObject _prefabs;
	private readonly GameController _previousController;
	private readonly GameObject[] _knownPrefabs;
	private readonly AlertClass[] _alerts = AlertManager.Alerts.ToArray();

	public DragonTests()
	{
		Player();
		Scene();
		_previousController = GameController.Obj;
		GameController.Obj = _controller;
		_knownPrefabs = (GameObject[])Program.Field( PrefabInstantiator.Obj, "_prefabs" );
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", _knownPrefabs.Concat( _prefabs.transform.Cast<Transform>().Select( t => t.gameObject ) ).ToArray() );
		_navigator.gameObject.SetActive( true );
		_navigator.Initialise();
		_navigator.ResetStackToScreen( typeof( ScreenPanelBaseClass ) );
	}

	// The navigator's screens are static: the next scene's navigator finds its own.
	public void Dispose()
	{
		Engine.Exceptions.Clear();
		Input.SetMouseButton( 0, false );
		foreach( AlertClass alert in AlertManager.Alerts.Except( _alerts ).ToArray() )
			alert.Destroy();
		_navigator.ResetStackToScreen( typeof( ScreenPanelBaseClass ) );
		_navigator.gameObject.SetActive( false );
		typeof( ScreenNavigator ).GetField( "_screenLookup", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, null );
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", _knownPrefabs );
		GameController.Obj = _previousController;
	}

	// The player's data reaches GameDataClass when the main scene's GameController runs (TestGame.Play(), whose tests
	// run last): here the server's start data is fetched and loaded by the game's own code, as LoadPendingData loads
	// it, but left pending for the main scene's start.
	private static GameDataClass Player()
	{
		TestGame.Boot();
		GameDataClass data = GameClass.Obj.GameData;
		if( data.DragonCollection == null )
		{
			Assert.True( TestGame.RunUntil( () => { GameClass.Obj.ServerPhp.FrameUpdate(); return data.HasPendingData; }, 600 ) );
			data.Load( (URLVariables)Program.Field( data, "_pendingData" ) );
		}
		return data;
	}

	private static T WithMaterial<T>( T inRenderer ) where T : Renderer
	{
		inRenderer.sharedMaterial = new Material( Shader.Find( "Standard" ) );
		return inRenderer;
	}

	// The short-lived particles of an essence's trail or hint.
	private static GameObject Particles( GameObject inPrefab )
	{
		ParticleSystem.MainModule main = inPrefab.AddComponent<ParticleSystem>().main;
		main.startLifetime = 0.3f;
		return inPrefab;
	}

	// A chain of Anima2D bones under a sprite mesh, each one inLength along its parent.
	private static SpriteMeshInstance Part( GameObject inParts, int inBones )
	{
		SpriteMeshInstance part = Program.Child<SpriteMeshInstance>( inParts, "Part" );
		part.sharedMaterial = new Material( Shader.Find( "Standard" ) );
		GameObject parent = part.gameObject;
		for( int i = 0; i < inBones; ++i )
		{
			Bone2D bone = Program.Child<Bone2D>( parent, "Bone" + i );
			bone.length = 20f;
			bone.transform.localPosition = i == 0 ? Vector3.zero : new Vector3( 20f, 0f, 0f );
			part.bones.Add( bone );
			parent = bone.gameObject;
		}
		return part;
	}

	// The dragon prefab: rig (arms, whiskers, body, horns, eyes), trail and glow, as DragonAnimationClass reads them.
	private static GameObject DragonPrefab( GameObject inPrefabs )
	{
		GameObject dragon = Program.Child<PlayerDragonClass>( inPrefabs, "PlayerDragon" ).gameObject;
		DragonAnimationClass animation = dragon.AddComponent<DragonAnimationClass>();
		dragon.AddComponent<Animator>();
		GameObject parts = Program.Child<Transform>( Program.Child<Transform>( dragon, "Rig" ).gameObject, "Parts" ).gameObject;
		foreach( int bones in new[] { 1, 1, 1, 1, 4, 4, 8, 0, 0, 1 } )
			Part( parts, bones );
		Program.SetField( animation, "_trailRenderer", Program.Child<TrailRenderer>( dragon, "Trail" ) );
		Program.SetField( animation, "_trailParticleSystem", Program.Child<ParticleSystem>( dragon, "TrailParticles" ) );
		return dragon;
	}

	// The dragon realm as the main scene holds it: holders, camera, space effects and the prefabs it spawns from.
	private static DragonPondClass Realm()
	{
		if( _realm != null )
			return _realm;
		GameObject root = new GameObject( "DragonPond" );
		root.SetActive( false );
		GameObject prefabs = Program.Child<Transform>( root, "Prefabs" ).gameObject;
		DragonPondClass realm = root.AddComponent<DragonPondClass>();
		foreach( string holder in new[] { "_playerDragonHolder", "_essenceHolder", "_constellationHolder", "_interstellarLineHolder", "_hintHolder", "_essenceTrailHolder" } )
			Program.SetField( realm, holder, Program.Child<Transform>( root, holder ).gameObject );
		Camera camera = Program.Child<Camera>( root, "Camera" );
		camera.orthographicSize = 380f;
		camera.aspect = 570f / 760f;
		Program.SetField( realm, "_dragonPondCamera", camera );
		ClickTapClass clickTap = Program.Child<ClickTapClass>( root, "ClickTap" );
		Program.SetField( clickTap, "_material", new Material( Shader.Find( "Sprites/Default" ) ) );
		Program.SetField( realm, "_dragonClickTap", clickTap );
		DragonPondBoundaryClass boundary = Program.Child<DragonPondBoundaryClass>( root, "Boundary" );
		WithMaterial( boundary.gameObject.AddComponent<MeshRenderer>() );
		Program.SetField( realm, "_pondBoundary", boundary );
		foreach( Type type in new[] { typeof( SpaceGradient ), typeof( SpaceDistortionField ) } )
		{
			GameObject space = new GameObject( type.Name, typeof( MeshFilter ) );
			space.transform.SetParent( root.transform );
			WithMaterial( space.AddComponent<MeshRenderer>() );
			Program.SetField( realm, type == typeof( SpaceGradient ) ? "_spaceGradient" : "_distortionField", space.AddComponent( type ) );
		}
		SpaceDistortionEffect effect = Program.Child<Camera>( root, "SpaceCamera" ).gameObject.AddComponent<SpaceDistortionEffect>();
		Program.SetField( effect, "_dragonPondCam", camera );
		Program.SetField( effect, "_distortionCam", Program.Child<Camera>( root, "DistortionCamera" ) );
		Program.SetField( effect, "_spaceDistortionMat", new Material( Shader.Find( "SpaceDistortion" ) ) );
		Program.SetField( realm, "_distortionEffect", effect );
		ParticleSystem stars = Program.Child<ParticleSystem>( root, "Stars" );
		WithMaterial( stars.gameObject.AddComponent<ParticleSystemRenderer>() );
		Program.SetField( realm, "_starsHolder", stars.gameObject );

		Program.SetField( realm, "_playerDragonPrefab", DragonPrefab( prefabs ) );
		Essence essence = Program.Child<Essence>( prefabs, "Essence" );
		essence.gameObject.AddComponent<Animator>();
		Program.SetField( realm, "_essencePrefab", essence.gameObject );
		Program.SetField( realm, "_hintPrefab", Program.Child<EasyMonoBehaviour>( prefabs, "Hint" ).gameObject );
		Program.SetField( realm, "_essenceTrailPrefab", Program.Child<AcceleratorV2>( prefabs, "EssenceTrail" ).gameObject );
		foreach( string prefab in new[] { "_hintPrefab", "_essenceTrailPrefab" } )
			Particles( (GameObject)Program.Field( realm, prefab ) );
		ConstellationStar star = Program.Child<ConstellationStar>( prefabs, "Star" );
		star.gameObject.AddComponent<Animator>();
		Program.SetField( realm, "_starPrefab", star.gameObject );
		Program.SetField( realm, "_interstellarLinePrefab", Program.Child<LineRenderer>( prefabs, "Line" ).gameObject );
		root.SetActive( true );
		return _realm = realm;
	}

	private static T Screen<T>( GameObject inCanvas, string inName ) where T : ScreenPanelBaseClass
	{
		T screen = Program.Child<T>( inCanvas, inName );
		if( screen is PopupBaseClass )
			screen.gameObject.AddComponent<CanvasGroup>();
		return screen;
	}

	private static RipplingButtonClass Button( GameObject inParent, string inName )
	{
		RipplingButtonClass button = Program.Child<RipplingButtonClass>( inParent, inName );
		Program.Child<Text>( button.gameObject, "Label" );
		return button;
	}

	private static RewardsPanelClass Rewards( GameObject inItem )
	{
		RewardsPanelClass rewards = Program.Child<RewardsPanelClass>( inItem, "Rewards" );
		foreach( string image in new[] { "_rewardDragon", "_rewardPearl" } )
		{
			Program.SetField( rewards, image, Program.Child<Image>( rewards.gameObject, image ) );
			Program.Child<Text>( ( (Image)Program.Field( rewards, image ) ).gameObject, "Count" );
		}
		Program.SetField( inItem.GetComponent<ListItemBaseClass>(), "_rewardsPanel", rewards );
		return rewards;
	}

	// The awards screen's list item prefab.
	private static void AchievementItem()
	{
		ListItemAchievementsClass item = Program.Child<ListItemAchievementsClass>( _prefabs, "ListItemAchievement" );
		foreach( string text in new[] { "_nameText", "_descText" } )
			Program.SetField( item, text, Program.Child<Text>( item.gameObject, text ) );
		foreach( string image in new[] { "_achievementImage", "_tickImage", "_redDotImage" } )
			Program.SetField( item, image, Program.Child<Image>( item.gameObject, image ) );
		Rewards( item.gameObject );
	}

	private static DragonImageClass DragonImage( GameObject inParent )
	{
		DragonImageClass dragon = Program.Child<DragonImageClass>( inParent, "Dragon" );
		foreach( string image in new[] { "_baseImage", "_patternImage", "_overlayImage" } )
			Program.SetField( dragon, image, Program.Child<Image>( dragon.gameObject, image ) );
		return dragon;
	}

	// The dragons screen's list item prefab: labels, ticks, its reward icons (each with its count) and dragon image.
	private static void DragonPatternItem()
	{
		ListItemDragonPatternClass item = Program.Child<ListItemDragonPatternClass>( _prefabs, "ListItemDragonPattern" );
		item.gameObject.AddComponent<Button>();
		foreach( string text in new[] { "_completionLabel", "_rarityLabel", "_fishNameLabel" } )
			Program.SetField( item, text, Program.Child<Text>( item.gameObject, text ) );
		foreach( string image in new[] { "_completionTick", "_gotoFishImage", "_redDot" } )
			Program.SetField( item, image, Program.Child<Image>( item.gameObject, image ) );
		Rewards( item.gameObject );
		Program.SetField( item, "_dragonUI", DragonImage( item.gameObject ) );
	}

	// The dragon colours screen's list item prefab.
	private static void DragonColourItem()
	{
		ListItemDragonColourClass item = Program.Child<ListItemDragonColourClass>( _prefabs, "ListItemDragonColour" );
		item.gameObject.AddComponent<LayoutElement>();
		Program.SetField( item, "_fishNameLabel", Program.Child<Text>( item.gameObject, "Name" ) );
		foreach( string image in new[] { "_baseColourIndicator", "_spotColourIndicator" } )
			Program.SetField( item, image, Program.Child<Image>( item.gameObject, image ) );
		Program.SetField( item, "_dragonUI", DragonImage( item.gameObject ) );
	}

	// The main scene's objects the dragon realm's screens use: the game controller with its navigator, input and screens.
	private static void Scene()
	{
		if( _controller != null )
			return;
		GameObject host = new GameObject( "GameController" );
		host.SetActive( false );
		_controller = host.AddComponent<GameController>();
		Program.SetField( _controller, "_inputSystem", Program.Child<EventSystem>( host, "EventSystem" ) );
		_prefabs = new GameObject( "DragonPrefabs" );
		_prefabs.SetActive( false );
		UnityEngine.Object.DontDestroyOnLoad( _prefabs );
		Program.Child<Image>( _prefabs, "UiImage" ).gameObject.AddComponent<EasyMonoBehaviour>();
		DragonPatternItem();
		DragonColourItem();
		AchievementItem();

		GameObject canvas = new GameObject( "ScreenCanvas", typeof( Canvas ) );
		canvas.SetActive( false );
		_navigator = canvas.AddComponent<ScreenNavigator>();
		Program.SetField( _navigator, "_canvases", new[] { canvas.GetComponent<Canvas>() } );
		Program.SetField( _controller, "_screenNavigator", _navigator );
		Screen<ScreenPanelBaseClass>( canvas, "Screen_MainMenu" );
		Screen<PopupRewardsClass>( canvas, "Popup_Rewards" );
		ScreenDragonsPatternsClass patterns = Screen<ScreenDragonsPatternsClass>( canvas, "Screen_DragonsPatterns" );
		Program.SetField( patterns, "_noDragonsMessageLabel", Program.Child<Text>( patterns.gameObject, "NoDragons" ) );
		Program.Child<ListCollectionBaseClass>( patterns.gameObject, "List" );
		HeaderAwakenClass awakens = Program.Child<HeaderAwakenClass>( patterns.gameObject, "Awakens" );
		awakens.gameObject.AddComponent<Button>();
		Program.SetField( awakens, "_label", Program.Child<Text>( awakens.gameObject, "Label" ) );
		Program.SetField( awakens, "_currencyImageAnimator", awakens.gameObject.AddComponent<Animator>() );
		Program.SetField( awakens, "_tooltipText", Program.Child<Text>( Program.Child<Image>( awakens.gameObject, "Tooltip" ).gameObject, "Text" ) );
		Program.SetField( patterns, "_currencyBox", awakens );
		Program.Child<ListCollectionAchievementsClass>( Screen<ScreenAchievementsClass>( canvas, "Screen_Achievements" ).gameObject, "List" );
		ScreenDragonsColoursClass colours = Screen<ScreenDragonsColoursClass>( canvas, "Screen_DragonsColours" );
		foreach( string button in new[] { "_shareButton", "_awakenButton" } )
		{
			Button each = Program.Child<Button>( colours.gameObject, button );
			each.gameObject.AddComponent<Image>();
			Program.Child<Text>( each.gameObject, "Label" );
			Program.SetField( colours, button, each );
		}
		Program.SetField( colours, "_pageToggleIndicator", Enumerable.Range( 0, 16 ).Select( i => Program.Child<Image>( colours.gameObject, "Page" ).gameObject.AddComponent<ToggleIndicator>() ).ToList() );
		Program.SetField( colours, "_toggleGroup", Program.Child<Transform>( colours.gameObject, "Pages" ).gameObject );
		ScrollRect scroll = Program.Child<ScrollRect>( colours.gameObject, "Scroll" );
		scroll.content = Program.Child<ListCollectionBaseClass>( scroll.gameObject, "List" ).GetComponent<RectTransform>();

		ScreenDragonPondClass pond = Screen<ScreenDragonPondClass>( canvas, "Screen_DragonPond" );
		Program.SetField( pond, "_dragonPond", Realm() );
		Program.Child<TextRiser>( pond.gameObject, "TextRiser" ).gameObject.AddComponent<Text>();
		Program.SetField( pond, "_backButton", Button( pond.gameObject, "Back" ) );
		ScreenDragonPondHeaderClass header = Program.Child<ScreenDragonPondHeaderClass>( pond.gameObject, "Header" );
		Program.SetField( header, "_headerButtons", new Button[] { Button( header.gameObject, "Back" ) } );
		Program.SetField( pond, "_dragonPondHeader", header );
		Animator awaken = Program.Child<Animator>( canvas, "DragonAwaken" );
		awaken.gameObject.AddComponent<CutsceneDragonAwakenClass>();
		awaken.gameObject.SetActive( false );
		Program.SetField( pond, "_dragonAwakenAnimation", awaken );

		PopupShareClass share = Screen<PopupShareClass>( canvas, "Popup_Share" );
		foreach( string button in new[] { "_shareButton", "_continueButton" } )
			Program.SetField( share, button, Button( share.gameObject, button ) );
		Program.SetField( share, "_continueText", Program.Child<Text>( share.gameObject, "ContinueText" ) );
		Program.SetField( share, "_raycastBlocker", Program.Child<Image>( share.gameObject, "RaycastBlocker" ) );
		Program.SetField( share, "_footerBar", Program.Child<Image>( share.gameObject, "Footer" ) );

		PopupDragonRealmResults results = Screen<PopupDragonRealmResults>( canvas, "Popup_DragonRealmResults" );
		foreach( string text in new[] { "_title", "_subtitle", "_essencesCollectedText", "_essenceCounterText" } )
			Program.SetField( results, text, Program.Child<Text>( results.gameObject, text ) );
		Program.SetField( results, "_continueButton", Button( results.gameObject, "Continue" ) );
		Program.SetField( results, "_dragon", DragonImage( results.gameObject ) );
		HeaderEssenceClass essence = Program.Child<HeaderEssenceClass>( results.gameObject, "Essence" );
		Program.SetField( essence, "_label", Program.Child<Text>( essence.gameObject, "Label" ) );
		Program.SetField( essence, "_currencyImageAnimator", essence.gameObject.AddComponent<Animator>() );
		Program.SetField( results, "_currencyBox", essence );
		Program.SetField( results, "_startTransformForEssenceCounting", Program.Child<Transform>( results.gameObject, "Start" ) );
		Program.SetField( results, "_endTransformForEssenceCounting", Program.Child<Transform>( results.gameObject, "End" ) );
		Program.SetField( results, "inEssenceTrailPrefab", Particles( Program.Child<AcceleratorV2>( results.gameObject, "EssenceTrail" ).gameObject ) );
	}

	// Unity's animator calls a clip's events by their method names.
	private static void AnimationEvent( MonoBehaviour inTarget, string inMethod )
	{
		inTarget.GetType().GetMethod( inMethod, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( inTarget, null );
	}

	// Runs frames with the dragon realm updated each one as GameClass.FrameUpdate updates it, the finger held on
	// the nearest essence left (or lifted once none is left).
	private static bool Fly( Func<bool> inUntil, int inMaxFrames )
	{
		DragonPondClass realm = DragonPondClass.Obj;
		return TestGame.RunUntil( () =>
		{
			if( inUntil() )
				return true;
			Vector2 dragon = realm.PlayerDragon.transform.position;
			Essence next = realm.GetHolder( DragonPondClass.eHolder.Essence ).GetComponentsInChildren<Essence>()
				.OrderBy( e => ( (Vector2)e.transform.position - dragon ).sqrMagnitude ).FirstOrDefault();
			Input.SetMouseButton( 0, next != null );
			if( next != null )
				Input.mousePosition = realm.DragonPondCamera.WorldToScreenPoint( next.transform.position );
			realm.FrameUpdate( Engine.FrameStep, Time.frameCount );
			return false;
		}, inMaxFrames );
	}

	// Opens a dragon collection's colours screen, as its item on the dragons screen does.
	private static ScreenDragonsColoursClass Colours( int inPattern, uint inMask )
	{
		ScreenDragonsColoursClass colours = _controller.GetScreen<ScreenDragonsColoursClass>();
		colours.SetContext( inPattern, inMask, false, 0, 0 );
		_navigator.Push( typeof( ScreenDragonsColoursClass ) );
		Assert.True( TestGame.RunUntil( () => colours.ListCollection.Count == 16 && ( (Button)Program.Field( colours, "_awakenButton" ) ).gameObject.activeSelf, 60 ) );
		return colours;
	}

	// The colours screen's Awaken button plays the awakening, whose clip's events take Showa's dragon into the realm.
	private static ScreenDragonPondClass Awaken()
	{
		Tap( Colours( 1, 1u ), "_awakenButton" );
		ScreenDragonPondClass screen = _controller.GetScreen<ScreenDragonPondClass>();
		CutsceneDragonAwakenClass cutscene = ( (Animator)Program.Field( screen, "_dragonAwakenAnimation" ) ).GetComponent<CutsceneDragonAwakenClass>();
		Assert.True( cutscene.isActiveAndEnabled );
		foreach( string clipEvent in new[] { "PlayAwakeningSound", "GoToDragonPond", "DisperseEssence", "DisableAwakenGameObject" } )
			AnimationEvent( cutscene, clipEvent );
		Assert.False( cutscene.gameObject.activeSelf );
		Assert.Same( screen, _navigator.activeScreen );
		Assert.Equal( 1, DragonPondClass.Obj.PlayerDragon.Genetics.SkinPatternIndex );
		return screen;
	}

	private static void Tap( Component inScreen, string inButton )
	{
		( (Button)Program.Field( inScreen, inButton ) ).onClick.Invoke();
	}

	[Fact]
	public void AwakenedDragonGathersTheEssencesAndTheResultsPopupBanksThem()
	{
		GameDataClass data = GameClass.Obj.GameData;
		data.Awakens = 1;
		int essenceBefore = data.EssenceCurrency;
		bool zoomedOut = false;
		DragonPondClass.ZoomEventHandler onZoomOut = () => zoomedOut = true;
		DragonPondClass.OnZoomOutComplete += onZoomOut;

		ScreenDragonPondClass screen = Awaken();
		DragonPondClass realm = DragonPondClass.Obj;
		int total = realm.NumTotalEssences;
		Assert.InRange( total, 3, 6 );

		Assert.True( Fly( () => zoomedOut, 3000 ) );
		DragonPondClass.OnZoomOutComplete -= onZoomOut;
		Assert.Equal( total, realm.NumCollectedEssences );
		Assert.Equal( total, realm.GetHolder( DragonPondClass.eHolder.Constellation ).GetComponentsInChildren<ConstellationStar>().Length );

		PopupShareClass share = _controller.GetPopup<PopupShareClass>();
		Assert.True( TestGame.RunUntil( () => !_navigator.IsInTransition, 60 ) );
		Tap( share, "_continueButton" );
		PopupDragonRealmResults results = _controller.GetPopup<PopupDragonRealmResults>();
		Assert.True( TestGame.RunUntil( () => data.EssenceCurrency == essenceBefore + total, 600 ) );
		Assert.Equal( 0, data.Awakens );
		Assert.Equal( total + "/" + total, ( (Text)Program.Field( results, "_essenceCounterText" ) ).text );
		Assert.True( data.CurrentSession.IsActionAlreadyAdded( "CLAIM_ESSENCE|" + total ) );
		Engine.Frame();
		Assert.Equal( data.EssenceCurrency.ToString(), ( (Text)Program.Field( results.CurrencyBox, "_label" ) ).text );
		Assert.False( realm.gameObject.activeSelf );
	}

	[Fact]
	public void LeavingTheRealmEarlyAsksFirstAndCountsWhatWasGathered()
	{
		GameDataClass data = GameClass.Obj.GameData;
		data.Awakens = 1;
		int essenceBefore = data.EssenceCurrency;
		ScreenDragonPondClass screen = Awaken();
		DragonPondClass realm = DragonPondClass.Obj;
		GameObject back = ( (Button)Program.Field( screen, "_backButton" ) ).gameObject;
		Assert.False( back.activeSelf );
		Assert.True( Fly( () => realm.NumCollectedEssences == 1, 3000 ) );
		Assert.True( back.activeSelf );

		// Cancel: the realm was paused while asked (no time passes, the dragon holds still) and plays on.
		Tap( screen, "_backButton" );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count == 1, 30 ) );
		Assert.True( DragonPondClass.Paused );
		Vector3 held = realm.PlayerDragon.transform.position;
		int time = realm.GetCurrentTime();
		Fly( () => false, 10 );
		Assert.Equal( held, realm.PlayerDragon.transform.position );
		Assert.Equal( time, realm.GetCurrentTime() );
		AlertManager.Alerts[0].PressButton( "Cancel" );
		Assert.False( DragonPondClass.Paused );

		// Ok: the results count the one essence gathered of all.
		Tap( screen, "_backButton" );
		Assert.True( TestGame.RunUntil( () => AlertManager.Alerts.Count == 1, 30 ) );
		AlertManager.Alerts[0].PressButton( "Ok" );
		PopupDragonRealmResults results = _controller.GetPopup<PopupDragonRealmResults>();
		Assert.Same( results, _navigator.activeScreen );
		Assert.Equal( "1/" + realm.NumTotalEssences, ( (Text)Program.Field( results, "_essenceCounterText" ) ).text );
		Assert.Equal( 0, data.Awakens );
		Assert.True( TestGame.RunUntil( () => data.EssenceCurrency == essenceBefore + 1, 300 ) );
	}

	[Fact]
	public void ACoveredRealmStaysInViewPausedAndLeavingItResetsIt()
	{
		DragonPondClass realm = Realm();
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( 0, 0 );
		realm.SetPondActive( true, 1, 0, 4, ScreenPanelBaseClass.Mode.Add );
		realm.DisperseEssences();
		Assert.Equal( 1, realm.NumTotalEssences );
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( 4, 2 );
		realm.DisperseEssences();
		Assert.Equal( 4, realm.NumTotalEssences );
		JSONNode pondData = GameClass.Obj.PondData;
		DragonPondClass.SetDragonRealmMinMaxEssenceCounts( pondData["dragonRealmMinEssence"].AsInt, pondData["dragonRealmMaxEssence"].AsInt );
		PlayerDragonClass dragon = realm.PlayerDragon;
		Assert.Equal( 4, dragon.Genetics.ColourSpotIndex );
		Assert.True( Fly( () => realm.NumCollectedEssences == 1, 3000 ) );

		// Covered by a popup: in view, paused, as it was.
		realm.SetPondActive( false, 1, 0, 4, ScreenPanelBaseClass.Mode.None );
		Assert.True( realm.gameObject.activeSelf );
		Vector3 held = dragon.transform.position;
		Fly( () => false, 10 );
		Assert.Equal( held, dragon.transform.position );
		realm.SetPondActive( true, 1, 0, 4, ScreenPanelBaseClass.Mode.None );
		Fly( () => false, 10 );
		Assert.NotEqual( held, dragon.transform.position );
		Assert.Equal( 1, realm.NumCollectedEssences );

		// Left: the essences, stars and counts are cleared and the realm hides.
		realm.SetPondActive( false, 1, 0, 4, ScreenPanelBaseClass.Mode.Remove );
		Assert.False( realm.gameObject.activeSelf );
		Assert.Equal( 0, realm.NumTotalEssences );
		Essence[] essences = realm.GetHolder( DragonPondClass.eHolder.Essence ).GetComponentsInChildren<Essence>( true );
		ConstellationStar[] stars = realm.GetHolder( DragonPondClass.eHolder.Constellation ).GetComponentsInChildren<ConstellationStar>( true );
		Assert.True( essences.Length >= 4 && essences.All( e => !e.gameObject.activeSelf ) );
		Assert.True( stars.Length >= 1 && stars.All( s => !s.gameObject.activeSelf ) );
	}

	[Fact]
	public void ADragonPastTheRealmsEdgeTurnsBackToItsMiddle()
	{
		DragonPondClass realm = Realm();
		realm.SetPondActive( true, 0, 0, 0, ScreenPanelBaseClass.Mode.Add );
		PlayerDragonClass dragon = realm.PlayerDragon;
		dragon.SetXY( 0f, realm.WorldMoveLimit + 50f );
		float Distance() { return ( (Vector2)dragon.transform.localPosition ).magnitude; }
		Assert.True( TestGame.RunUntil( () => { realm.FrameUpdate( Engine.FrameStep, Time.frameCount ); return Distance() < realm.WorldMoveLimit; }, 900 ) );
		realm.SetPondActive( false, 0, 0, 0, ScreenPanelBaseClass.Mode.Remove );
	}

	private static GeneticsClass Skin( int inPattern, int inBase, int inSpot )
	{
		GeneticsClass genetics = new GeneticsClass();
		genetics.InitialiseFromSkinForDragon( inPattern, inBase, inSpot );
		return genetics;
	}

	[Fact]
	public void CompletingADragonCollectionGivesItsRewardAndTheDragonsScreenListsIt()
	{
		GameDataClass data = GameClass.Obj.GameData;
		uint[] collection = data.DragonCollection;
		uint kept = collection[0];
		collection[0] = 0;
		int points = data.DragonPoints;
		int pearls = data.PremiumCurrency;
		int awakens = data.Awakens;
		try
		{
			// Ascended koi register their dragons: the sixteenth common colour of Kohaku completes its collection.
			for( int colour = 0; colour < 15; ++colour )
				data.RegisterDragonInCollection( Skin( 0, colour / 4, colour % 4 ) );
			data.RegisterDragonInCollection( Skin( 0, 2, 5 ) );
			Assert.Equal( points, data.DragonPoints );
			data.RegisterDragonInCollection( Skin( 0, 3, 3 ) );
			Assert.Equal( points + 5, data.DragonPoints );
			Assert.Equal( pearls + 3, data.PremiumCurrency );
			Assert.Contains( 0, data.DragonCollectionsRecentlyCompleted );
			data.RegisterDragonInCollection( Skin( 0, 3, 3 ) );
			Assert.Equal( points + 5, data.DragonPoints );

			// The main menu's Dragons button: its list shows Kohaku's common and rare collections.
			_navigator.Push( typeof( ScreenDragonsPatternsClass ) );
			ScreenDragonsPatternsClass screen = _controller.GetScreen<ScreenDragonsPatternsClass>();
			Func<bool, ListItemDragonPatternClass> item = rare => screen.GetComponentsInChildren<ListItemDragonPatternClass>()
				.FirstOrDefault( i => i.Data is ListItemDataPatternClass d && d.Index == 0 && d.Rare == rare );
			Assert.True( TestGame.RunUntil( () => item( true ) != null, 120 ) );
			Assert.False( ( (Text)Program.Field( screen, "_noDragonsMessageLabel" ) ).gameObject.activeSelf );
			Func<bool, string, string> text = ( rare, field ) => ( (Text)Program.Field( item( rare ), field ) ).text;
			Func<bool, string, bool> shown = ( rare, field ) => ( (Image)Program.Field( item( rare ), field ) ).gameObject.activeSelf;
			Assert.Equal( "Kohaku", text( false, "_fishNameLabel" ) );
			Assert.Equal( "16/16", text( false, "_completionLabel" ) );
			Assert.True( shown( false, "_redDot" ) );
			Assert.Equal( "1/16", text( true, "_completionLabel" ) );
			Assert.False( shown( true, "_redDot" ) );
			Assert.True( shown( true, "_gotoFishImage" ) );
			RewardsPanelClass rewards = (RewardsPanelClass)Program.Field( item( false ), "_rewardsPanel" );
			Assert.Equal( "+5", ( (Image)Program.Field( rewards, "_rewardDragon" ) ).GetComponentInChildren<Text>().text );

			// Kohaku's common item opens its colours, each a dragon collected; without an Awaken orb its button says so.
			item( false ).ButtonEvent.Invoke();
			ScreenDragonsColoursClass colours = _controller.GetScreen<ScreenDragonsColoursClass>();
			Assert.True( TestGame.RunUntil( () => colours.ListCollection.Count == 16 && !_navigator.IsInTransition, 60 ) );
			Assert.Equal( Enumerable.Repeat( ListItemDataColourClass.CollectionStatus.DRAGON_COLLECTED, 16 ),
				colours.GetComponentsInChildren<ListItemDragonColourClass>().Select( c => ( (ListItemDataColourClass)c.Data ).CollectStatus ) );
			data.Awakens = 0;
			Tap( colours, "_awakenButton" );
			Assert.Equal( "You need more Awaken Orbs", AlertManager.Alerts.Last().Title );
			_navigator.Pop( colours, true );

			// Its header counts the Awaken orbs; a tap shows what they are for.
			data.Awakens = 2;
			Engine.Frame();
			Assert.Equal( "2", ( (Text)Program.Field( screen.CurrencyBox, "_label" ) ).text );
			GameObject tooltip = screen.CurrencyBox.transform.Find( "Tooltip" ).gameObject;
			Assert.False( tooltip.activeSelf );
			screen.CurrencyBox.GetComponent<Button>().onClick.Invoke();
			Assert.True( tooltip.activeSelf );
		}
		finally
		{
			data.Awakens = awakens;
			collection[0] = kept;
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			data.DragonCollectionsRecentlyCompleted.Remove( 0 );
		}
	}

	[Fact]
	public void KoiCollectionsTellTheirFirstAndCompletingKoiAndDragonPointsPastACollectorsMarkUnlockItsPattern()
	{
		GameDataClass data = GameClass.Obj.GameData;
		uint[] koi = data.FishCollection;
		uint kept = koi[1];
		int points = data.DragonPoints;
		int pearls = data.PremiumCurrency;
		koi[1] = 0;
		try
		{
			// Each Showa koi that hatches or arrives registers in the collection, as GameClass.AddNewFishToSlots does.
			Func<int, int, int> arrive = ( colourBase, spot ) =>
			{
				int collectionEvent = data.RegisterFishInCollection( Skin( 1, colourBase, spot ) );
				GameClass.Obj.DisplayFishCollectionEvent( collectionEvent, 1, spot, colourBase );
				return collectionEvent;
			};
			Assert.Equal( GameDataClass.COLLECTION_FIRST_FOR_PATTERN_COMMON, arrive( 0, 0 ) );
			Assert.Equal( GameDataClass.COLLECTION_FIRST_FOR_PATTERN_RARE, arrive( 0, 4 ) );
			for( int colour = 0; colour < 15; ++colour )
				Assert.Equal( GameDataClass.COLLECTION_NONE, arrive( colour / 4, colour % 4 ) );
			data.DragonPoints = 96;
			Assert.Equal( GameDataClass.COLLECTION_PATTERN_COMMON_COMPLETE, arrive( 3, 3 ) );
			Assert.Equal( pearls + 3, data.PremiumCurrency );
			Assert.Equal( 101, data.DragonPoints );
			Assert.Contains( 2, data.CollectionsRecentlyCompleted );
			Assert.Empty( data.CollectorsPatternIndexRecentlyUnlocked );

			// A player with no Showa koi passing the collector's mark of dragon points unlocks that pattern.
			koi[1] = 0;
			data.DragonPoints = 96;
			data.GiveRewards( "dragonCommon00" );
			Assert.Equal( new[] { 1 }, data.CollectorsPatternIndexRecentlyUnlocked );
		}
		finally
		{
			koi[1] = kept;
			data.DragonPoints = points;
			data.PremiumCurrency = pearls;
			data.CollectionsRecentlyCompleted.Remove( 2 );
			data.CollectorsPatternIndexRecentlyUnlocked.Clear();
		}
	}

	[Fact]
	public void AnUnlockedAchievementGivesItsRewardAndTheAwardsScreenListsItDone()
	{
		GameDataClass data = GameClass.Obj.GameData;
		object achievements = Program.Field( data, "_achievements" );
		Program.SetField( data, "_achievements", new FlagsClass() );
		int pearls = data.PremiumCurrency;
		int points = data.DragonPoints;
		// The pond screen with its info panels (the pond itself is not built here): the awards screen clears its award panels.
		ScreenPondClass pondScreen = ScreenPondClass.Obj;
		GameObject pond = new GameObject( "Screen_Pond" );
		pond.SetActive( false );
		ScreenPondClass.Obj = pond.AddComponent<ScreenPondClass>();
		InfoPanelControllerClass infoPanels = Program.Child<InfoPanelControllerClass>( pond, "InfoPanels" );
		Program.SetField( infoPanels, "_infoPanelList", new System.Collections.Generic.LinkedList<InfoPanelClass>() );
		Program.SetField( ScreenPondClass.Obj, "_infoPanelController", infoPanels );
		InfoPanelNewAchievementClass panel = null;
		try
		{
			// The server's answer names the newly unlocked achievements; GameClass hands them on.
			data.AddNewlyUnlockedAchievements( new FlagsClass( "1" ) );
			Assert.Equal( pearls + 5, data.PremiumCurrency );
			Assert.Equal( points + 5, data.DragonPoints );
			Assert.Equal( 1f, data.GetAchievementProgress( 0 ) );
			panel = UnityEngine.Object.FindObjectOfType<InfoPanelNewAchievementClass>();
			Assert.Equal( new[] { "New Award!", "First Steps" }, panel.GetComponentsInChildren<Text>().Select( t => t.text ) );

			// The award panel's tap opens the awards screen, which lists the achievement done, with its reward.
			_navigator.Push( typeof( ScreenAchievementsClass ) );
			ScreenAchievementsClass screen = _controller.GetScreen<ScreenAchievementsClass>();
			Assert.True( TestGame.RunUntil( () => screen.GetComponentInChildren<ListItemAchievementsClass>() != null, 60 ) );
			ListItemAchievementsClass item = screen.GetComponentInChildren<ListItemAchievementsClass>();
			Assert.Equal( "First Steps", ( (Text)Program.Field( item, "_nameText" ) ).text );
			Assert.Equal( "Reach level 2", ( (Text)Program.Field( item, "_descText" ) ).text );
			Assert.True( ( (Image)Program.Field( item, "_tickImage" ) ).enabled );
			RewardsPanelClass rewards = (RewardsPanelClass)Program.Field( item, "_rewardsPanel" );
			Assert.Equal( "+5", ( (Image)Program.Field( rewards, "_rewardPearl" ) ).GetComponentInChildren<Text>().text );
			Assert.True( data.GetAchievementsRecentlyUnlocked().IsEmpty() );
		}
		finally
		{
			Program.SetField( data, "_achievements", achievements );
			data.PremiumCurrency = pearls;
			data.DragonPoints = points;
			ScreenPondClass.Obj = pondScreen;
			UnityEngine.Object.DestroyImmediate( pond );
			if( panel != null )
				UnityEngine.Object.DestroyImmediate( panel.gameObject );
		}
	}
}
