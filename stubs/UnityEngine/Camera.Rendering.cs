// Stand-in for the Unity engine's Camera, its rendering side: the cameras in the scene, their clear
// settings, and the frame's render, which draws nothing but gives the camera's scripts
// OnPreRender and OnPostRender after LateUpdate as the engine does.
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public partial class Camera
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}

		public static Camera[] allCameras
		{
			get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray(); }
		}

		private void LateUpdate()
		{
			foreach (Component c in gameObject.GetComponents<MonoBehaviour>()) Lifecycle.Call(c, "OnPreRender");
			foreach (Component c in gameObject.GetComponents<MonoBehaviour>()) Lifecycle.Call(c, "OnPostRender");
		}
	}
}
