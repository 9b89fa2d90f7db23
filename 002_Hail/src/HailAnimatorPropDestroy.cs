/*
 * Hides a prop after a set delay and then removes it: once Set gives a positive duration, the
 * children are deactivated and an optional named effect is started, and the object is destroyed
 * one second later.
 */
using UnityEngine;
using System;

public class HailAnimatorPropDestroy : MonoBehaviour
{
	float				_timer;
	float				_duration;
	string				_ECtoUse;

	bool				_ecPlayed;

	public void Set(float duration, string ECtoUse="")
	{
		_duration = duration;
		_ECtoUse = ECtoUse;
	}

	void Update()
	{
		// A non-positive duration, including the default before Set is called, leaves the object
		// untouched.
		if (_duration <= 0)
			return;
		
		_timer += Time.deltaTime;
		if (_timer >= _duration)
        {
			if (!_ecPlayed)
            {
				for (int i=0; i < this.transform.childCount; i++)
                {
					Transform child = this.transform.GetChild(i);
					if (child == null)
						continue;
					child.gameObject.SetActive(false);
                }
				//KICKOFF EFFECT!
				if (!String.IsNullOrEmpty(_ECtoUse))
                {
					HailDeath destroyer = this.gameObject.AddComponent<HailDeath>();
					destroyer.KickOffDeath(this.gameObject, _ECtoUse);
				}
				
				_ecPlayed = true;
            }

			if (_timer >= _duration+1.0f)
            {
				Destroy(this.gameObject);
			}
        }
	}
}
