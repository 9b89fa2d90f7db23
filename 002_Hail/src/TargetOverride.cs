/*
 * Snaps this object to the target's world position plus localOffset and copies the target's
 * rotation, once at Start and again every LateUpdate. With no target, it sets its local position
 * to localOffset instead. lastPos records the position just written, in world space or local space
 * depending on the branch taken.
 */
using UnityEngine;

[System.Serializable]
public class TargetOverride : MonoBehaviour {

	public GameObject target;
    public Vector3 localOffset;

    private Vector3 pos_offset = new Vector3(0.0f, 0.0f, 0.0f);
    public Vector3 lastPos = new Vector3(0.0f, 0.0f, 0.0f);

    public void Start()
    {
        Refresh();         
    }

    public void Refresh()
    {
        if (target)
        {
            this.gameObject.transform.position = target.transform.position + localOffset;
            this.gameObject.transform.rotation = target.transform.rotation;
            lastPos = this.gameObject.transform.position;
        }
        else
        {
            this.gameObject.transform.localPosition = localOffset;
            lastPos = this.gameObject.transform.localPosition;
        }
    }

	public void LateUpdate () 
    {
        Refresh();
	}
}
