using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]
[assembly: TestCollectionOrderer( "PlayLastOrderer", "ZenKoi.Tests" )]

// The played game keeps running in the background of the process: the tests that play it (collection
// "Played game") run last.
public class PlayLastOrderer : ITestCollectionOrderer
{
	public IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections( IEnumerable<Xunit.Abstractions.ITestCollection> inCollections )
	{
		return inCollections.OrderBy( c => c.DisplayName == "Played game" ).ThenBy( c => c.DisplayName );
	}
}

// The game boots once per test run, as the start boots it, but with the game server stand-in down at first:
// the game shows its retry alert, the server comes up and Retry carries the boot on to the main scene.
// Play() then builds the main scene's objects as the scene would hold them (engine scenes are not part of this
// project): GameController, canvases, every screen and popup, the pond, the dragon realm and the prefabs they make.
public static class TestGame
{
	public static GameServer.GameServerStandIn Server;
	public static string AlertWhileServerDown;

	public static void Boot()
	{
		if( Server != null )
			return;
		Server = new GameServer.GameServerStandIn();
		Server.Start();
		string rootUrl = Server.RootURL;
		Server.Stop();
		Program.LoadLoadingScene( rootUrl );
		Assert.True( RunUntil( () => AlertManager.Alerts.Count > 0, 600 ) );
		AlertClass alert = AlertManager.Alerts[0];
		AlertWhileServerDown = alert.Message;
		Server.Start( new Uri( rootUrl ).Port );
		alert.PressButton( 0 );
		Assert.True( RunUntil( () => SceneManager.GetSceneByName( ZKGameInitialiser.MAIN_SCENE_NAME ).isLoaded, 3000 ) );
	}

	public static GameController Controller;

	// The main scene's objects that the game waits for (GameController, its canvases and screen navigator, the pond),
	// built as the scene holds them; runs frames until GameClass.StartGame has run.
	public static void Play()
	{
		Boot();
		if( Controller != null )
			return;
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
		Program.SetField( Controller, "_pondObj", Pond( main ) );
		Program.Child<UnityEngine.UI.Image>( Controller.ScreenCanvas.gameObject, "DamageFrame" ).gameObject.AddComponent<DamageFrameClass>();
		Prefab<YieldEggAnimationClass>( "YieldEgg" ).gameObject.AddComponent<Animation>();
		Prefab<UnityEngine.UI.Image>( "UiImage" ).gameObject.AddComponent<EasyMonoBehaviour>();
		Prefab<EggClass>( "EggForScene" );
		Koi();
		DragonRealm( main );
		foreach( Type screen in typeof( ScreenPanelBaseClass ).Assembly.GetTypes().Where( t => t.IsSubclassOf( typeof( ScreenPanelBaseClass ) ) && !t.IsAbstract ) )
		{
			bool popup = screen.IsSubclassOf( typeof( PopupBaseClass ) );
			Canvas canvas = popup ? Controller.PopupCanvas : Controller.ScreenCanvas;
			GameObject go = new GameObject( ( popup ? "Popup_" : "Screen_" ) + screen.Name );
			go.SetActive( !popup );	// popups wait hidden in the scene
			go.transform.SetParent( canvas.transform );
			Fill( (Component)go.AddComponent( screen ) );
		}
		bool started = false;
		GameClass.Obj.StartGameEvent += ( o, e ) => started = true;
		main.SetActive( true );
		Func<AlertClass> purchasesNote = () => AlertManager.Alerts.Find( a => a.Title == "In-App Purchases" );
		Assert.True( RunUntil( () => started || purchasesNote() != null, 3000 ), string.Join( "; ", AlertManager.Alerts.Select( a => a.Message ) ) );
		if( !started )	// a new player is told first that the game holds in-app purchases
			purchasesNote().PressButton( 0 );
		Assert.True( RunUntil( () => started, 300 ) );
		Engine.Frames( 10 );
		Assert.Empty( Engine.Exceptions );
	}

	private static GameObject _prefabs;

	// A prefab of the game's (its art is blank here) that PrefabInstantiator makes copies of by name.
	public static T Prefab<T>( string inName ) where T : Component
	{
		if( _prefabs == null )
		{
			_prefabs = new GameObject( "Prefabs" );
			_prefabs.SetActive( false );
			UnityEngine.Object.DontDestroyOnLoad( _prefabs );
		}
		T prefab = Fill( Program.Child<T>( _prefabs, inName ) );
		GameObject[] known = (GameObject[])Program.Field( PrefabInstantiator.Obj, "_prefabs" );
		Program.SetField( PrefabInstantiator.Obj, "_prefabs", known.Append( prefab.gameObject ).ToArray() );
		return prefab;
	}

	// The koi prefab: its skinned body bends along a spine of twelve bones.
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
	}

	private static void DragonRealm( GameObject inParent )
	{
		DragonPondClass realm = Program.Child<DragonPondClass>( inParent, "DragonPond" );
		realm.gameObject.SetActive( false );
		Program.SetField( realm, "_spaceGradient", Drawn<SpaceGradient>( realm.gameObject, "SpaceGradient" ) );
		Program.SetField( realm, "_distortionField", Drawn<SpaceDistortionField>( realm.gameObject, "DistortionField" ) );
		Program.SetField( realm, "_pondBoundary", Drawn<DragonPondBoundaryClass>( realm.gameObject, "PondBoundary" ) );
		SpaceDistortionEffect effect = Program.Child<Camera>( realm.gameObject, "SpaceCamera" ).gameObject.AddComponent<SpaceDistortionEffect>();
		Program.SetField( realm, "_distortionEffect", effect );
		Program.SetField( realm, "_starsHolder", Program.Child<ParticleSystem>( realm.gameObject, "Stars" ).gameObject );
		Fill( effect );
		Fill( realm ).gameObject.SetActive( true );
	}

	// A scene object drawn by a mesh renderer with its material.
	private static T Drawn<T>( GameObject inParent, string inName ) where T : Component
	{
		MeshRenderer renderer = Program.Child<MeshRenderer>( inParent, inName );
		renderer.sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
		renderer.gameObject.AddComponent<MeshFilter>();
		return renderer.gameObject.AddComponent<T>();
	}

	private static PondClass Pond( GameObject inParent )
	{
		PondClass pond = Program.Child<PondClass>( inParent, "Pond" );
		Program.SetField( pond, "_pondBoundary", Drawn<PondBoundaryClass>( pond.gameObject, "PondBoundary" ) );
		Program.SetField( pond, "_clickTapHolder", Fill( Program.Child<ClickTapClass>( pond.gameObject, "ClickTap" ) ).gameObject );
		return Fill( pond );
	}

	private static readonly System.Collections.Generic.Dictionary<Type, Component> _sceneParts = new System.Collections.Generic.Dictionary<Type, Component>();

	// The components a script asks of its own object or of its children (GetComponent<T>, GetComponentInChildren<T>...),
	// read from its code: the scene gives them to it.
	private static System.Collections.Generic.IEnumerable<KeyValuePair<Type, bool>> AskedParts( Type inType )
	{
		for( Type type = inType; type != null && type.Assembly == typeof( GameClass ).Assembly; type = type.BaseType )
			foreach( System.Reflection.MethodBase method in type.GetMethods( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly ) )
			{
				byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
				for( int i = 0; i + 4 < il.Length; ++i )
				{
					if( il[i] != 0x28 && il[i] != 0x6F )
						continue;
					System.Reflection.MethodBase called = null;
					try { called = type.Module.ResolveMethod( BitConverter.ToInt32( il, i + 1 ), type.GetGenericArguments(), null ); } catch( Exception ) { }
					if( called == null || !called.IsGenericMethod || !called.Name.StartsWith( "GetComponent" ) )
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
	// types (shared, as scene references to its managers are; its buttons and other UI parts each their own),
	// blank art, empty strings, arrays and lists.
	private static int _fillDepth;

	public static T Fill<T>( T inComponent ) where T : Component
	{
		++_fillDepth;
		try { return FillFields( inComponent ); } finally { --_fillDepth; }
	}

	private static T FillFields<T>( T inComponent ) where T : Component
	{
		_sceneParts[inComponent.GetType()] = inComponent;
		Type[] askedOf;
		IEnumerable<KeyValuePair<Type, bool>> parts = AskedParts( inComponent.GetType() );
		if( _askedOf.TryGetValue( inComponent.GetType(), out askedOf ) )
			parts = parts.Concat( askedOf.Select( t => new KeyValuePair<Type, bool>( t, true ) ) );
		foreach( KeyValuePair<Type, bool> asked in parts.Where( a => !FromPrefab( a.Key ) && _fillDepth < 4 ).Distinct().ToList() )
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
		if( !inOwn && inType.Assembly == typeof( GameClass ).Assembly && !typeof( UnityEngine.EventSystems.UIBehaviour ).IsAssignableFrom( inType ) && _sceneParts.TryGetValue( inType, out shared ) && shared != null )
			return shared;
		GameObject child = new GameObject( inName );
		child.SetActive( false );
		child.transform.SetParent( inType.Assembly == typeof( GameClass ).Assembly ? inParent.transform : Program.Child<Transform>( inParent, inName + "Holder" ) );	// UI parts sit in their own holder
		Component part = child.AddComponent( inType );
		Fill( part );
		child.SetActive( true );
		return part;
	}

	// Runs frames until the condition holds; false if it did not within the given frames.
	public static bool RunUntil( Func<bool> inCondition, int inMaxFrames )
	{
		for( int frame = 0; frame < inMaxFrames; ++frame )
		{
			if( inCondition() )
				return true;
			Engine.Frame();
			System.Threading.Thread.Sleep( 1 );
			Assert.Empty( Engine.Exceptions );
		}
		return inCondition();
	}
}
