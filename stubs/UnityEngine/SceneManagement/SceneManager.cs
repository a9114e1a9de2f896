// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene loading. The project holds no scenes, so
// a scene loads empty (its objects are made by whoever plays the host's part) and completes on the next frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		private static readonly List<Scene> _scenes = new List<Scene>();
		private static Scene _active;

		public static Scene GetActiveScene() { return _active; }

		public static bool SetActiveScene( Scene scene )
		{
			if( !scene.isLoaded )
				return false;
			_active = scene;
			return true;
		}

		public static Scene GetSceneByName( string name ) { return _scenes.Find( s => s.name == name ); }

		public static Scene CreateScene( string name )
		{
			Scene scene = new Scene { name = name, isLoaded = true };
			_scenes.Add( scene );
			if( !_active.isLoaded )
				_active = scene;
			return scene;
		}

		public static AsyncOperation LoadSceneAsync( string sceneName, LoadSceneMode mode )
		{
			AsyncOperation op = new AsyncOperation();
			Engine.FrameStarted += Load;
			void Load()
			{
				Engine.FrameStarted -= Load;
				if( mode == LoadSceneMode.Single )
					foreach( Scene s in _scenes.ToArray() )
						Unload( s.name );
				Scene scene = CreateScene( sceneName );
				if( mode == LoadSceneMode.Single )
					_active = scene;
				op.Complete();
			}
			return op;
		}

		/// <summary>
		/// Any loaded scene can be unloaded here, even the only one, which Unity refuses.
		/// </summary>
		public static bool UnloadScene( string sceneName )
		{
			return Unload( sceneName );
		}

		private static bool Unload( string sceneName )
		{
			int i = _scenes.FindIndex( s => s.name == sceneName );
			if( i < 0 )
				return false;
			_scenes.RemoveAt( i );
			foreach( GameObject go in Engine.AllObjects() )
				if( go.transform.parent == null && go.scene.name == sceneName && !Engine._dontDestroy.Contains( go ) )
					Engine.DestroyNow( go );
			return true;
		}

		public static void MoveGameObjectToScene( GameObject go, Scene scene ) { go.transform.root.gameObject._scene = scene; }

		internal static void Reset()
		{
			_scenes.Clear();
			_active = default( Scene );
		}
	}
}
