// Stand-in for the Unity engine's SceneManagement: scenes are not written, so loading one only
// drops the objects not kept across loads and makes its name the active scene's.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static string _active = "Boot";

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
		}
	}
}
