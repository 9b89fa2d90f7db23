/*
 * Fills a leaderboard row with a quest counter: a localized counter label, the count, and an icon
 * chosen from the counter type. If no icon prefab exists for that type, the default icon is used.
 */
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class QuestLeaderboardCellController : PlayerCellController
    {
        [SerializeField] private UnityEngine.UI.Image _TypeIcon;
        [SerializeField] private TextMeshProUGUI _CountType;
        [SerializeField] private TextMeshProUGUI _Count;

        public void Init(GuildLeaderboard playerInfo, string countType, int count) 
        {
            Init(playerInfo, false);
            // Set after the base Init so the base call cannot re-enable guild management on this
            // row.
            _allowGuildManagement = false;

            _CountType.text = LocalizationProvider.Localize("ID_QUEST_COUNTER_" + countType);
            _Count.text = count.ToString();

            if (_TypeIcon != null) 
            {
                // The counter type is lower-cased for the icon path, so "Win" maps to
                // pf_icon_quest_win. The existence check looks under the "ui_bundle/" prefix.
                string iconPath = "Hail/CommonIcons/QuestIcons/pf_icon_quest_" + countType.ToLower();

                if (!UIPrefabsManager.PrefabExists("ui_bundle/" + iconPath))
                {
                    iconPath = "Hail/CommonIcons/QuestIcons/pf_icon_quest_default";
                }

                _TypeIcon.sprite = UIPrefabsManager.LoadSprite(iconPath);
            } 
        }
    }
}
