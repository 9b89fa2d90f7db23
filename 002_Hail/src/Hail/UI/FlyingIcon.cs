/*
 * A single flying icon that plays its out animation and then destroys its GameObject, or destroys
 * it at once when no Animation is assigned.
 */
using BELNEZA.Keystone;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class FlyingIcon : MonoBehaviour
    {
        public Image Icon;
        public Animation Animation;
        /// <summary>
        /// Easing for the move tween the spawner runs on this icon.
        /// </summary>
        public AnimationCurve EaseCurve;

        private const string ANIM_IN = "FlyingObject_In";
        private const string ANIM_OUT = "FlyingObject_Out";

        public void Remove()
        {
            if (Animation != null)
            {
                StartCoroutine(Animation.PlayWithCallback(ANIM_OUT, () =>
                {
                    Destroy(gameObject);
                }));
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
