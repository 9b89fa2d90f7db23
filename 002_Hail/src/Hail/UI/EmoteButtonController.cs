/*
 * Represents one emote choice button. Init fills it with localized text or, when no text id is
 * set, an icon prefab. OnClick then reports the button's index back through the callback given to
 * Init.
 */
using System;
using BELNEZA.Client.Gamedata;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public  class EmoteButtonController : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        [SerializeField]
        private Transform _IconGroup;

        private int _index;
        private Action<int> _onClick;

        public void Init(int index, PvPEmotesData data, Action<int> onClick)
        {
            _index = index;
            _onClick = onClick;

            // Text takes priority: the prefab is used only when EmoteLocId is empty, and with
            // neither set the button stays blank.
            if (!string.IsNullOrEmpty(data.EmoteLocId)) {
                if (_Text != null) {
                    _Text.SetText(LocalizationManager.Instance.Localize(data.EmoteLocId));
                }
            } else if (!string.IsNullOrEmpty(data.EmotePrefab)) {
                GameObject icon = UIPrefabsManager.Load($"Hail/1.0_Battle/Emotes/{data.EmotePrefab}", false, true, false);
                // If the prefab fails to load, the button is left empty but still reports clicks.
                if (icon == null) {
                    return;
                }

                // The icon's Animation is turned off so it sits still inside the button.
                var animator = icon.GetComponent<Animation>();
                if (animator != null) {
                    animator.enabled = false;
                }

                icon.transform.SetParent(_IconGroup, false);
            }
        }

        public void OnClick()
        {
            if (_onClick != null) {
                _onClick(_index);
            }
        }

    }
}
