/*
 * Opens the prefab at PrefabPath as a window on the configured UILayer through WindowsManager
 * whenever OpenWindow is called.
 */
namespace Hail.UI
{
	using UnityEngine;


	public class OpenWindowComponent : MonoBehaviour
	{
		public string PrefabPath;
		public UILayer UILayer;
		
		public void OpenWindow()
		{
	        WindowsManager.Open(PrefabPath, this.UILayer, false);
		}
	}
}
