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
        // Mesh and material are cleared so the quad draws nothing. Its renderer is kept for the
        // visibility messages UIAnimationVisibilitySupport listens to.
        child.GetComponent<MeshFilter>().sharedMesh = null;
        child.GetComponent<MeshRenderer>().sharedMaterial = null;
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
