// Stand-in for the Unity engine's SceneManagement: scenes are not written, so loading one only
// drops the objects not kept across loads, makes its name the active scene's and tells sceneLoaded,
// whose listener (the host) makes that scene's objects.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static string _active = "Boot";

		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static void SetActive(string name)
		{
			_active = name;
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = _active };
		}

		public static void LoadScene(string name)
		{
			Headless.Scene.UnloadSceneObjects();
			SetActive(name);
			sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
		}
	}
}
