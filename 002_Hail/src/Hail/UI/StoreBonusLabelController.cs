/*
 * Shows a bonus label of one or two lines. One string fills the top text and hides the bottom; two
 * or more fill both and the rest are ignored; a null or empty array leaves both texts as they
 * were. Missing text components are skipped.
 */
namespace Hail.UI
{
    using UnityEngine;
    using TMPro;

    public class StoreBonusLabelController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _TopText;
        [SerializeField] private TextMeshProUGUI _BotText;

        public void Set(string[] strings)
        {
            if(strings != null && strings.Length > 0)
            {
                if(strings.Length == 1)
                {
                    ToggleObject(_TopText, true);
                    ToggleObject(_BotText, false);

                    SetText(_TopText, strings[0]);
                }
                else if(strings.Length >= 2)
                {
                    ToggleObject(_TopText, true);
                    ToggleObject(_BotText, true);

                    SetText(_TopText, strings[0]);
                    SetText(_BotText, strings[1]);
                }
            }
        }

        private void ToggleObject(TextMeshProUGUI obj, bool active)
        {
            if(obj != null)
            {
                obj.gameObject.SetActive(active);
            }
        }

        private void SetText(TextMeshProUGUI textComponent, string text)
        {
            if(textComponent != null)
            {
                textComponent.text = text;
            }
        }
    }
}
