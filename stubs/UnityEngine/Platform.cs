// Stand-in for the Unity engine's Time, Debug, Application, Screen and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// In this stub this is the last deltaTime, unsmoothed, whereas Unity returns a smoothed
		/// value.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 1f / 3f;
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// In this stub this is the same as time and never resets, while Unity restarts it when a
		/// level loads.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }

		private static readonly System.Diagnostics.Stopwatch _sinceStart = System.Diagnostics.Stopwatch.StartNew();

		/// <summary>Real time since the start, as the device's clock runs, whatever the frames take.</summary>
		public static float realtimeSinceStartup { get { return (float)_sinceStart.Elapsed.TotalSeconds; } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
			time += deltaTime;
		}

		internal static void AdvanceFixed()
		{
			fixedTime += fixedDeltaTime;
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Always true in this stub, while Unity gives true only in the editor and in
			// development builds.
			get { return true; }
		}

		private static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine("[" + type + "] " + text);
			Application.RaiseLog(text, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		public static void Assert(bool condition)
		{
			if (!condition) Write(LogType.Assert, "Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition) Write(LogType.Assert, message);
		}

		/// <summary>
		/// Draws nothing, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true)
		{
		}

		/// <summary>
		/// Does nothing in this stub, while Unity pauses the editor.
		/// </summary>
		public static void Break()
		{
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
		Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		English = 10,
		Unknown = 42
	}

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static string _persistentDataPath;

		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static bool isEditor = false;
		public static bool isMobilePlatform = true;
		public static bool isPlaying = true;
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static string version = "1.0";
		public static string unityVersion = "headless";
		public static string productName = "Hail";
		public static string companyName = "BELNEZA";
		public static string identifier = "com.belneza.hail";
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string bundleIdentifier
		{
			get { return identifier; }
		}

		/// <summary>The folder of this player's saved files: HAIL_PERSISTENT_PATH, else ./persistent.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					_persistentDataPath = Environment.GetEnvironmentVariable("HAIL_PERSISTENT_PATH")
						?? Path.Combine(Directory.GetCurrentDirectory(), "persistent");
					Directory.CreateDirectory(_persistentDataPath);
				}
				return _persistentDataPath;
			}
			// Unity's persistentDataPath has no setter; this one also creates the folder.
			set
			{
				_persistentDataPath = value;
				Directory.CreateDirectory(value);
			}
		}

		public static string temporaryCachePath
		{
			get { return Path.Combine(persistentDataPath, "cache"); }
		}

		/// <summary>The project's Assets folder: HAIL_ASSETS, else 002_Hail/Assets found upwards from here.</summary>
		public static string dataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("HAIL_ASSETS");
				if (env != null) return env;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				{
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					{
						string candidate = Path.Combine(d.FullName, "002_Hail", "Assets");
						if (Directory.Exists(candidate)) return candidate;
					}
				}
				return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
			}
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		/// <summary>The last URL the game asked the device to open.</summary>
		public static string lastOpenedURL { get; private set; }

		/// <summary>
		/// Only records and logs the URL in this stub, while Unity opens it on the device.
		/// </summary>
		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			Debug.Log("OpenURL " + url);
		}

		public static bool quitRequested { get; private set; }

		/// <summary>
		/// Only sets quitRequested in this stub, while Unity shuts the player down.
		/// </summary>
		public static void Quit()
		{
			quitRequested = true;
		}
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 320f;
		public static int sleepTimeout;
		public static bool fullScreen = true;

		/// <summary>
		/// Always the whole screen in this stub, while Unity reports the device's safe area without
		/// notches or rounded corners.
		/// </summary>
		public static Rect safeArea
		{
			get { return new Rect(0, 0, width, height); }
		}

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>Saved key-value pairs, kept as JSON in a file under persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> _values;
		private static string _loadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
		}

		private static Dictionary<string, object> Values
		{
			get
			{
				if (_values == null || _loadedFrom != FilePath)
				{
					_loadedFrom = FilePath;
					_values = File.Exists(FilePath)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
						: new Dictionary<string, object>();
				}
				return _values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out object v) && (v is long || v is int || v is double || v is float) ? Convert.ToInt32(v) : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out object v) && (v is long || v is int || v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>
		/// Only this call writes the file in this stub, while Unity also saves the prefs on its own
		/// when the application quits.
		/// </summary>
		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}
}
