/*
 * Shows a looping highlight or hit pulse effect on this object, and also plays one-shot hit
 * effects. Play swaps to the effect of the requested kind and re-arms a short timer. FixedUpdate
 * then calls Stop after two physics steps, so a state lasts only while Play keeps being called.
 * Team 1 swaps the hit pulse for a red variant.
 */
using UnityEngine;

public class HailFXStateTracker : MonoBehaviour
{
	public enum FXStateType
    {
		UNKNOWN = 0,
		HIGHLIGHT,
		HIT
	}

	FX			currentFX;
	int			currentTime;
	bool		_enabled;

	FXStateType	currentStateType;

	string		hitPrefab = "ec_pulse_blue_default";
	string		highlightPrefab = "ec_pulse_white_default";
	public void Awake()
	{
		currentTime = 0;
	}

	public void Setup(int team)
	{
		if (team == 1)
			hitPrefab = "ec_pulse_red_default";
	}

	public void OnDestroy()
    {
		if (currentFX != null)
		{
			currentFX.loop = false;
			currentFX.Stop();
		}
	}

	public void PlayCustomHit(string prefab, bool loop, out FX fx, int slot=1)
    {
		// Slot 0 selects the team1 variant by replacing _default with _team1 in the name.
		if (slot == 0)
			prefab = prefab.Replace("_default", "_team1");

		fx = FXManager.Instance.LoadFX(prefab, this.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY, true);
		if (fx == null)
			return;
		fx.loop = loop;
		fx.Play();
	}

	public void PlayRealHit(int slot)
	{
		string pc = "ec_hit_small_default";
		if (slot == 0)
			pc = "ec_hit_small_team1";
		FX fx = FXManager.Instance.LoadFX(pc, this.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY, false, null);
		if (fx)
		{
			fx.loop = false;
			fx.Play();
		}
	}

	public void Play(FXStateType s, int val = 0)
	{
		bool same = false;
		bool changed = false;
		// Changing kind ends the old effect so that a new one is loaded below; repeating the same
		// kind keeps the effect already playing.
		if (currentStateType != s)
        {
			changed = true;
			same = true;
			if (currentFX != null)
			{
				currentFX.loop = false;
				currentFX.Stop();
			}
		}
		else
        {
			same = true;
        }

		currentStateType = s;
		if (same)
        {
			switch (currentStateType)
			{
				case FXStateType.HIT:
					{
						if ((currentFX == null)||(changed))
						{
							currentFX = FXManager.Instance.LoadFX(hitPrefab, this.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
							if (currentFX != null)
							{
								currentFX.loop = true;
								currentFX.Play();
							}
						}
					}
					break;
				case FXStateType.HIGHLIGHT:
					{
						if ((currentFX == null)||(changed))
						{
							currentFX = FXManager.Instance.LoadFX(highlightPrefab, this.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
							if (currentFX != null)
							{
								currentFX.loop = true;
								currentFX.Play();
							}
						}
					}
					break;
			}
			
			// Resetting the counter postpones the automatic Stop by another two fixed steps.
			currentTime = 0;
			_enabled = true;
		}
	}

	public void Stop()
	{
		if (currentFX != null)
		{
			currentFX.loop = false;
			// The effect is rewound before stopping, and the reference is dropped so the next Play
			// loads a fresh effect.
			currentFX.CurrentTime = 0;
			currentFX.Stop();
		}
		currentStateType = FXStateType.UNKNOWN;
		currentFX = null;
		_enabled = false;
	}

	public void FixedUpdate()
    {
		if (_enabled && currentFX != null)
        {
			currentTime++;
			if (currentTime >= 2)
			{
				Stop();
			}
		}
    }

}
