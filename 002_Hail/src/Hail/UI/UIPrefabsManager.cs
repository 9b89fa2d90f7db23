using UnityEngine;
using UnityEngine.UI;
using BELNEZA;
using static BELNEZA.AssetManager;

namespace Hail.UI {
	[ExecuteInEditMode]
	public class UIPrefabsManager
    {
		/// <summary>
		/// Async loads always go through the bundle path relative to "ui_bundle/"; when not playing
		/// or with no AssetManager nothing loads and the callback is never called.
		/// </summary>
		public static void LoadAsync(string prefab, System.Action<UnityEngine.Object> loadedCallback = null, bool permanentLoad = false)
		{
			LoadInternalAsync<GameObject>(prefab, loadedCallback, false, permanentLoad);
		}

		// Returns prefab instantiated => null if not found
        public static GameObject Load(string prefab, bool absolutePath = false, bool instantiate = true, bool resourceLoad = false, bool permanentLoad = false)
        {
			return LoadInternal<GameObject>(prefab, absolutePath, instantiate, resourceLoad, permanentLoad);	
        }

		// Returns a component from prefab outside of hierarchy that should be added manually (instantiated by default)
		public static T Load<T>(string prefab, bool absolutePath = false, bool resourceLoad = false, bool permanentLoad = false) where T : Object
		{
			return LoadInternal<T>(prefab, absolutePath, true, resourceLoad, permanentLoad);
		}

		/// <summary>
		/// Reads the sprite from the prefab's Image without instantiating it; null when the prefab
		/// or its Image is missing.
		/// </summary>
		public static Sprite LoadSprite(string prefab, bool absolutePath = false, bool resourceLoad = false, bool permanentLoad = false)
		{
			var img = LoadInternal<Image>(prefab, absolutePath, false, resourceLoad, permanentLoad);

			if(img == null)
			{
				return null;
			}

			return img.sprite;
		}

		// Async
		static void LoadInternalAsync<T>(string prefab, System.Action<UnityEngine.Object> loadedCallback, bool absolutePath, bool permanentLoad) where T : Object
		{
			GameObject goToLoad = null;

			// BELNEZA: only allow permanent loads if asking specifically to do so
			AssetStorage storageType = AssetStorage.TEMPORARY;
			if( permanentLoad )
			{
				storageType = AssetStorage.PERMANENT;
			}

			if(Application.isPlaying && AssetManager.Instance != null)
			{
				if(absolutePath)
				{
					AssetManager.Instance.LoadAsset(prefab + ".prefab", loadedCallback, storageType);
				}
				else
				{
					// BELNEZA: we don't have prefabs in resources (they are in the Bundles/assets/bundles/ui_bundle/Hail folder instead). use asset manager
                    AssetManager.Instance.LoadAsset("ui_bundle/" + prefab + ".prefab", loadedCallback, storageType);
				}
			}
		}

		// Internal Load
		static T LoadInternal<T>(string prefab, bool absolutePath, bool instantiate, bool resourceLoad, bool permanentLoad) where T : Object
        {
			GameObject goToLoad = null;

			// BELNEZA: only allow permanent loads if asking specifically to do so
			AssetStorage storageType = AssetStorage.TEMPORARY;
			if( permanentLoad )
			{
				storageType = AssetStorage.PERMANENT;
			}

			// resourceLoad takes priority and ignores absolutePath and the storage type.
			if(resourceLoad)
			{
				goToLoad = Resources.Load<GameObject>(prefab);
			}
			else if(Application.isPlaying && AssetManager.Instance != null)
			{
				if(absolutePath)
				{
					goToLoad = AssetManager.Instance.LoadAsset(prefab + ".prefab", storageType) as GameObject;
				}
				else
				{
                    // BELNEZA: we don't have prefabs in resources (they are in the Bundles/assets/bundles/ui_bundle folder instead). use asset manager
                    goToLoad = AssetManager.Instance.LoadAsset("ui_bundle/" + prefab + ".prefab", storageType) as GameObject;
                }
			}

			// Also reached in edit mode without resourceLoad, since bundle loading needs play
			// mode.
			if(goToLoad == null)
			{
				return null;
			}

			// BELNEZA: changed to be able to load either just a gameObject, otherwise trying to load the object by itself wouldnt work.
			// so now its either loading a gameobject and allowing instantiation or getting a component from a prefab (which will instantate it so its a bit sneaky but it works)
			
			// allow instantiation if enabled. If not, we dont support loading components
			if( instantiate )
			{
				goToLoad = Object.Instantiate(goToLoad);
				if(goToLoad == null)
				{
					return null;
				}
			}

			// if is looking for an instance of a Gameobject, we are done.
			if( typeof(T).Equals( typeof(GameObject) ) )
			{
				return goToLoad as T;
			}

			// if not, grab the components (which will only work if instantiated from a prefab)
			T componentOutput = goToLoad.GetComponent<T>();
			if(componentOutput == null)
			{
				if( instantiate )
				{
					// A copy made just to find the component is destroyed when the component is
					// absent, so nothing is left in the scene.
					Object.Destroy(goToLoad);
				}
				return null;
			}

            return componentOutput;
        }

		/// <summary>
		/// With bundles, the path is lower-cased before the lookup; without them, a file on disk
		/// under the bundle path is checked with the case unchanged.
		/// </summary>
		public static bool PrefabExists(string fullPath)
		{
			if( AssetManager.useBundles )
			{
				AssetBundle bundleRef = null;
				AssetManager.Instance.GetBundle("ui_bundle", out bundleRef);

				string path = "assets/bundles/" + fullPath.ToLower() + ".prefab";

				if (bundleRef != null && bundleRef.Contains(path))
				{
					return true;
				}

				return false;
			}

			return System.IO.File.Exists(AssetManager.Instance.GetBundlePath() + fullPath + ".prefab");
		}
	}
}
