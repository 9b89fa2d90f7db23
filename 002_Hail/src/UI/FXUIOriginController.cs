using UnityEngine;
namespace UI
{
    /// <summary>
    /// Start point of a flying effect; its curve and duration drive the destination's animation.
    /// </summary>
    public class FXUIOriginController : MonoBehaviour
    {
        public AnimationCurve AnimCurve;

        public bool UICanvas = true;
        public float Duration = 1.0f;
    }
}
