/*
 * Shows one notification at a time in a top banner: it sets the icon and text, then plays the
 * banner animation and reports back through onComplete when the animation ends. Awake samples the
 * clip at time zero so the banner starts hidden before any PlayNotification call.
 */
using BELNEZA.Keystone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail
{
    public class GlobalNotifierController : MonoBehaviour
    {
        private const string ANIM_NOTIFY = "Global_NotifierTop";

        [SerializeField]
        private Animation _NotifierAnim = null;
        [SerializeField]
        private Image _NotifierIcon = null;
        [SerializeField]
        private TextMeshProUGUI _NotifierText = null;

        private void Awake()
        {
            // Sample at the first frame just to hide the window.
            _NotifierAnim.SampleAtTime(ANIM_NOTIFY, 0);
        }

        public void PlayNotification(NotificationInfo notification, System.Action onComplete)
        {
            _NotifierIcon.sprite = HailSpriteManager.Instance.GetSprite(notification.Icon);
            _NotifierText.text = notification.Text;
            StartCoroutine(_NotifierAnim.PlayWithCallback(ANIM_NOTIFY, () =>
            {
                // Animation is complete, notify the requester.
                if (onComplete != null)
                {
                    onComplete();
                }
            }));
        }
    }
}
