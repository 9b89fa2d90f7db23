// Stand-in for the Unity engine's asset loading (Resources, AssetBundle, WWW, Caching, level loads):
// assets are read from the project's Assets folder, views as GameObject templates (see VIEWS.md).
using System;
using System.IO;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundleRequest : ResourceRequest
	{
	}

	/// <summary>Assets/Resources: a view, a text file or a placeholder for missing art.</summary>
	public static class Resources
	{
		private static string Root
		{
			get { return Path.Combine(Application.dataPath, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return Views.LoadAsset(Root, path, systemTypeInstance);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest request = new ResourceRequest { asset = Load(path) };
			request.Complete();
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	/// <summary>A folder StreamingAssets/Bundles/&lt;name&gt;; its assets are named
	/// "assets/bundles/&lt;name&gt;/&lt;path&gt;.prefab" for the view &lt;path&gt;.json.</summary>
	public class AssetBundle : Object
	{
		private readonly string _dir;

		internal AssetBundle(string dir)
		{
			_dir = dir;
			name = Path.GetFileName(dir);
		}

		private string Relative(string assetName)
		{
			string prefix = "assets/bundles/" + name.ToLowerInvariant() + "/";
			string n = assetName.Replace('\\', '/');
			return n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? n.Substring(prefix.Length) : n;
		}

		public Object LoadAsset(string name)
		{
			return Views.LoadAsset(_dir, Relative(name), typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			AssetBundleRequest request = new AssetBundleRequest { asset = LoadAsset(name) };
			request.Complete();
			return request;
		}

		public bool Contains(string name)
		{
			return Views.Find(_dir, Relative(name)) != null;
		}

		public string[] GetAllAssetNames()
		{
			return Directory.GetFiles(_dir, "*", SearchOption.AllDirectories)
				.Select(f => ("assets/bundles/" + name + "/" + Path.GetRelativePath(_dir, f).Replace('\\', '/')).ToLowerInvariant())
				.Select(n => n.EndsWith(".json") ? n.Substring(0, n.Length - 5) + ".prefab" : n).ToArray();
		}

		public Object[] LoadAllAssets()
		{
			return GetAllAssetNames().Select(LoadAsset).Where(o => o != null).ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	/// <summary>Reads local files only (a path or a file:// URL); done at once.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(path)) bytes = File.ReadAllBytes(path);
			else error = "Couldn't open file " + path;
		}

		private WWW()
		{
		}

		public override bool keepWaiting
		{
			get { return false; }
		}

		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public AssetBundle assetBundle { get; private set; }

		/// <summary>The bundle is the folder at the path; the version is not checked.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			return Directory.Exists(path) ? new WWW { assetBundle = new AssetBundle(path) } : new WWW { error = "Couldn't open bundle " + path };
		}

		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			return new AudioClip();
		}

		public void Dispose()
		{
		}
	}

	public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, WAV = 20 }

	public static class Caching
	{
		public static bool enabled { get; set; } = true;
		public static bool compressionEnabled { get; set; }

		public static bool ready
		{
			get { return true; }
		}

		public static bool CleanCache()
		{
			return true;
		}
	}

	public static partial class Application
	{
		/// <summary>Scenes are not written: loading one only drops what is not kept across loads.</summary>
		public static AsyncOperation LoadLevelAsync(string name)
		{
			Headless.Scene.UnloadSceneObjects();
			SceneManagement.SceneManager.SetActive(name);
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
