using UnityEngine;

/// <summary>
/// Runs the Animation only while on screen. A child quad reports visibility changes back here.
/// </summary>
public class UIAnimationController : MonoBehaviour
{
    private Animation animation;
    private UIAnimationVisibilitySupport ac;

    void Start()
    {
        animation = gameObject.GetComponent<Animation>();
        EnableAnimation(false);

        GameObject child = GameObject.CreatePrimitive(PrimitiveType.Quad);
        child.transform.SetParent(this.gameObject.transform, false);
        Destroy(child.GetComponent<MeshCollider>());
        // Materials are cleared so the quad draws nothing. Its mesh and renderer are kept for the
        // visibility messages UIAnimationVisibilitySupport listens to.
        child.GetComponent<MeshRenderer>().sharedMaterials = new Material[0];
        var visibilityScript = child.AddComponent<UIAnimationVisibilitySupport>();
        visibilityScript.Init(this);

    }

    public void EnableAnimation(bool enable)
    {
        if (animation != null)
        {
            animation.enabled = enable;


        }

    }



}
