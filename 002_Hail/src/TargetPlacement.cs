/*
 * In Awake, looks up an object called "target" through Utils.FindGameObject. In every LateUpdate,
 * it resets that object's local position to storedPosition.
 */
using UnityEngine;
using BELNEZA.Keystone;

public class TargetPlacement : MonoBehaviour
{
    public GameObject target;
    public Vector3 storedPosition;

    public void Awake()
    {
        target = Utils.FindGameObject("target", gameObject);
    }

    private void LateUpdate()
    {
        if (target)
        {
            target.transform.localPosition = storedPosition;
        }
    }
} 
