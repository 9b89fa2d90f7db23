/*
 * Plays a one-shot named effect at a target's position on this object, then hands the object back
 * to the effect pool once the effect has finished or failed to load.
 */
using UnityEngine;

public class HailDeath : MonoBehaviour
{
	FX	_currentFx;

	public void KickOffDeath(GameObject t, string id, int useActorRenderer=-1)
	{
		this.gameObject.transform.position = t.transform.position;
		_currentFx = FXManager.Instance.LoadFX(id, this.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY, true, useActorRenderer);
		if (_currentFx)
		{
			_currentFx.useStandardUpdate = true;
			_currentFx.loop = false;
			_currentFx.Play();
		}
	}
	void Update ()
	{
		if (_currentFx == null || _currentFx.HasFinished())
        {
			FXPoolManager.Instance.Release(this.gameObject);
        }
	}

}
