/*
 * Relays renderer visibility to a UIAnimationController. Unity calls OnBecameVisible and
 * OnBecameInvisible on this object, which toggle the animation; before Init, both do nothing.
 */
using UnityEngine;

public class UIAnimationVisibilitySupport : MonoBehaviour
{
    private UIAnimationController controller;

    public void Init(UIAnimationController av)
    {
        controller = av;
    }

    void OnBecameVisible()
    {
        if (controller != null)
            controller.EnableAnimation(true);
    }

    void OnBecameInvisible()
    {
       if ( controller != null)
            controller.EnableAnimation(false);
    }
    


}
