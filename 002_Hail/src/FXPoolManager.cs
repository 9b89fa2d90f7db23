/*
 * Pools GameObjects by string key. Get reuses an inactive object released under that key, or makes
 * a new one. Release deactivates an object and parks it under this manager for the next Get. _keys
 * remembers every object the pool has handed out, with its key, and _idle holds the parked ones
 * per key. The instance is created on first access and survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps released objects inactive under itself, by key, and hands them out again before making
/// new ones. Objects it never handed out are destroyed on release.
/// </summary>
public class FXPoolManager : MonoBehaviour
{
	static FXPoolManager _instance;

	readonly Dictionary<string, List<GameObject>> _idle = new Dictionary<string, List<GameObject>>();
	/// <summary>
	/// An object keeps its entry after release and even after destruction. GetActiveCount skips
	/// destroyed ones through Unity's null check.
	/// </summary>
	readonly Dictionary<GameObject, string> _keys = new Dictionary<GameObject, string>();

	public static FXPoolManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("FXPoolManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FXPoolManager>();
			}
			return _instance;
		}
	}

	public GameObject Get(GameObject prefab, string key)
	{
		GameObject go = TakeIdle(key);
		if (go == null)
		{
			// With no idle object and no prefab, the result is null and nothing is created.
			if (prefab == null)
			{
				return null;
			}
			go = Instantiate(prefab);
			// Instantiate names the copy with a "(Clone)" suffix; this restores the prefab's name.
			go.name = prefab.name;
		}
		return Activate(go, key);
	}

	public T Get<T>(string key) where T : Component
	{
		GameObject go = TakeIdle(key);
		if (go == null)
		{
			// Without an idle object, a bare GameObject named after the key is made, and the
			// component is added if it is missing.
			go = new GameObject(key);
		}
		Activate(go, key);
		T component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}

	public void Release(GameObject go)
	{
		string key;
		if (go == null)
		{
			return;
		}
		if (!_keys.TryGetValue(go, out key))
		{
			Destroy(go);
			return;
		}
		// An inactive object is taken as already released, so no object is ever parked twice in an
		// idle list.
		if (!go.activeSelf)
		{
			return;
		}
		go.SetActive(false);
		go.transform.SetParent(transform, false);
		_idle[key].Add(go);
	}

	public int GetActiveCount(string key)
	{
		int count = 0;
		foreach (KeyValuePair<GameObject, string> kvp in _keys)
		{
			if (kvp.Value == key && kvp.Key != null && kvp.Key.activeSelf)
			{
				count++;
			}
		}
		return count;
	}

	GameObject TakeIdle(string key)
	{
		List<GameObject> idle;
		if (!_idle.TryGetValue(key, out idle))
		{
			_idle[key] = idle = new List<GameObject>();
		}
		// Takes from the end of the list. Destroyed entries compare equal to null in Unity and are
		// dropped here.
		while (idle.Count > 0)
		{
			GameObject go = idle[idle.Count - 1];
			idle.RemoveAt(idle.Count - 1);
			if (go != null)
			{
				return go;
			}
		}
		return null;
	}

	GameObject Activate(GameObject go, string key)
	{
		_keys[go] = key;
		// Detached to the scene root before activation, so callers place the object themselves.
		go.transform.SetParent(null, false);
		go.SetActive(true);
		return go;
	}
}
