// The start: plays Unity's part for the game. It builds the boot scene's objects, runs the player
// loop at 60 frames a second of real time and takes the player's input as typed lines. An argument
// names the server (http://localhost:3000 by default); the word selector starts the debug launcher's
// scene instead, whose load of the boot scene builds it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;

namespace HailHost
{
	public static class Program
	{
		static readonly string[] Layers = { "BattleLayer", "ScreenLayer", "OverlayLayer", "PopupLayer", "DialogueLayer", "LoadingLayer", "CriticalLayer" };

		public static int Main(string[] args)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true };
			reader.Start();

			foreach (string arg in args) if (arg != "selector") BELNEZA.Client.ClientManager.Servers.LOCAL = arg;
			if (Array.IndexOf(args, "selector") >= 0) Selector(); else Boot();
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0, waitUntil = 0;
			while (!Application.quitRequested)
			{
				while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out string line))
				{
					double wait = Run(line, Console.Out);
					if (wait < 0) return 0;
					waitUntil = clock.Elapsed.TotalSeconds + wait;
				}
				if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) return 0;
				double now = clock.Elapsed.TotalSeconds;
				PlayerLoop.Frame((float)Math.Min(now - last, 0.1));
				last = now;
				double sleep = PlayerLoop.DefaultFrameTime - (clock.Elapsed.TotalSeconds - now);
				if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
			}
			return 0;
		}

		/// <summary>The boot scene: the objects the code finds in it by name.</summary>
		public static void Boot()
		{
			Application.logMessageReceived += (text, stack, type) => {
				if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) Console.Error.WriteLine(stack);
			};
			new GameObject("CacheUICamera").AddComponent<Camera>();
			new GameObject("Setup").AddComponent<Setup>();
		}

		/// <summary>The debug launcher's scene: its camera and the SelectorMenu; its load of "Boot" builds the boot scene.</summary>
		public static void Selector()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= BootLoaded;
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += BootLoaded;
			GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.AddComponent<Camera>();
			new GameObject("Selector").AddComponent<SelectorMenu>();
		}

		static void BootLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
		{
			if (scene.name == "Boot") Boot();
		}

		/// <summary>Carries out one input line; gives the seconds to let the game run before the next (-1 to quit).</summary>
		public static double Run(string line, System.IO.TextWriter output)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#")) return 0;
			string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			switch (parts[0])
			{
				case "click":
				{
					// An optional screen position (x y, in pixels from the bottom left) ends the line.
					string[] words = rest.Split(' ');
					Vector2 at = default(Vector2);
					if (words.Length > 2 && float.TryParse(words[words.Length - 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out at.x) && float.TryParse(words[words.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out at.y))
						rest = string.Join(" ", words, 0, words.Length - 2);
					else
						at = default(Vector2);
					GameObject target = Find(rest);
					output.WriteLine(target == null ? "no active object " + rest : Pointer.Click(target, at) ? "clicked " + Path(target) : "nothing takes a click on " + Path(target));
					return 0;
				}
				case "type":
				{
					string[] nameText = rest.Split(new[] { ' ' }, 2);
					GameObject target = Find(nameText[0]);
					string text = nameText.Length > 1 ? nameText[1] : string.Empty;
					output.WriteLine(target == null ? "no active object " + nameText[0] : Pointer.Type(target, text) ? "typed into " + Path(target) : "no text field at " + Path(target));
					return 0;
				}
				case "back":
					Pointer.Back();
					output.WriteLine("pressed back");
					return 0;
				case "gui":
					output.WriteLine(GUIEvents.Click(rest.Replace("\\n", "\n")) ? "clicked gui " + rest : "no gui button " + rest);
					return 0;
				case "wait":
					return double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds) ? seconds : 1;
				case "show":
					output.Write(Show());
					return 0;
				case "quit":
					return -1;
				default:
					output.WriteLine("commands: click NAME [X Y] | type NAME TEXT | back | wait SECONDS | show | quit");
					return 0;
			}
		}

		/// <summary>
		/// The active object with that name, or whose path ends with it: the one drawn on top when
		/// several are, or the i-th of them (from 0, bottom first) for NAME[i].
		/// </summary>
		public static GameObject Find(string name)
		{
			int index = -1;
			int open = name.LastIndexOf('[');
			if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index)) name = name.Substring(0, open);
			List<GameObject> found = FindAll(name);
			if (found.Count == 0) return null;
			return index < 0 ? found[found.Count - 1] : index < found.Count ? found[index] : null;
		}

		static List<GameObject> FindAll(string name)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject root in Scene.Roots())
			{
				// A UI object left outside any canvas (the battle's preloaded copies) is not drawn.
				if (root.transform is RectTransform && root.GetComponentInChildren<Canvas>(true) == null) continue;
				foreach (GameObject go in Walk(root))
				{
					string path = Path(go);
					if (go.name == name || path == name || path.EndsWith("/" + name)) found.Add(go);
				}
			}
			return found;
		}

		static IEnumerable<GameObject> Walk(GameObject go)
		{
			if (!go.activeInHierarchy) yield break;
			yield return go;
			for (int i = 0; i < go.transform.childCount; i++)
			{
				foreach (GameObject child in Walk(go.transform.GetChild(i).gameObject)) yield return child;
			}
		}

		static string Path(GameObject go)
		{
			return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
		}

		/// <summary>The open windows by layer, bottom to top, each with the texts it shows and what can be clicked on it.</summary>
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			GameObject canvas = GameObject.Find("MainUI/MainUICanvas");
			List<string> gui = canvas == null ? GUIEvents.Buttons() : null;
			if (canvas == null) return gui.Count > 0 ? "gui: " + string.Join(", ", gui).Replace("\n", "\\n") + "\n" : "(no interface yet)\n";
			foreach (string layer in Layers)
			{
				Transform t = canvas.transform.Find(layer);
				if (t == null) continue;
				for (int i = 0; i < t.childCount; i++)
				{
					GameObject window = t.GetChild(i).gameObject;
					if (!window.activeInHierarchy || window.name.EndsWith("Dimmer")) continue;
					sb.Append('[').Append(layer.Replace("Layer", "").ToUpperInvariant()).Append("] ").Append(window.name).Append('\n');
					List<string> texts = Walk(window).SelectMany(Texts).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
					if (texts.Count > 0) sb.Append("  texts: ").Append(string.Join(" | ", texts.Select(s => s.Replace("\n", " ")))).Append('\n');
					foreach (BELNEZA.Keystone.UI.TabView tabs in window.GetComponentsInChildren<BELNEZA.Keystone.UI.TabView>())
					{
						if (tabs.GetTab(tabs.CurrentTab) != null) sb.Append("  tab: ").Append(tabs.GetTab(tabs.CurrentTab).name).Append('\n');
					}
					List<string> buttons = Walk(window).Where(Clickable).Select(ClickName).ToList();
					if (buttons.Count > 0) sb.Append("  click: ").Append(string.Join(", ", buttons)).Append('\n');
				}
			}
			return sb.Length > 0 ? sb.ToString() : "(nothing open)\n";
		}

		static string ClickName(GameObject go)
		{
			List<GameObject> same = FindAll(go.name);
			return same.Count > 1 ? go.name + "[" + same.IndexOf(go) + "]" : go.name;
		}

		static IEnumerable<string> Texts(GameObject go)
		{
			foreach (TMP_Text text in go.GetComponents<TMP_Text>()) if (text.enabled) yield return text.text;
			foreach (Text text in go.GetComponents<Text>()) if (text.enabled) yield return text.text;
		}

		static bool Clickable(GameObject go)
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c is Selectable s) { if (s.enabled && s.interactable) return true; }
				else if (c is UnityEngine.EventSystems.IPointerClickHandler && (!(c is Behaviour b) || b.enabled)) return true;
			}
			return false;
		}
	}
}
