// The host's part, as Unity would play it: when the game loads its main scene, Unity builds the scene's objects. Engine
// scenes are not part of this project, so the scene is built here in code, as it holds them: GameController, its
// canvases, the main camera, the debug tools, every screen and popup, the pond, the zen pond, the dragon realm and the prefabs they make.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MainScene
{
	public static GameController Controller;

	// The main scene's objects that the game waits for (GameController, its canvases and screen navigator, the main
	// camera, the pond, the zen pond, the dragon realm, every screen and popup, the prefabs they make), built as the
	// scene holds them; GameController wakes as the scene opens.
	public static GameController Build()
	{
		_sharing = true;
		SceneManager.SetActiveScene( SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ) );
		_askedOf[typeof( ScreenPondClass )] = new[] { typeof( GemCraftingButtonControllerClass ) };
		GameObject main = new GameObject( "GameController" );
		main.SetActive( false );
		Controller = main.AddComponent<GameController>();
		Controller.ScreenCanvas = Program.Child<Canvas>( main, "ScreenCanvas" );
		Controller.PopupCanvas = Program.Child<Canvas>( main, "PopupCanvas" );
		Controller.NonFishPopupCanvas = Program.Child<Canvas>( main, "NonFishPopupCanvas" );
		Controller.AlertCanvas = Program.Child<Canvas>( main, "AlertCanvas" );
		ScreenNavigator navigator = Controller.ScreenCanvas.gameObject.AddComponent<ScreenNavigator>();
		Program.SetField( navigator, "_canvases", new[] { Controller.ScreenCanvas, Controller.PopupCanvas, Controller.NonFishPopupCanvas } );
		Program.SetField( Controller, "_inputSystem", Program.Child<UnityEngine.EventSystems.EventSystem>( main, "EventSystem" ) );
		Program.SetField( Controller, "_iapObj", Program.Child<IAP>( main, "IAP" ) );
		main.AddComponent<AndroidBackButtonHandler>();	// the device's back button
		Program.Child<Image>( Controller.ScreenCanvas.gameObject, "DamageFrame" ).gameObject.AddComponent<DamageFrameClass>();
		GameObject debugTools = Program.Child<DebugToolOverlay>( main, "DebugTools" ).gameObject;	// the debug overlay and its tools, shown once switched on
		debugTools.AddComponent<DebugToolMs>();
		debugTools.AddComponent<DebugToolUnity>();
		Prefab<YieldEggAnimationClass>( "YieldEgg", egg => egg.gameObject.AddComponent<Animation>().clip = Clip( "YieldEgg", 2.2f, ( 0.9f, "RadialStartComplete" ), ( 2f, "RadialMidComplete" ) ) );
		Prefab<Image>( "UiImage" ).gameObject.AddComponent<EasyMonoBehaviour>();
		Prefab<EggClass>( "EggForScene" );
		Preys();
		Prefab<Image>( "UnlockPreyUI" );
		Prefab<Image>( "UnlockPortalUI" );
		Program.Child<Image>( Prefab<Image>( "UnlockGemUI" ).gameObject, "Symbol" );
		Prefab<CutsceneAscensionClass>( "AscensionCutscene", c =>
		{
			Program.SetField( c, "_dragonImageClass", Fill( Program.Child<DragonImageClass>( c.gameObject, "Dragon" ) ) );
			c.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { Clip( "Ascension", 6f,
				( 1.5f, "CutsceneEventHideKoi" ), ( 2f, "CutsceneEventShowDragon" ), ( 6f, "CutsceneCompleted" ) ) } };
		} );
		Koi();
		Camera camera = Program.Child<Camera>( main, "MainCamera" );	// outside the pond: it stays when the pond hides
		camera.tag = "MainCamera";
		camera.orthographicSize = GameController.InternalHeight / 2f;
		Program.SetField( Controller, "_pondObj", Pond( main, camera ) );
		ZenPond( main );
		DragonRealm( main );
		List<Component> screens = new List<Component>();
		Type[] types = typeof( ScreenPanelBaseClass ).Assembly.GetTypes();
		foreach( Type screen in types.Where( t => t.IsSubclassOf( typeof( ScreenPanelBaseClass ) ) && !t.IsAbstract
			&& ( !types.Any( d => d.BaseType == t ) || t == typeof( ScreenShopBoostsClass ) || t == typeof( PopupRewardsClass ) ) ) )	// a base class is no screen of its own, but these two the game opens
		{
			bool popup = screen.IsSubclassOf( typeof( PopupBaseClass ) );
			Canvas canvas = popup ? Controller.PopupCanvas : Controller.ScreenCanvas;
			GameObject go = new GameObject( ( popup ? "Popup_" : "Screen_" ) + screen.Name );
			go.SetActive( !popup );	// popups wait hidden in the scene
			go.transform.SetParent( canvas.transform );
			screens.Add( _sceneParts[screen] = (Component)go.AddComponent( screen ) );
		}
		_sharing = false;
		ScreenParts();
		DragonScreens();
		_sharing = true;
		foreach( Component screen in screens )
			Fill( screen );
		_sharing = false;
		Listeners();
		main.SetActive( true );
		return Controller;
	}

	private static GameObject _prefabs;

	// A prefab of the game's (its art is blank here) that PrefabInstantiator makes copies of by name; the given parts
	// are its own before the rest are filled. A list item is laid out by its list.
	public static T Prefab<T>( string inName, Action<T> inParts = null ) where T : Component
	{
		if( _prefabs == null )
		{
			_prefabs = new GameObject( "Prefabs" );
			_prefabs.SetActive( false );
			UnityEngine.Object.DontDestroyOnLoad( _prefabs );
		}
		T prefab = Program.Child<T>( _prefabs, inName );
		if( prefab is ListItemBaseClass )
			prefab.gameObject.AddComponent<LayoutElement>();
		bool sharing = _sharing;
		_sharing = false;	// a scene's parts are not its prefabs
		inParts?.Invoke( prefab );
		Fill( prefab );
		_sharing = sharing;
		GameObject[] known = (GameObject[])Program.Field( PrefabInstantiator.Obj, "_prefabs" );
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", known.Append( prefab.gameObject ).ToArray() );
		return prefab;
	}

	private static FishAnimationClass _koi;

	// The koi prefab: its skinned body bends along a spine of twelve bones; its boosts glow with particles.
	private static void Koi()
	{
		FishAnimationClass koi = Prefab<FishAnimationClass>( "Koi" );
		SkinnedMeshRenderer body = koi.GetComponentInChildren<SkinnedMeshRenderer>( true ) ?? Program.Child<SkinnedMeshRenderer>( koi.gameObject, "Body" );
		body.sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
		Transform bone = Program.Child<Transform>( koi.gameObject, "Spine" );
		body.bones = Enumerable.Range( 0, 12 ).Select( i => bone = Program.Child<Transform>( bone.gameObject, "Bone" + i ) ).ToArray();
		foreach( Transform each in body.bones.Skip( 1 ) )
			each.localPosition = new Vector3( -0.1f, 0f, 0f );
		Program.Child<SpriteRenderer>( body.bones[0].gameObject, "EyeSpriteClosed" );
		Program.Child<SpriteRenderer>( body.bones[0].gameObject, "EyeSpriteOpen" );
		Fill( Program.Child<FishFinClass>( body.bones[1].gameObject, "FinSprite1" ) );
		Fill( Program.Child<FishFinClass>( body.bones[1].gameObject, "FinSprite2" ) );
		Transform tail = Program.Child<SpriteRenderer>( Program.Child<Transform>( bone.gameObject, "TailHolder" ).gameObject, "TailClass" ).transform;
		Program.Child<SpriteRenderer>( tail.gameObject, "TailGlow" );
		foreach( GameObject boost in new[] { koi.speedParticle, koi.speedGlow, koi.agilityParticle, koi.agilityParticle2 } )
			boost.AddComponent<ParticleSystem>();
		_koi = koi;
	}

	// Each prey kind's prefab, named after its class: its Animation holds the looping clips its code plays by name (the
	// first plays as it swims), and it has the parts its code reads.
	private static void Preys()
	{
		Prey<PreyDartClass>( null, "DartFishAnimation" );
		Prey<PreyDart2Class>( null, "DartFishAnimation" );
		Prey<PreyDart3Class>( null, "DartFishwithFinAnimation" );
		Prey<PreyJellyClass>( null, "JellyfishAnimation" );
		Prey<PreyJelly2Class>( null, "JellyfishAnimation" );
		Prey<PreyWormClass>( null );
		Prey<PreyWorm2Class>( null );
		Prey<PreyWorm3Class>( null );
		Prey<PreyUpDownFishClass>( null, "UpDownFishAnimation" );
		Prey<PreyTadpoleClass>( null, "TadpoleAnimation" );
		Prey<PreyFroggyClass>( null, "FroggyAnimation" );
		Prey<PreyStickyClass>( null, "PlanktonAnimation" );
		Prey<PreySnowflakeClass>( null, "SnowflakeAnimation" );
		Prey<PreyBoatmanClass>( null, "BoatmanAnimation" );
		Prey<PreyAngelClass>( null, "AngelfishAnimation", "AngelfishAnimationFast" );
		Prey<PreyHaloClass>( null, "Halofish_swim", "Halofish_swim_faster" );
		Prey<PreyLeafClass>( leaf => Program.Child<SpriteRenderer>( leaf.gameObject, "Body" ), "LeaffishAnimation" );
		Prey<PreyGoldieClass>( goldie => Program.Child<SpriteRenderer>( goldie.gameObject, "Body" ), "GoldieAnimation" );
		Prey<PreyShieldClass>( shield =>	// the pieces of its head's shield
		{
			GameObject group = Program.Child<Transform>( shield.gameObject, "HeadPattern" ).gameObject;
			Program.SetField( shield, "_headPatternGroup", group );
			Program.SetField( shield, "_headPattern", Parts<EasyMonoBehaviour>( group.transform, "Piece", 5 ) );
		}, "ShieldfishAnimation" );
		Prey<PreyScarabClass>( scarab => scarab.gameObject.AddComponent<Animator>() );
		Prey<PreyTeleportClass>( teleport => Program.SetField( teleport, "_animator", teleport.gameObject.AddComponent<Animator>() ) );
		string[] puffer = { "Small_Swim", "Small_To_Big", "Big_Swim", "Big_To_Small" };
		Action<PreyPufferClass> ends = p =>	// each clip tells the puffer, as it ends, which one ended (by its short name)
		{
			foreach( string name in puffer )
				p.GetComponent<Animation>().GetClip( "Pufferfish_" + name ).AddEvent( new AnimationEvent { time = 1f, functionName = "AnimationCompleteCallback", stringParameter = name } );
		};
		Prey<PreyPufferClass>( ends, puffer.Select( n => "Pufferfish_" + n ).ToArray() );
		Prey<PreyRedPufferClass>( ends, puffer.Select( n => "Pufferfish_" + n ).ToArray() );
	}

	private static T Prey<T>( Action<T> inParts, params string[] inClips ) where T : PreyBaseClass
	{
		return Prefab<T>( typeof( T ).Name.Replace( "Class", "" ), prey =>
		{
			if( inClips.Length > 0 )
			{
				Animation animation = prey.gameObject.AddComponent<Animation>();
				foreach( string name in inClips )
				{
					AnimationClip clip = Clip( name, 1f );
					clip.wrapMode = WrapMode.Loop;
					animation.AddClip( clip, name );
				}
				animation.clip = animation.GetClip( inClips[0] );
			}
			inParts?.Invoke( prey );
		} );
	}

	// The dragon realm: its holders, camera, click tap, space effects and stars, and the prefabs it spawns from.
	private static void DragonRealm( GameObject inParent )
	{
		DragonPondClass realm = Program.Child<DragonPondClass>( inParent, "DragonPond" );
		realm.gameObject.SetActive( false );
		Program.SetField( realm, "_spaceGradient", Drawn<SpaceGradient>( realm.gameObject, "SpaceGradient" ) );
		Program.SetField( realm, "_distortionField", Drawn<SpaceDistortionField>( realm.gameObject, "DistortionField" ) );
		Program.SetField( realm, "_pondBoundary", Drawn<DragonPondBoundaryClass>( realm.gameObject, "PondBoundary" ) );
		Camera camera = Program.Child<Camera>( realm.gameObject, "Camera" );
		camera.orthographicSize = 380f;
		camera.aspect = 570f / 760f;
		Program.SetField( realm, "_dragonPondCamera", camera );
		Program.SetField( realm, "_dragonClickTap", Fill( Program.Child<ClickTapClass>( realm.gameObject, "ClickTap" ) ) );
		SpaceDistortionEffect effect = Program.Child<Camera>( realm.gameObject, "SpaceCamera" ).gameObject.AddComponent<SpaceDistortionEffect>();
		Program.SetField( effect, "_dragonPondCam", camera );
		Program.SetField( realm, "_distortionEffect", effect );
		ParticleSystem stars = Program.Child<ParticleSystem>( realm.gameObject, "Stars" );
		stars.gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
		Program.SetField( realm, "_starsHolder", stars.gameObject );
		Program.SetField( realm, "_playerDragonPrefab", Prefab<PlayerDragonClass>( "PlayerDragon", Dragon ).gameObject );
		Program.SetField( realm, "_essencePrefab", Prefab<Essence>( "Essence", e => e.gameObject.AddComponent<Animator>() ).gameObject );
		Program.SetField( realm, "_hintPrefab", Particles( Prefab<EasyMonoBehaviour>( "Hint" ) ) );
		Program.SetField( realm, "_essenceTrailPrefab", Particles( Prefab<AcceleratorV2>( "EssenceTrail" ) ) );
		Program.SetField( realm, "_starPrefab", Prefab<ConstellationStar>( "Star" ).gameObject );
		Program.SetField( realm, "_interstellarLinePrefab", Prefab<LineRenderer>( "Line" ).gameObject );
		Fill( effect );
		Fill( realm ).gameObject.SetActive( true );
	}

	// The player's dragon: its rig of Anima2D sprite meshes (arms, whiskers, body, horns, eyes), each on a chain of
	// bones, its trail and its glow, as DragonAnimationClass reads them.
	private static void Dragon( PlayerDragonClass inDragon )
	{
		GameObject parts = Program.Child<Transform>( Program.Child<Transform>( inDragon.gameObject, "Rig" ).gameObject, "Parts" ).gameObject;
		foreach( int bones in new[] { 1, 1, 1, 1, 4, 4, 8, 0, 0, 1 } )
		{
			Anima2D.SpriteMeshInstance part = Program.Child<Anima2D.SpriteMeshInstance>( parts, "Part" );
			part.sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
			GameObject parent = part.gameObject;
			for( int i = 0; i < bones; ++i )
			{
				Anima2D.Bone2D bone = Program.Child<Anima2D.Bone2D>( parent, "Bone" + i );
				bone.length = 20f;
				bone.transform.localPosition = i == 0 ? Vector3.zero : new Vector3( 20f, 0f, 0f );
				part.bones.Add( bone );
				parent = bone.gameObject;
			}
		}
		DragonAnimationClass animation = inDragon.gameObject.AddComponent<DragonAnimationClass>();
		Program.SetField( animation, "_trailRenderer", Program.Child<TrailRenderer>( inDragon.gameObject, "Trail" ) );
		Program.SetField( animation, "_trailParticleSystem", Program.Child<ParticleSystem>( inDragon.gameObject, "TrailParticles" ) );
		Fill( animation );
	}

	// The short-lived particles of an essence's trail or hint.
	private static GameObject Particles( Component inPrefab )
	{
		ParticleSystem.MainModule main = inPrefab.gameObject.AddComponent<ParticleSystem>().main;
		main.startLifetime = 0.3f;
		return inPrefab.gameObject;
	}

	// A dragon drawn in the interface: its base, pattern and overlay images.
	private static DragonImageClass DragonImage( Component inOwner )
	{
		return Fill( Program.Child<DragonImageClass>( inOwner.gameObject, "Dragon" ) );
	}

	// The rewards a list item or popup shows, each icon (dragon points, pearls, Awaken orbs) with its count.
	private static void Rewards( Component inOwner, params string[] inIcons )
	{
		RewardsPanelClass rewards = Program.Child<RewardsPanelClass>( inOwner.gameObject, "Rewards" );
		foreach( string image in inIcons )
		{
			Image icon = Program.Child<Image>( rewards.gameObject, image );
			Program.Child<Text>( icon.gameObject, "Count" );
			Program.SetField( rewards, image, icon );
		}
		Program.SetField( inOwner, "_rewardsPanel", rewards );
	}

	// What the scene gives the dragon screens and popups: the dragons, colours and awards lists with their item prefabs,
	// the awakening cutscene, the realm's screen and its results, the rewards popups' dragons and rewards.
	private static void DragonScreens()
	{
		Prefab<ListItemDragonPatternClass>( "ListItemDragonPattern", item =>
		{
			item.gameObject.AddComponent<Button>();
			Rewards( item, "_rewardDragon", "_rewardPearl" );
			Program.SetField( item, "_dragonUI", DragonImage( item ) );
		} );
		Prefab<ListItemDragonColourClass>( "ListItemDragonColour", item => Program.SetField( item, "_dragonUI", DragonImage( item ) ) );
		Prefab<ListItemAchievementsClass>( "ListItemAchievement", item => Rewards( item, "_rewardDragon", "_rewardPearl" ) );
		Program.Child<ListCollectionAchievementsClass>( Find<ScreenAchievementsClass>().gameObject, "List" );
		ScreenDragonsPatternsClass patterns = Find<ScreenDragonsPatternsClass>();
		HeaderAwakenClass awakens = Program.Child<HeaderAwakenClass>( patterns.gameObject, "Awakens" );
		awakens.gameObject.AddComponent<Button>();
		Program.SetField( awakens, "_tooltipText", Program.Child<Text>( Program.Child<Image>( awakens.gameObject, "Tooltip" ).gameObject, "Text" ) );
		Program.SetField( patterns, "_currencyBox", Fill( awakens ) );
		ScreenDragonsColoursClass colours = Find<ScreenDragonsColoursClass>();
		Program.SetField( colours, "_pageToggleIndicator", Enumerable.Range( 0, 16 ).Select( i => Program.Child<Image>( colours.gameObject, "Page" + i ).gameObject.AddComponent<ToggleIndicator>() ).ToList() );
		ScrollRect scroll = Program.Child<ScrollRect>( colours.gameObject, "Scroll" );
		scroll.content = Program.Child<ListCollectionBaseClass>( scroll.gameObject, "List" ).GetComponent<RectTransform>();

		ScreenDragonPondClass pond = Find<ScreenDragonPondClass>();
		Program.Child<TextRiser>( pond.gameObject, "TextRiser" ).gameObject.AddComponent<Text>();
		ScreenDragonPondHeaderClass header = Program.Child<ScreenDragonPondHeaderClass>( pond.gameObject, "Header" );
		RipplingButtonClass back = Fill( Program.Child<RipplingButtonClass>( header.gameObject, "Back" ) );
		Program.SetField( header, "_headerButtons", new Button[] { back } );
		Program.SetField( pond, "_backButton", back );
		Program.SetField( pond, "_dragonPondHeader", Fill( header ) );
		Animator awaken = Program.Child<Animator>( Controller.ScreenCanvas.gameObject, "DragonAwaken" );
		awaken.gameObject.SetActive( false );
		awaken.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { Clip( "DragonAwaken", 4f,
			( 0.5f, "PlayAwakeningSound" ), ( 2.5f, "GoToDragonPond" ), ( 3f, "DisperseEssence" ), ( 4f, "DisableAwakenGameObject" ) ) } };
		awaken.gameObject.AddComponent<CutsceneDragonAwakenClass>();
		Program.SetField( pond, "_dragonAwakenAnimation", awaken );
		PopupDragonRealmResults results = Find<PopupDragonRealmResults>();
		Program.SetField( results, "_dragon", DragonImage( results ) );
		Program.SetField( results, "_currencyBox", Fill( Program.Child<HeaderEssenceClass>( results.gameObject, "EssenceHeader" ) ) );
		Program.SetField( results, "inEssenceTrailPrefab", Particles( Program.Child<AcceleratorV2>( results.gameObject, "EssenceTrail" ) ) );
		foreach( PopupRewardsClass rewards in Controller.GetComponentsInChildren<PopupRewardsClass>( true ) )
		{
			Program.SetField( rewards, "_dragon", DragonImage( rewards ) );
			Rewards( rewards, "_rewardDragon", "_rewardPearl", "_rewardAwaken" );
		}
	}

	// An animation clip of the game's (its art is blank here) with the events it sends at their times.
	private static AnimationClip Clip( string inName, float inLength, params (float, string)[] inEvents )
	{
		AnimationClip clip = new AnimationClip { name = inName, length = inLength };
		foreach( (float time, string method) in inEvents )
			clip.AddEvent( new AnimationEvent { time = time, functionName = method } );
		return clip;
	}

	// A scene object drawn by a mesh renderer with its material.
	private static T Drawn<T>( GameObject inParent, string inName ) where T : Component
	{
		MeshRenderer renderer = Program.Child<MeshRenderer>( inParent, inName );
		renderer.sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
		renderer.gameObject.AddComponent<MeshFilter>();
		return renderer.gameObject.AddComponent<T>();
	}

	// The koi pond, seen by the main camera, with its floor, the portal symbols its gems open and the flowers that bear its treasures.
	private static PondClass Pond( GameObject inParent, Camera inCamera )
	{
		PondClass pond = Program.Child<PondClass>( inParent, "Pond" );
		Program.SetField( pond, "_mainSceneCamera", inCamera );
		Program.SetField( pond, "_pondBoundary", Drawn<PondBoundaryClass>( pond.gameObject, "PondBoundary" ) );
		Program.SetField( pond, "_clickTapHolder", Fill( Program.Child<ClickTapClass>( pond.gameObject, "ClickTap" ) ).gameObject );
		Program.Child<FloorTexturedClass>( pond.gameObject, "Floor" );
		GameObject symbols = Program.Child<Transform>( pond.gameObject, "Symbols" ).gameObject;
		for( int i = 0; i < 2; ++i )
			Fill( Program.Child<DecorationPondSymbolClass>( symbols, "Portal" + i ) );
		Program.SetField( pond, "_symbolHolder", symbols );
		GameObject flowers = Program.Child<Transform>( pond.gameObject, "Flowers" ).gameObject;
		for( int i = 0; i < 3; ++i )
			Flower( flowers, "Flower" + i );
		Program.SetField( pond, "_flowerHolder", flowers );
		foreach( string treasure in new[] { "SpeedEnergy", "AgilityEnergy", "PearlSparkle" } )	// the treasures a flower shows
			Prefab<Animation>( treasure );
		return Fill( pond );
	}

	// A treasure flower: its mesh drawn with its material; its opening clip shows the treasure it bears.
	private static void Flower( GameObject inParent, string inName )
	{
		FlowerTreasureClass flower = Program.Child<FlowerTreasureClass>( inParent, inName );
		SkinnedMeshRenderer mesh = Program.Child<SkinnedMeshRenderer>( flower.gameObject, "Mesh" );
		mesh.sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
		Program.SetField( flower, "_flowerMesh", mesh );
		Animation open = flower.gameObject.AddComponent<Animation>();	// played as the koi comes near
		open.clip = Clip( "FlowerOpen", 1f, ( 0.5f, "ShowTreasure" ) );
		open.playAutomatically = false;
		Fill( flower );
	}

	// The zen pond: its boundary and caustics drawn by mesh renderers, eight decoration layers and the decoration
	// prefab (with its ripple and smoke particle prefabs); the editing tool's rotation knob stands off its centre.
	private static void ZenPond( GameObject inParent )
	{
		ZenPondClass pond = Program.Child<ZenPondClass>( inParent, "ZenPond" );
		pond.gameObject.SetActive( false );
		Program.SetField( pond, "_pondBoundary", Drawn<PondBoundaryClass>( pond.gameObject, "PondBoundary" ) );
		Program.SetField( pond, "_causticSprite", Drawn<WaterCausticClass>( pond.gameObject, "Caustic" ) );
		Program.SetField( pond, "_colourGradient", Drawn<WaterCausticClass>( pond.gameObject, "ColourGradient" ) );
		ZenPondDecorationManagerClass decorations = pond.gameObject.AddComponent<ZenPondDecorationManagerClass>();
		Program.SetField( decorations, "_layerList", Enumerable.Range( 0, 8 ).Select( i => Program.Child<Transform>( pond.gameObject, "Layer" + i ) ).ToList() );
		ZenPondDecorationClass prefab = Prefab<ZenPondDecorationClass>( "Decoration" );
		( (GameObject)Program.Field( prefab, "_rippleParticlePrefab" ) ).AddComponent<ParticleSystem>();
		( (GameObject)Program.Field( prefab, "_smokeParticlePrefab" ) ).AddComponent<ParticleSystem>();
		Program.SetField( decorations, "_decorationPrefab", prefab );
		DecorationEditingToolClass tool = (DecorationEditingToolClass)Program.Field( Fill( pond ).GetComponent<ZenPondTouchHandlerClass>(), "_editingTool" );
		( (SpriteRenderer)Program.Field( tool, "_rotationKnobSprite" ) ).transform.localPosition = Vector3.right * 100f;
	}

	private static T Find<T>() where T : Component
	{
		return Controller.GetComponentInChildren<T>( true );
	}

	// Parts of its own that the scene gives a screen, in a list.
	private static List<T> Parts<T>( Component inOwner, string inName, int inCount ) where T : Component
	{
		return Enumerable.Range( 0, inCount ).Select( i => Fill( Program.Child<T>( inOwner.gameObject, inName + i ) ) ).ToList();
	}

	// What the scene gives some screens beyond one part of each kind: rows, lists of parts, diagrams, headers and
	// buttons in their panels, list item prefabs.
	private static void ScreenParts()
	{
		PopupLevelUnlockClass crafting = Find<PopupLevelUnlockClass>();
		Program.SetField( crafting, "_unlockEquationRowList", Parts<CraftPanelClass>( crafting, "Row", 4 ) );
		foreach( ScreenPanelBaseClass screen in new ScreenPanelBaseClass[] { Find<PopupNewEggClass>(), Find<ScreenEggDetailsClass>() } )
		{
			PossibleOffspringsDiagramClass diagram = Program.Child<PossibleOffspringsDiagramClass>( screen.gameObject, "OffspringsDiagram" );
			for( int i = 0; i < 10; ++i )	// two parents, eight offspring with their ticks
			{
				GameObject slot = Program.Child<Transform>( diagram.gameObject, i < 2 ? "Parent" + i : "Offspring" + i ).gameObject;
				if( i >= 2 )
					Program.Child<Image>( slot, "Tick" );
				UnityEngine.Object.Instantiate( _koi.gameObject, slot.transform );
			}
			Program.SetField( screen, "_offspringsDiagram", Fill( diagram ) );
		}
		ScreenEggDetailsClass egg = Find<ScreenEggDetailsClass>();	// its Hatch Koi button sits in a holder shown once the egg is ready
		Program.SetField( egg, "_hatchReadyKoiButton", Fill( Program.Child<RipplingButtonClass>( Program.Child<Transform>( egg.gameObject, "HatchReadyKoi" ).gameObject, "_hatchReadyKoiButton" ) ) );

		ScreenZenPondClass zen = Find<ScreenZenPondClass>();
		Transform panel = Program.Child<Transform>( zen.gameObject, "DecorationButtonPanel" );
		Program.SetField( zen, "_decorationButtonPanel", panel );
		foreach( string button in new[] { "_cancelButton", "_removeDecorationButton", "_placeAnotherButton", "_confirmButton", "_buyButton" } )
			Program.SetField( zen, button, Fill( Program.Child<RipplingButtonClass>( panel.gameObject, button ) ) );
		Program.SetField( zen, "_currencyBox", Fill( Program.Child<HeaderEssenceClass>( zen.gameObject, "EssenceHeader" ) ) );
		PopupUnlockMyPond unlock = Find<PopupUnlockMyPond>();
		Program.SetField( unlock, "_decorationImages", Parts<Image>( unlock, "Decoration", 3 ).ToArray() );
		ScreenShopDecorationClass shop = Find<ScreenShopDecorationClass>();
		Toggle essence = Program.Child<Toggle>( shop.gameObject, "Toggle_Essence" );
		essence.group = Program.Child<ToggleGroup>( shop.gameObject, "Tabs" );
		Program.SetField( shop, "_decorationToggles", new List<Toggle> { essence } );
		Program.SetField( shop, "_listItemDecoration", Prefab<ListItemDecorationClass>( "ListItemDecoration", item =>
		{
			Program.SetField( item, "_buttonGlow", Program.Child<EasyMonoBehaviour>( item.gameObject, "Glow" ) );
			Program.SetField( item, "_decorationImages", Parts<Image>( item, "Decoration", 3 ).ToArray() );
		} ).gameObject );

		Prefab<ListItemFishSlotClass>( "ListItemFishSlot" );
		ScreenFishDetailsClass details = Find<ScreenFishDetailsClass>();
		Program.SetField( details, "PortalSymbols", Parts<Toggle>( details, "PortalSymbols", 8 ) );
		Program.SetField( details, "AbilityBoostButtons", Parts<Button>( details, "AbilityBoostButtons", 2 ) );
		Program.SetField( details, "AbilityInfoButtons", Parts<Toggle>( details, "AbilityInfoButtons", 3 ) );
		Program.SetField( details, "ProgressBarList", Parts<StatBarClass>( details, "ProgressBarList", 3 ) );
		foreach( StatBarClass bar in (List<StatBarClass>)Program.Field( details, "ProgressBarList" ) )
			( (RectTransform)Program.Field( bar, "ValueBar" ) ).gameObject.AddComponent<Image>();
		Program.SetField( details, "ProgressValueMax", Parts<Text>( details, "ProgressValueMax", 3 ) );
		Program.SetField( details, "ProgressAddPoint", Parts<PulsingButtonClass>( details, "ProgressAddPoint", 3 ) );
		PulsingButtonClass reset = Program.Child<PulsingButtonClass>( details.gameObject, "AbilityPointsResetButton" );
		Program.Child<Image>( reset.gameObject, "Icon" );
		Program.SetField( details, "AbilityPointsResetButton", Fill( reset ) );
		InputField name = Fill( Program.Child<InputField>( details.gameObject, "FishNameTextInput" ) );
		name.gameObject.AddComponent<Image>();
		Program.SetField( details, "FishNameTextInput", name );
		ScreenGiftingKoiClass gifting = Find<ScreenGiftingKoiClass>();
		ListCollectionGiftFriendsClass friends = Program.Child<ListCollectionGiftFriendsClass>( gifting.gameObject, "Friends" );
		Program.SetField( friends, "_listItemFriendPrefab", Prefab<ListItemAddFriendClass>( "ListItemAddFriend" ).gameObject );
		Program.SetField( gifting, "_listCollection", friends );

		PopupSupportClass support = Find<PopupSupportClass>();
		Text log = Program.Child<Text>( support.gameObject, "Log" );
		log.gameObject.AddComponent<ContentSizeFitter>();	// the log fits its text
		Program.SetField( support, "_log", log );
		Prefab<ListItemAccountClass>( "ListItemAccount" );
		Lists();
		MenuParts();
	}

	// The list item prefabs that the screens make copies of, and the lists that the scene holds with their own items.
	private static void Lists()
	{
		ListItemRanking ranking = Prefab<ListItemRanking>( "ListItemRanking" );
		Program.SetField( Find<ScreenFriendsClass>(), "_rankingListItemPrefab", ranking.gameObject );
		ListCollectionFriendsClass friends = Program.Child<ListCollectionFriendsClass>( Find<PopupAddFriendsClass>().gameObject, "FriendsList" );
		Program.SetField( friends, "_listItemFriendPrefab", Program.Field( Find<ListCollectionGiftFriendsClass>(), "_listItemFriendPrefab" ) );	// its own list, the same row
		Program.SetField( Find<PopupAddFriendsClass>(), "_listCollection", friends );
		Prefab<ListItemInboxItemClass>( "ListItemInboxItem" );
		foreach( Graphic part in Prefab<ListItemNewsItemClass>( "ListItemNewsItem" ).GetComponentsInChildren<Graphic>( true ) )	// its labels and images sized by layout elements
			part.gameObject.AddComponent<LayoutElement>();
		Prefab<ListItemShopItemClass>( "ListItemBoost", item => item.gameObject.AddComponent<RipplingButtonClass>() );
		Prefab<ListItemRandomKoiNormalClass>( "ListItemRandomNormalKoi", item => item.gameObject.AddComponent<RipplingButtonClass>() );
		Prefab<ListItemRandomKoiCollectorsClass>( "ListItemRandomCollectorsKoi", item => item.gameObject.AddComponent<RipplingButtonClass>() );
		Prefab<ListItemCollectionPatternClass>( "ListItemCollectionPattern", item =>
		{
			RewardsPanelClass rewards = Program.Child<RewardsPanelClass>( item.gameObject, "RewardsPanel" );
			foreach( string icon in new[] { "_rewardDragon", "_rewardPearl" } )	// the dragon points and pearls it gives with their counts (a pattern gives no awakens)
			{
				Image image = Program.Child<Image>( rewards.gameObject, icon );
				Program.Child<Text>( image.gameObject, "Count" );
				Program.SetField( rewards, icon, image );
			}
			Program.SetField( item, "_rewardsPanel", rewards );
		} );
		Prefab<ListItemCollectionColourClass>( "ListItemCollectionColour" );
		ListCollectionBaseClass eggs = Program.Child<ListCollectionBaseClass>( Find<ScreenEggsClass>().gameObject, "EggsList" );
		foreach( ListItemEggsClass egg in Enumerable.Range( 0, GameClass.MAX_EGG_SLOTS ).Select( i => Program.Child<ListItemEggsClass>( eggs.gameObject, "Egg" + i ) ) )
		{
			egg.gameObject.AddComponent<LayoutElement>();
			RectTransform slot = Program.Child<RectTransform>( egg.gameObject, "_slotData" );
			Program.SetField( egg, "_slotData", slot );
			Program.SetField( egg, "_uiEgg", Fill( Program.Child<EggClass>( slot.gameObject, "Egg" ) ) );
			// each label and the bar sit in the part that shows them: the empty slot, or the egg's slot's ready, countdown and progress parts
			RectTransform empty = Program.Child<RectTransform>( egg.gameObject, "_slotEmpty" );
			Program.SetField( egg, "_slotEmpty", empty );
			Program.SetField( egg, "_emptyText", Part( typeof( Text ), empty.gameObject, "_emptyText" ) );
			foreach( (string part, string shown, Type type) in new[] { ( "_slotDataReady", "_slotDataReadyText", typeof( Text ) ), ( "_slotDataCountdown", "_slotDataCountdownText", typeof( Text ) ), ( "_slotDataProgress", "_slotDataProgressBarGauge", typeof( Gauge ) ) } )
			{
				GameObject shows = Program.Child<Transform>( slot.gameObject, part ).gameObject;
				Program.SetField( egg, part, shows );
				Program.SetField( egg, shown, Part( type, shows, shown, true ) );
			}
			Fill( egg );
			Program.SetField( egg, "_uiEgg", null );	// found in its slot once the slot shows an egg
		}
		GameObject pearl = Prefab<ListItemPearlsClass>( "ListItemPearls" ).gameObject;
		GameObject essence = Prefab<ListItemEssenceClass>( "ListItemEssence" ).gameObject;
		foreach( ScreenPanelBaseClass store in new ScreenPanelBaseClass[] { Find<ScreenShopGetPearlsClass>(), Find<PopupGetPearlsClass>(), Find<ScreenShopGetEssencesClass>(), Find<PopupGetEssenceClass>() } )
		{
			bool pearls = store is ScreenShopGetPearlsClass || store is PopupGetPearlsClass;
			ListControlPremiumShopBaseClass list = pearls ? (ListControlPremiumShopBaseClass)Program.Child<ListControlGetPearlsClass>( store.gameObject, "PearlsList" ) : Program.Child<ListControlGetEssencesClass>( store.gameObject, "EssenceList" );
			Program.SetField( list, "_listItemPrefab", pearls ? pearl : essence );
			if( store is PopupGetCurrencyBaseClass )
			{
				Program.SetField( store, "_listControl", list );
				Program.SetField( store, "_currencyBox", Fill( pearls ? (HeaderCurrencyBaseClass)Program.Child<HeaderPremiumCurrencyClass>( store.gameObject, "CurrencyBox" ) : Program.Child<HeaderEssenceClass>( store.gameObject, "CurrencyBox" ) ) );
			}
		}
	}

	// Parts of the menus that the builder cannot guess: button lists, the colour swatches, the headers' buttons, the
	// share object.
	private static void MenuParts()
	{
		ScreenZalviVoClass about = Find<ScreenZalviVoClass>();
		Program.SetField( about, "_socialButtonGroup", Parts<Button>( about, "SocialButton", 4 ) );
		Program.SetField( about, "_legalButtonGroup", Parts<Button>( about, "LegalButton", 2 ) );
		ScreenShopRandomKoiClass randomKoi = Find<ScreenShopRandomKoiClass>();
		Program.SetField( randomKoi, "_spotColors", Parts<Image>( randomKoi, "SpotColour", GeneticsClass.NUMBER_SPOT_COLOR ).ToArray() );
		foreach( ScreenPanelBaseClass screen in new ScreenPanelBaseClass[] { Find<ScreenPondClass>(), Find<ScreenDragonPondClass>() } )
		{
			RipplingButtonClass back = Fill( Program.Child<RipplingButtonClass>( screen.gameObject, "BackButton" ) );
			Program.SetField( screen, "_backButton", back );
			ScreenHeaderBaseClass header = screen is ScreenPondClass ? (ScreenHeaderBaseClass)Program.Child<ScreenPondHeaderClass>( screen.gameObject, "Header" ) : Program.Child<ScreenDragonPondHeaderClass>( screen.gameObject, "Header" );
			back.transform.SetParent( header.transform );
			Program.SetField( header, "_headerButtons", new Button[] { back } );	// the header's back (menu) button
			if( screen is ScreenDragonPondClass )
				Program.SetField( screen, "_dragonPondHeader", header );
			Fill( header );
		}
		ZKNativeShare share = Program.Child<ZKNativeShare>( Controller.gameObject, "NativeShare" );	// the koi details' share picture
		Program.SetField( share, "_dragonUIImage", Fill( Program.Child<DragonImageClass>( share.gameObject, "Dragon" ) ) );
		Fill( share );
	}

	// The handlers that the scene names on buttons, switches and fields (persistent listeners: a list item's copies call
	// their own): the platform's awards and leaderboards buttons sit in its button group, the koi's name label takes a tap.
	private static void Listeners()
	{
		ListItemInboxItemClass inbox = _prefabs.GetComponentInChildren<ListItemInboxItemClass>( true );
		ListItemRanking ranking = _prefabs.GetComponentInChildren<ListItemRanking>( true );
		ListItemAddFriendClass friend = _prefabs.GetComponentInChildren<ListItemAddFriendClass>( true );
		GemCraftingButtonControllerClass gem = Find<GemCraftingButtonControllerClass>();
		ScreenAchievementsClass awards = Find<ScreenAchievementsClass>();
		ScreenFriendsClass rankings = Find<ScreenFriendsClass>();
		ScreenFishDetailsClass details = Find<ScreenFishDetailsClass>();
		ScreenSettingsClass settings = Find<ScreenSettingsClass>();
		PopupAccountLoginClass login = Find<PopupAccountLoginClass>();
		foreach( (UnityEventBase sent, UnityAction handler) in new (UnityEventBase, UnityAction)[] {
			( gem.GetComponent<Button>().onClick, gem.GemButtonTriggered ),
			( ( (Button)Program.Field( inbox, "_acceptButton" ) ).onClick, inbox.AcceptItemHandler ),
			( ( (Button)Program.Field( inbox, "_deleteButton" ) ).onClick, inbox.DeleteItemHandler ),
			( ( (Button)Program.Field( ranking, "_actionButton" ) ).onClick, ranking.ActionButtonHandler ),
			( ( (Button)Program.Field( friend, "_actionButton" ) ).onClick, friend.ActionButtonHandler ),
			( ( (Button)Program.Field( friend, "_deleteButton" ) ).onClick, friend.DeleteFriendHandler ),
			( Fill( Program.Child<Button>( (GameObject)Program.Field( awards, "_gpgsButtonGroup" ), "AchievementsButton" ) ).onClick, awards.AchievementsButtonHandler ),
			( Fill( Program.Child<Button>( (GameObject)Program.Field( rankings, "_gpgsButtonGroup" ), "LeaderboardsButton" ) ).onClick, rankings.LeaderboardsButtonHandler ),
			( ( (Text)Program.Field( details, "FishNameLabel" ) ).gameObject.AddComponent<Button>().onClick, details.FishNameLabelTouchTriggeredHandler ),
			( ( (Button)Program.Field( details, "AbilityPointsResetButton" ) ).onClick, details.ResetAbilityPointsTriggered ),
			( ( (Toggle)Program.Field( settings, "_gameServicesQuestionMark" ) ).onValueChanged, settings.HandleGameCenterQuestionMarkClicked ),
			( ( (Toggle)Program.Field( login, "_gameServicesQuestionMark" ) ).onValueChanged, login.HandleGameCenterQuestionMarkClicked ) } )
			sent.AddPersistentListener( handler );
		List<PulsingButtonClass> addPoint = (List<PulsingButtonClass>)Program.Field( details, "ProgressAddPoint" );
		for( int i = 0; i < addPoint.Count; ++i )
			addPoint[i].onClick.AddPersistentListener( details.AddPointButtonTriggered, i );
		foreach( Toggle info in (List<Toggle>)Program.Field( details, "AbilityInfoButtons" ) )
			info.onValueChanged.AddPersistentListener( details.InfoButtonTriggered, info );
		( (InputField)Program.Field( details, "FishNameTextInput" ) ).onEndEdit.AddPersistentListener( details.FishNameTextEnterKeyHandler );
	}

	private static readonly Dictionary<Type, Component> _sceneParts = new Dictionary<Type, Component>();
	private static bool _sharing;

	// The components a script asks of its own object or of its children (GetComponent<T>, GetComponentInChildren<T>...),
	// read from its code: the scene gives them to it.
	private static IEnumerable<KeyValuePair<Type, bool>> AskedParts( Type inType )
	{
		for( Type type = inType; type != null && type.Assembly == typeof( GameClass ).Assembly; type = type.BaseType )
			foreach( System.Reflection.MethodBase method in type.GetMethods( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly ) )
			{
				byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
				for( int i = 0; i + 5 < il.Length; ++i )
				{
					if( il[i] != 0x28 && il[i] != 0x6F )
						continue;
					System.Reflection.MethodBase called = null;
					try { called = type.Module.ResolveMethod( BitConverter.ToInt32( il, i + 1 ), type.GetGenericArguments(), null ); } catch( Exception ) { }
					if( called == null || !called.IsGenericMethod || !called.Name.StartsWith( "GetComponent" ) || il[i + 5] == 0x14 )	// ldnull next: a part it only checks for
						continue;
					Type asked = called.GetGenericArguments()[0];
					if( typeof( Component ).IsAssignableFrom( asked ) && !asked.IsAbstract && !typeof( Transform ).IsAssignableFrom( asked ) )
						yield return new KeyValuePair<Type, bool>( asked, called.Name != "GetComponent" );
				}
			}
	}

	// Parts that other scripts look for among the children of these.
	private static readonly Dictionary<Type, Type[]> _askedOf = new Dictionary<Type, Type[]>();

	private static bool FromPrefab( Type inType )
	{
		return typeof( ListItemBaseClass ).IsAssignableFrom( inType ) || inType.IsSubclassOf( typeof( CutsceneBaseClass ) ) || inType == typeof( ZenPondDecorationClass );
	}

	// Gives each empty serialized field what the scene would: a child object, one component of each of the game's
	// types that Play built (shared, as scene references to its managers are; its buttons, lists, glows and other UI
	// parts each their own, its koi pictures copies of the koi prefab), blank art, empty strings, arrays and lists. A button
	// has its image and label. The parts a component asks of its children are given a few levels deep, those of its own object always.
	private static int _fillDepth;

	public static T Fill<T>( T inComponent ) where T : Component
	{
		++_fillDepth;
		try { return FillFields( inComponent ); } finally { --_fillDepth; }
	}

	private static T FillFields<T>( T inComponent ) where T : Component
	{
		if( _sharing )
			_sceneParts[inComponent.GetType()] = inComponent;
		if( inComponent is Button && inComponent.GetComponent<Image>() == null )	// a button's image
			inComponent.gameObject.AddComponent<Image>();
		if( ( inComponent is Button || inComponent is CustomToggleButton ) && inComponent.GetComponentInChildren<Text>( true ) == null )	// its label; a switch's On and Off labels
			foreach( string label in inComponent is Button ? new[] { "Label" } : new[] { "On", "Off" } )
				Program.Child<Text>( inComponent.gameObject, label );
		if( inComponent is InputField input && input.placeholder == null )	// an input field's placeholder text
			input.placeholder = Program.Child<Text>( input.gameObject, "Placeholder" );
		Type[] askedOf;
		IEnumerable<KeyValuePair<Type, bool>> parts = AskedParts( inComponent.GetType() );
		if( _askedOf.TryGetValue( inComponent.GetType(), out askedOf ) )
			parts = parts.Concat( askedOf.Select( t => new KeyValuePair<Type, bool>( t, true ) ) );
		foreach( KeyValuePair<Type, bool> asked in parts.Where( a => !FromPrefab( a.Key ) && ( !a.Value || _fillDepth < 4 ) ).Distinct().ToList() )
		{
			if( asked.Value && !inComponent.GetComponentsInChildren<Component>( true ).Any( c => asked.Key.IsInstanceOfType( c ) ) )
				Part( asked.Key, inComponent.gameObject, asked.Key.Name, true );
			else if( !asked.Value && inComponent.GetComponent( asked.Key ) == null )
				Fill( inComponent.gameObject.AddComponent( asked.Key ) );
		}
		for( Type type = inComponent.GetType(); type != typeof( MonoBehaviour ) && type != null; type = type.BaseType )
		{
			foreach( System.Reflection.FieldInfo field in type.GetFields( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly ) )
			{
				if( field.IsInitOnly || ( !field.IsPublic && !field.IsDefined( typeof( SerializeField ), false ) ) || field.IsDefined( typeof( NonSerializedAttribute ), false ) || field.GetValue( inComponent ) != null )
					continue;
				object value = Part( field.FieldType, inComponent.gameObject, field.Name );
				if( value != null )
					field.SetValue( inComponent, value );
			}
		}
		return inComponent;
	}

	private static object Part( Type inType, GameObject inParent, string inName, bool inOwn = false )
	{
		Component shared;
		if( inType == typeof( string ) )
			return string.Empty;
		if( inType.IsArray )
			return Array.CreateInstance( inType.GetElementType(), 0 );
		if( inType.IsGenericType && inType.GetGenericTypeDefinition() == typeof( System.Collections.Generic.List<> ) )
			return Activator.CreateInstance( inType );
		if( inType == typeof( GameObject ) )
			return Program.Child<Transform>( inParent, inName ).gameObject;
		if( inType == typeof( Transform ) || inType == typeof( RectTransform ) )
			return Program.Child<Transform>( inParent, inName );
		if( inType == typeof( Sprite ) )
			return Sprite.Create( new Texture2D( 1, 1 ), new Rect( 0, 0, 1, 1 ), Vector2.zero );
		if( inType == typeof( Texture2D ) || inType == typeof( Texture ) )
			return new Texture2D( 1, 1 );
		if( inType == typeof( Material ) )
			return new Material( Shader.Find( "Sprites/Default" ) );
		if( !typeof( Component ).IsAssignableFrom( inType ) || inType.IsAbstract || FromPrefab( inType ) )
			return null;
		if( inType == typeof( FishAnimationClass ) && _koi != null )
			return UnityEngine.Object.Instantiate( _koi.gameObject, inParent.transform ).GetComponent<FishAnimationClass>();
		if( !inOwn && inType.Assembly == typeof( GameClass ).Assembly && !typeof( UnityEngine.EventSystems.UIBehaviour ).IsAssignableFrom( inType ) && !typeof( ListCollectionBaseClass ).IsAssignableFrom( inType ) && inType != typeof( EasyMonoBehaviour ) && _sceneParts.TryGetValue( inType, out shared ) && shared != null )
			return shared;
		GameObject child = new GameObject( inName );
		child.SetActive( false );
		child.transform.SetParent( inType.Assembly == typeof( GameClass ).Assembly ? inParent.transform : Program.Child<Transform>( inParent, inName + "Holder" ) );	// UI parts sit in their own holder
		Component part = child.AddComponent( inType );
		Fill( part );
		child.SetActive( true );
		return part;
	}
}
