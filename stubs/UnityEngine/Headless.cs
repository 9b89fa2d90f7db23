// Stand-in for the Unity engine's native side: the object registry, MonoBehaviour messages found
// by name, coroutine and Invoke scheduling, Instantiate's deep clone, and the player loop that the
// host and the tests drive frame by frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Headless
{
	/// <summary>Every live object of the running game, in creation order.</summary>
	public static class Scene
	{
		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<GameObject> _roots = new List<GameObject>();
		private static readonly List<Component> _components = new List<Component>();

		internal static void Register(GameObject go)
		{
			_objects.Add(go);
			_roots.Add(go);
		}

		internal static void RegisterComponent(Component c)
		{
			_components.Add(c);
		}

		internal static void MakeRoot(GameObject go)
		{
			if (!_roots.Contains(go)) _roots.Add(go);
		}

		internal static void AttachChild(Transform child, Transform parent)
		{
			_roots.Remove(child.gameObject);
			child.parentValue = parent;
			parent.children.Add(child);
		}

		internal static int RootIndex(GameObject go)
		{
			return _roots.IndexOf(go);
		}

		public static IEnumerable<GameObject> AllObjects()
		{
			return _objects.Where(go => !go.destroyed).ToArray();
		}

		public static IEnumerable<GameObject> Roots()
		{
			return _roots.Where(go => !go.destroyed).ToArray();
		}

		internal static Component[] Components()
		{
			return _components.ToArray();
		}

		internal static IEnumerable<Object> FindObjectsOfType(Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				return AllObjects().Where(go => go.activeInHierarchy).Cast<Object>();
			}
			return Components().Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy
				&& (!(c is Behaviour b) || b.enabled)).Cast<Object>();
		}

		/// <summary>Destroys all that is not kept across loads, as loading a new scene does.</summary>
		public static void UnloadSceneObjects()
		{
			foreach (GameObject root in Roots())
			{
				if (!root.dontDestroyOnLoad) DestroyNow(root);
			}
		}

		/// <summary>Removes every object: a fresh start for the next test or run.</summary>
		public static void Clear()
		{
			foreach (GameObject root in Roots()) DestroyNow(root);
			_objects.Clear();
			_roots.Clear();
			_components.Clear();
			Coroutines.Clear();
			Invocations.Clear();
			PlayerLoop.ClearPending();
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeSelfValue && go.activeInHierarchy)
				{
					go.activeSelfValue = false;
					Lifecycle.Reconcile(go);
				}
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				for (int i = go.components.Count - 1; i >= 1; i--) DestroyComponent(go.components[i]);
				Transform t = go.transform;
				if (t.parentValue != null) t.parentValue.children.Remove(t);
				t.destroyed = true;
				_roots.Remove(go);
				_objects.Remove(go);
				_components.Remove(t);
				go.OnDestroyNow();
			}
			else if (obj is Component c)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted.");
					return;
				}
				DestroyComponent(c);
			}
			else
			{
				obj.OnDestroyNow();
			}
		}

		private static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b && b.enabledNotified)
			{
				b.enabledNotified = false;
				Lifecycle.Call(c, "OnDisable");
			}
			if (c.awoken) Lifecycle.Call(c, "OnDestroy");
			if (c is MonoBehaviour mb)
			{
				Coroutines.StopAll(mb);
				Invocations.Cancel(mb, null);
			}
			c.gameObject.components.Remove(c);
			_components.Remove(c);
			c.OnDestroyNow();
		}
	}

	/// <summary>Calls the engine's messages (Awake, OnEnable, Start, Update, ...) by name.</summary>
	public static class Lifecycle
	{
		private static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();

		private static MethodInfo[] Methods(Type type, string name)
		{
			if (_methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				}
				if (list.Count > 0) break;
			}
			found = list.ToArray();
			_methods[(type, name)] = found;
			return found;
		}

		public static bool HasMessage(Component c, string name)
		{
			return Methods(c.GetType(), name).Length > 0;
		}

		/// <summary>Calls a message with no argument; an exception is logged, as the engine does.</summary>
		internal static void Call(Component c, string name)
		{
			MethodInfo m = Methods(c.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return;
			object result = InvokeLogged(c, m, null);
			if (result is IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed) Coroutines.Start(mb, routine, name);
		}

		internal static void Call(Component c, string name, object arg)
		{
			MethodInfo m = Methods(c.GetType(), name).FirstOrDefault();
			if (m == null) return;
			InvokeLogged(c, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		internal static object Invoke(Component c, string name, object arg)
		{
			MethodInfo m = Methods(c.GetType(), name).OrderByDescending(x => arg != null ? x.GetParameters().Length : -x.GetParameters().Length).FirstOrDefault();
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + c.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			return InvokeLogged(c, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		private static object InvokeLogged(Component c, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static bool SendMessage(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo m = Methods(c.GetType(), name).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
				if (m == null) continue;
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				object result = InvokeLogged(c, m, ps.Length == 1 ? new[] { value } : null);
				if (result is IEnumerator routine) Coroutines.Start((MonoBehaviour)c, routine, name);
			}
			return received;
		}

		/// <summary>Brings every component under an object in line with its active and enabled state:
		/// Awake once the object is active, OnEnable and OnDisable as the state changes.</summary>
		internal static void Reconcile(GameObject go)
		{
			if (go.destroyed) return;
			foreach (Component c in go.components.ToArray()) Reconcile(go, c);
			foreach (Transform child in go.transform.children.ToArray()) Reconcile(child.gameObject);
		}

		internal static void Reconcile(GameObject go, Component c)
		{
			if (c.destroyed || go.destroyed) return;
			bool active = go.activeInHierarchy;
			if (active && !c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
				if (c.destroyed || go.destroyed) return;
				active = go.activeInHierarchy;
			}
			if (!(c is Behaviour b)) return;
			bool shouldBeEnabled = active && b.enabled;
			if (shouldBeEnabled && !b.enabledNotified)
			{
				b.enabledNotified = true;
				Call(c, "OnEnable");
			}
			else if (!shouldBeEnabled && b.enabledNotified)
			{
				b.enabledNotified = false;
				Call(c, "OnDisable");
			}
			if (!active && c is MonoBehaviour mb) Coroutines.StopAll(mb);
		}
	}

	/// <summary>The running coroutines and what each waits on.</summary>
	public static class Coroutines
	{
		private static readonly List<Coroutine> _running = new List<Coroutine>();

		internal static void Clear()
		{
			_running.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			c.stack.Push(routine);
			_running.Add(c);
			Step(c);
			return c;
		}

		private static void Finish(Coroutine c)
		{
			c.finished = true;
			c.stack.Clear();
			_running.Remove(c);
		}

		private static void Step(Coroutine c)
		{
			c.waitingOn = null;
			c.resumeAt = -1f;
			c.lastStepFrame = Time.frameCount;
			while (!c.finished)
			{
				if (c.stack.Count == 0) { Finish(c); return; }
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.finished) return;
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object current = top.Current;
				switch (current)
				{
					case null:
						c.waitingOn = NextFrame;
						return;
					case WaitForSeconds wait:
						c.waitingOn = wait;
						c.resumeAt = Time.time + wait.seconds;
						return;
					case WaitForEndOfFrame _:
					case WaitForFixedUpdate _:
					case AsyncOperation _:
						c.waitingOn = current;
						return;
					case Coroutine other:
						c.waitingOn = other.finished ? NextFrame : other;
						return;
					case IEnumerator nested:
						c.stack.Push(nested);
						continue;
					default:
						c.waitingOn = NextFrame;
						return;
				}
			}
		}

		private static readonly object NextFrame = new object();

		internal enum Phase { Update, FixedUpdate, EndOfFrame }

		internal static void Tick(Phase phase)
		{
			foreach (Coroutine c in _running.ToArray())
			{
				if (c.finished) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c, phase)) Step(c);
			}
		}

		private static bool Ready(Coroutine c, Phase phase)
		{
			object w = c.waitingOn;
			switch (phase)
			{
				case Phase.FixedUpdate:
					return w is WaitForFixedUpdate;
				case Phase.EndOfFrame:
					return w is WaitForEndOfFrame;
			}
			if (c.lastStepFrame >= Time.frameCount) return false;
			if (w == NextFrame) return true;
			if (w is WaitForSeconds) return Time.time >= c.resumeAt;
			if (w is Coroutine other) return other.finished;
			if (w is AsyncOperation op) return op.isDone;
			return false;
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in _running.Where(c => c.owner == owner && c.routine == routine).ToArray()) Finish(c);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.owner == owner) Finish(routine);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in _running.Where(c => c.owner == owner && c.methodName == methodName).ToArray()) Finish(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in _running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(c);
		}

		public static int Count(MonoBehaviour owner)
		{
			return _running.Count(c => ReferenceEquals(c.owner, owner));
		}
	}

	/// <summary>Pending Invoke and InvokeRepeating calls.</summary>
	public static class Invocations
	{
		private class Entry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		private static readonly List<Entry> _entries = new List<Entry>();

		internal static void Clear()
		{
			_entries.Clear();
		}

		internal static void Add(MonoBehaviour target, string method, float delay, float repeat)
		{
			_entries.Add(new Entry { target = target, method = method, time = Time.time + delay, repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour target, string method)
		{
			_entries.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return _entries.Any(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
		}

		internal static void Tick()
		{
			foreach (Entry e in _entries.ToArray())
			{
				if (e.target.destroyed) { _entries.Remove(e); continue; }
				if (e.time > Time.time || !_entries.Contains(e)) continue;
				if (e.repeat > 0f) e.time += e.repeat;
				else _entries.Remove(e);
				if (e.target.isActiveAndEnabled || e.repeat <= 0f) Lifecycle.Invoke(e.target, e.method, null);
			}
		}
	}

	/// <summary>The frame: Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of frame,
	/// then the Destroy calls of the frame take effect.</summary>
	public static class PlayerLoop
	{
		private static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
		private static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();

		public const float DefaultFrameTime = 1f / 60f;

		/// <summary>Runs an action on the main thread at the start of the next frame (for plug-in stand-ins).</summary>
		public static void Post(Action action)
		{
			_posted.Enqueue(action);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			_destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
		}

		internal static void ClearPending()
		{
			_destroyQueue.Clear();
			while (_posted.TryDequeue(out _)) { }
		}

		public static void Frame()
		{
			Frame(DefaultFrameTime);
		}

		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);

			while (_posted.TryDequeue(out Action action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			foreach (Behaviour b in Behaviours())
			{
				if (!b.started && b.awoken && b.isActiveAndEnabled)
				{
					b.started = true;
					Lifecycle.Call(b, "Start");
				}
			}

			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.AdvanceFixed();
				Message("FixedUpdate");
				Coroutines.Tick(Coroutines.Phase.FixedUpdate);
			}

			Message("Update");
			Invocations.Tick();
			Coroutines.Tick(Coroutines.Phase.Update);
			Message("LateUpdate");
			Coroutines.Tick(Coroutines.Phase.EndOfFrame);

			foreach (var entry in _destroyQueue.ToArray())
			{
				if (entry.time > Time.time) continue;
				_destroyQueue.Remove(entry);
				Scene.DestroyNow(entry.obj);
			}
		}

		/// <summary>Runs frames of the default length until the given game time has passed.</summary>
		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - 1e-5f) Frame();
		}

		/// <summary>Runs frames until the condition holds or the time runs out; tells whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.time + maxSeconds;
			while (!condition())
			{
				if (Time.time >= end) return false;
				Frame();
			}
			return true;
		}

		/// <summary>Sends a message to every component that handles it, as the engine does for
		/// OnApplicationPause and the like.</summary>
		public static void Broadcast(string message, object arg)
		{
			foreach (Component c in Scene.Components())
			{
				if (!c.destroyed && c is MonoBehaviour && c.gameObject.activeInHierarchy) Lifecycle.Call(c, message, arg);
			}
		}

		private static IEnumerable<Behaviour> Behaviours()
		{
			return Scene.Components().OfType<Behaviour>();
		}

		private static void Message(string name)
		{
			foreach (Behaviour b in Behaviours())
			{
				if (b.started && b.isActiveAndEnabled && Lifecycle.HasMessage(b, name)) Lifecycle.Call(b, name);
			}
		}
	}

	/// <summary>Instantiate: a deep clone of a hierarchy whose references inside it point at the clones.</summary>
	internal static class Cloner
	{
		private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				Object copy = original.MemberwiseCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CreateTree(sourceGo, map);
			root.name = sourceGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
			{
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			}

			Transform t = root.transform;
			// The worldSpace argument is never read. A parented clone keeps whatever transform
			// values CopyFields copied from the source and simply gains the parent. Unity, with
			// instantiateInWorldSpace true, keeps the clone's world position instead.
			if (parent != null)
			{
				Scene.AttachChild(t, parent);
			}
			if (position.HasValue) t.position = position.Value;
			if (rotation.HasValue) t.rotation = rotation.Value;
			Lifecycle.Reconcile(root);
			return map[original];
		}

		private static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = GameObject.CreateBare(source.name, source.transform is RectTransform);
			go.activeSelfValue = source.activeSelfValue;
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.gameObject = go;
				go.components.Add(clone);
				Scene.RegisterComponent(clone);
				map[c] = clone;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childClone = CreateTree(child.gameObject, map);
				Scene.AttachChild(childClone.transform, go.transform);
			}
			return go;
		}

		private static readonly object Skip = new object();

		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
					if (engine && f.IsInitOnly) continue;
					object value = CloneValue(f.GetValue(source), f.FieldType, map, engine, depth);
					if (value != Skip) f.SetValue(target, value);
				}
			}
		}

		private static object CloneValue(object value, Type declared, Dictionary<Object, Object> map, bool engine, int depth)
		{
			// A null in a field that is not of an Object type is skipped outside engine types, so
			// the clone keeps what its constructor set. Unity's serializer instead gives a
			// serializable class, array or list field a new empty instance rather than keeping the
			// null.
			if (value == null) return typeof(Object).IsAssignableFrom(declared) || engine ? null : Skip;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
			if (type.IsValueType) return value;
			if (depth > 7) return Skip;
			if (value is Array array)
			{
				Type elem = type.GetElementType();
				Array copy = Array.CreateInstance(elem, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object v = CloneValue(array.GetValue(i), elem, map, engine, depth + 1);
					copy.SetValue(v == Skip ? null : v, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elem = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object v = CloneValue(item, elem, map, engine, depth + 1);
					copy.Add(v == Skip ? null : v);
				}
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate))
			{
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true)
					: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return engine ? value : Skip;
		}
	}
}
