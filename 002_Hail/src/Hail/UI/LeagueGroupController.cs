/*
 * Scroll view cell that shows a PvP league's background, icon and localized name, plus an optional
 * tier icon, and forwards icon clicks to a callback.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;

namespace Hail.UI
{
    public class LeagueGroupController : ScrollViewCell 
    {
		[SerializeField]
        Image LeagueBg;
        [SerializeField]
        Image LeagueIcon;
        [SerializeField]
        Image TierIcon;
        [SerializeField]
        TextMeshProUGUI LeagueName;

        System.Action _onClickIcon;

        /// <summary>
        /// Sprite paths are built from ids: a league with id L loads L and L_bg from the Leagues
        /// folder. The tier icon is hidden when tierData is null and is skipped entirely when no
        /// tier image is assigned.
        /// </summary>
        public void Init(PvpLeagueData leagueData, SeasonTiersData tierData, System.Action onClickIcon)
        {
            LeagueBg.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + leagueData.Id + "_bg");
            LeagueIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + leagueData.Id);
            LeagueName.text = ServiceLocator.Get<ILocalizationProvider>().Localize(leagueData.LocId);
            if(TierIcon != null)
            {
                if(tierData != null)
                {
                    TierIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + tierData.Id);
                    TierIcon.gameObject.SetActive(true);
                }
                else
                {
                    TierIcon.gameObject.SetActive(false);
                }
            }
            _onClickIcon = onClickIcon;
        }

        public void OnClickIcon()
        {
            if(_onClickIcon != null)
            {
                _onClickIcon();
            }
        }

        /// <summary>
        /// Clears the league sprite references when the cell is destroyed.
        /// </summary>
        public void OnDestroy()
        {
            LeagueBg.sprite = null;
            LeagueIcon.sprite = null;
        }
    }
}
