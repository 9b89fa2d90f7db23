/*
 * Drives local scale from three curves over a set duration, each sampled at normalized time, then
 * restores unit scale and removes this component.
 */
using UnityEngine;

public class HailAnimatorScaler : MonoBehaviour
{
	float				_timer;
	float				_duration;
	AnimationCurve		_curveX;
	AnimationCurve		_curveY;
	AnimationCurve		_curveZ;

	public void Set(float duration, 
					AnimationCurve curvex,
					AnimationCurve curvey,
					AnimationCurve curvez)
	{
		_duration = duration;
		_curveX = curvex;
		_curveY = curvey;
		_curveZ = curvez;
	}

	void Update()
	{
		// Sampled before the timer advances, so the first frame reads each curve at 0.
		this.gameObject.transform.localScale = new Vector3(_curveX.Evaluate(_timer/_duration), _curveY.Evaluate(_timer/_duration), _curveZ.Evaluate(_timer/_duration));
		_timer += Time.deltaTime;
		if (_timer > _duration)
        {
			this.gameObject.transform.localScale = Vector3.one;
			Destroy(this);
        }
	}
}
