/*
 * Prefabs are found by path through a cache that AssetManager fills on first load, so a preload
 * and later loads share one asset. LoadFX hands out an instance and records it in _active. FX.Stop
 * calls Release, which takes it off that list and either returns it to the pool or destroys it.
 * Effects that skip the frame update advance in UpdateTicks, but only after RegisterTickUpdate
 * hooks it to HailTickManager.
 */
using System.Collections.Generic;
using BELNEZA;
using UnityEngine;

/// <summary>
/// Loads effects (fx_bundle/EC/&lt;id&gt;) and moves (fx_bundle/Moves/&lt;name&gt;), takes effects
/// from the FX pool when usePooling is on, and keeps the ones handed out so a mode change can
/// purge them. While disabled (a re-simulation) it hands out no effects.
/// </summary>
public class FXManager : MonoBehaviour
{
	const string EC_PATH = "fx_bundle/EC/";
	const string MOVE_PATH = "fx_bundle/Moves/";

	public static bool usePooling = true;

	static FXManager _instance;

	/// <summary>
	/// Maps a path (folder prefix, no ".prefab") to its loaded prefab.
	/// </summary>
	readonly Dictionary<string, GameObject> _cached = new Dictionary<string, GameObject>();
	readonly List<FX> _active = new List<FX>();

	public bool FXSystemEnabled { get; private set; } = true;

	public static FXManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("FXManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FXManager>();
			}
			return _instance;
		}
	}

	public void Enable(bool enable)
	{
		FXSystemEnabled = enable;
	}

	public FX LoadFX(string id, GameObject parent, AssetManager.AssetStorage storage, bool attach = false, int? actorRenderer = null)
	{
		if (!FXSystemEnabled || string.IsNullOrEmpty(id) || parent == null)
		{
			return null;
		}
		GameObject prefab = Load(EC_PATH + id, storage);
		if (prefab == null)
		{
			return null;
		}
		// The pool keys instances by the effect id.
		GameObject go = usePooling ? FXPoolManager.Instance.Get(prefab, id) : Instantiate(prefab);
		FX fx = go.GetComponent<FX>();
		if (fx == null)
		{
			fx = go.AddComponent<FX>();
		}
		if (attach)
		{
			// Passing false keeps the prefab's local transform relative to the parent. Without
			// attach, the effect is only placed at the parent's position and does not follow it.
			go.transform.SetParent(parent.transform, false);
		}
		else
		{
			go.transform.position = parent.transform.position;
		}
		// A pooled instance can come back with the time and state of its last use. The caller
		// still has to call Play.
		fx.CurrentTime = 0f;
		fx.currentState = FXBase.FXState.STOPPED;
		_active.Add(fx);
		return fx;
	}

	public Move LoadMove(string name, GameObject parent, AssetManager.AssetStorage storage)
	{
		GameObject prefab = Load(MOVE_PATH + name, storage);
		if (prefab == null || parent == null)
		{
			return null;
		}
		// Moves are neither pooled nor tracked in _active, and they load even while
		// FXSystemEnabled is false.
		return Instantiate(prefab, parent.transform).GetComponent<Move>();
	}

	public void PreloadFX(string id, AssetManager.AssetStorage storage)
	{
		Load(EC_PATH + id, storage);
	}

	public void PreloadMove(string name, AssetManager.AssetStorage storage)
	{
		Load(MOVE_PATH + name, storage);
	}

	/// <summary>Drops the loaded prefabs so the assets can be unloaded between modes.</summary>
	public void ClearCachedEvents()
	{
		_cached.Clear();
	}

	public void PurgeActiveFX()
	{
		// The loop runs over a copy because Stop reaches Release, which removes entries from
		// _active.
		FX[] active = _active.ToArray();
		for (int i = 0; i < active.Length; i++)
		{
			if (active[i] != null)
			{
				active[i].loop = false;
				active[i].Stop();
			}
		}
		_active.Clear();
	}

	/// <summary>Effects that don't take the frame update advance on the simulation's ticks.</summary>
	public void RegisterTickUpdate()
	{
		HailTickManager.Instance.RegisterTickUpdate(UpdateTicks);
	}

	public void Release(FX fx)
	{
		_active.Remove(fx);
		if (usePooling)
		{
			FXPoolManager.Instance.Release(fx.gameObject);
		}
		else
		{
			Destroy(fx.gameObject);
		}
	}

	void UpdateTicks(float dt)
	{
		// The loop runs over a copy because UpdateState can finish an effect, and its Stop removes
		// it from _active.
		FX[] active = _active.ToArray();
		for (int i = 0; i < active.Length; i++)
		{
			if (active[i] != null && !active[i].useStandardUpdate)
			{
				active[i].UpdateState(dt);
			}
		}
	}

	GameObject Load(string path, AssetManager.AssetStorage storage)
	{
		GameObject prefab;
		// A cached entry that Unity reports as null, because its asset was destroyed, is loaded
		// again.
		if (!_cached.TryGetValue(path, out prefab) || prefab == null)
		{
			prefab = AssetManager.Instance.LoadAsset(path + ".prefab", storage) as GameObject;
			if (prefab != null)
			{
				_cached[path] = prefab;
			}
		}
		return prefab;
	}
}
