/*
 * Shows a pooled agro marker over a unit's health bar anchor for a short time. Awake takes the
 * marker from FXPoolManager, parents it to the agro UI layer and hides it; StartAgro shows it and
 * resets the timer, and FixedUpdate hides it two fixed steps after the last StartAgro while moving
 * it to follow the anchor. OnDestroy returns the marker to the pool.
 */
using UnityEngine;
using Hail.UI;
using BELNEZA.Keystone;

public class HailAgro : MonoBehaviour
{
    GameObject agroPrefab;
    bool _enabled;
	Animation anim;
	int _currentTimer;
	/// <summary>
	/// UI-space offset added to the anchor; HailActor sets y to -0.2 for objectives.
	/// </summary>
	public Vector3 yVectorOffset = new Vector3 (0, 0.1f, 0);

	Transform healthbarPosition;

    public void Awake()
    {
		GameObject agroResourcePrefab = UIPrefabsManager.Load("Hail/1.0_Battle/Indicators/AggroTest", false, false, false, false);
		if (FXPoolManager.Instance != null && agroResourcePrefab != null)
		{
			agroPrefab = FXPoolManager.Instance.Get(agroResourcePrefab, "aggro");
		}

		if (agroPrefab != null)
        {
			if (HailGame.Instance != null && HailGame.Instance.AgroUILayer != null)
			{
				agroPrefab.transform.SetParent(HailGame.Instance.AgroUILayer.transform, false);
			}


        	anim = agroPrefab.GetComponent<Animation>();
        	anim.enabled = false;

			GameObject healthbarPos = Utils.FindGameObject("HealthBarLocation", this.gameObject, false, true);
			if(healthbarPos != null)
			{
				healthbarPosition = healthbarPos.transform;
			}

			_currentTimer = 0;
            agroPrefab.SetActive(false);
        }
    }

	void OnDestroy()
	{
		if(FXPoolManager.Instance != null && agroPrefab != null)
		{
			FXPoolManager.Instance.Release(agroPrefab);
		}
	}

    void Show(bool show)
    {
        if (_enabled != show)
        {
            _enabled = show;
			if (agroPrefab != null)
			{
				agroPrefab.SetActive(show);
				anim.enabled = show;
				if (show)
					anim.Play();
			}
        }
    }

    public void StartAgro()
    {
        if (!_enabled)
            Show(true);
		_currentTimer = 0;
    }

    public bool Enabled()
    {
        return _enabled;
    }

	public float CurrentTimer()
	{
		return _currentTimer;
	}

	public void SetOffset(float offset)
	{
		yVectorOffset.y = offset;
	}

	public void FixedUpdate()
	{
		if(_enabled)
		{
			// E.g. StartAgro sets 0; the next fixed step makes 1, the one after makes 2 and hides
			// the marker, though its position is still updated on that step.
			_currentTimer++;
			if(_currentTimer >= 2)
			{
				Show(false);
			}
			if(agroPrefab && healthbarPosition != null)
			{
			// Follows the health bar anchor in UI space, when healthbarPosition was found in
			// Awake.
			agroPrefab.transform.position = WindowsManager.SuperCamToUICam(healthbarPosition.transform.position) + yVectorOffset;
			}
		}
	}
}
