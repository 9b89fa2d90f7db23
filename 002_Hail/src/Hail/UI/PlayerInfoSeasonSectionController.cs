/*
 * Fills the season part of the player info popup from a profile. One block shows this season's
 * highest trophies, a tier icon and a countdown to the season end, and another shows the best and
 * previous season ranks and trophies. Init first checks that the gamedata has a player tier, and
 * if not, it hides both blocks. Otherwise each setup method returns false when its data is missing
 * or zero, and Init hides that block. Blocks are only hidden here, never shown again.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class PlayerInfoSeasonSectionController : UIMonoBehaviour
    {
        [SerializeField] private GameObject _CurrentSeasonGroup;
        [SerializeField] private Image _LeagueIcon;
        [SerializeField] private TextMeshProUGUI _SeasonHighest;
        [SerializeField] private TimerWidgetController _SeasonTimer;

        [SerializeField] private GameObject _LeagueSeasonGroup;
        [SerializeField] private Image _BestSeasonIcon;
        [SerializeField] private TextMeshProUGUI _BestSeasonRank;
        [SerializeField] private TextMeshProUGUI _BestSeasonTrophies;
        [SerializeField] private Image _PrevSeasonIcon;
        [SerializeField] private TextMeshProUGUI _PrevSeasonRank;
        [SerializeField] private TextMeshProUGUI _PrevSeasonTrophies;

        private UserProfileResponse _profile;

        public void Init(UserProfileResponse profile)
        {
            // Without a season tier for the player the season parts of the UI are disabled
            var isCurrentSeasonActive = GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTier() != null;


            if (!isCurrentSeasonActive)
            {
                DisableCurrentSeasonGroup();
                DisableLeagueSeasonGroup();
            }
            else
            {
                // The profile is stored only in this branch, and both setup methods read it from
                // the field instead of taking a parameter.
                _profile = profile;

                if (!SetUpCurrentSeasonInfo())
                {
                    DisableCurrentSeasonGroup();
                }

                if (!SetUpLeagueSeasonInfo())
                {
                    DisableLeagueSeasonGroup();
                }
            }
        }

        private bool SetUpCurrentSeasonInfo()
        {
            // Setup fails when any link to the current season is missing or the UTC time is past
            // its EndTime, so the block disappears once the season is over.
            if (_profile == null
                || _profile.UserPVP == null
                || ClientManager.Instance == null
                || ClientManager.Instance.GiftService == null
                || ClientManager.Instance.GiftService.CurrentSeason == null
                || ClientManager.Instance.GetUTCTime() > ClientManager.Instance.GiftService.CurrentSeason.EndTime)
            {
                return false;
            }

            // Zero or fewer trophies this season counts as no data.
            if (_profile.UserPVP.CurrentSeasonHighestTrophies <= 0)
            {
                return false;
            }

            SetTierIconForTrophies(_LeagueIcon, _profile.UserPVP.CurrentSeasonHighestTrophies);

            TMProExtension.Text(_SeasonHighest, _profile.UserPVP.CurrentSeasonHighestTrophies.ToString());
            // The countdown targets the current season's end time.
            _SeasonTimer.Init(ClientManager.Instance.GiftService.CurrentSeason.EndTime, null, string.Empty);

            return true;
        }

        /// <summary>
        /// The sprite is left unchanged when the icon is unset or the trophy count matches no tier.
        /// </summary>
        private void SetTierIconForTrophies(Image icon, int trophies)
        {
            if (icon != null)
            {
                var tier = GamedataManager.Instance.Gamedata.SeasonTiersData.GetTierByTrophies(trophies);
                if (tier != null)
                {
                    icon.sprite =
                        HailSpriteManager.Instance.GetSprite("HailAtlas_Global",
                            "icon_" + tier.Id + "_small");
                }
            }
        }

        private bool SetUpLeagueSeasonInfo()
        {
            if (_profile == null  || _profile.UserPVP == null)
            {
                return false;
            }

            // Both ranks must be positive, so a player with a best rank but no last-season rank
            // has the whole block hidden.
            if (_profile.UserPVP.BestSeasonRank <= 0 || _profile.UserPVP.LastSeasonRank <= 0)
            {
                return false;
            }

            TMProExtension.Text(_BestSeasonRank, _profile.UserPVP.BestSeasonRank.ToString());
            TMProExtension.Text(_BestSeasonTrophies, _profile.UserPVP.BestSeasonTrophies.ToString());
            SetTierIconForTrophies(_BestSeasonIcon, _profile.UserPVP.BestSeasonTrophies);

            TMProExtension.Text(_PrevSeasonRank, _profile.UserPVP.LastSeasonRank.ToString());
            TMProExtension.Text(_PrevSeasonTrophies, _profile.UserPVP.LastSeasonTrophies.ToString());
            SetTierIconForTrophies(_PrevSeasonIcon, _profile.UserPVP.LastSeasonTrophies);

            return true;
        }

        private void DisableCurrentSeasonGroup()
        {
            if (_CurrentSeasonGroup != null)
            {
                _CurrentSeasonGroup.SetActive(false);
            }
        }

        private void DisableLeagueSeasonGroup()
        {
            if (_LeagueSeasonGroup != null)
            {
                _LeagueSeasonGroup.SetActive(false);
            }
        }
    }
}
