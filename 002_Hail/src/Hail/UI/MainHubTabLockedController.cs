/*
 * Fills the locked overlay of a hub tab from feature-unlock game data and maps hub screens to
 * feature ids. MainHubTabController calls IsScreenLocked to decide whether an overlay is needed
 * and Init to fill it in.
 */
using BELNEZA.Client.Gamedata;
using UnityEngine;
using BELNEZA.Keystone.Services;
using TMPro;

namespace Hail.UI
{
    public class MainHubTabLockedController : BELNEZA.Keystone.UI.UIMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _TitleText;
        [SerializeField]
        TextMeshProUGUI _UnlockText;
        [SerializeField]
        TextMeshProUGUI _DescriptionText;

        /// <summary>
        /// If no feature data exists for the id, the texts are left as they are in the prefab.
        /// </summary>
        public void Init(MainHubController.HubScreens lockedScreen)
        {
            string featureId = GetFeatureIdForHubScreen(lockedScreen);
            FeatureData lockedFeature = GamedataProvider.Gamedata.FeatureUnlock.GetFeatureDataForID(featureId);
            if (lockedFeature != null)
            {
                SetView(lockedFeature.TITLE_ID, lockedFeature.DESC_ID, (int)lockedFeature.Level, (int)lockedFeature.League);
            }
        }

        /// <summary>
        /// Each text field is optional. Level takes precedence over league: level 5 fills the
        /// format string with the localized level label followed by " 5". When both level and
        /// league are 0, the unlock text is left unchanged.
        /// </summary>
        void SetView(string title, string description, int level, int league)
        {
            if (_TitleText != null)
            {
                _TitleText.text = LocalizationProvider.Localize(title);
            }
            if (_DescriptionText != null)
            {
                _DescriptionText.text = LocalizationProvider.Localize(description);
            }
            if (_UnlockText != null)
            {
                if (level > 0)
                {
                    _UnlockText.text = string.Format(LocalizationProvider.Localize("ID_FEATURE_LOCK_FORMAT"), 
                                                     LocalizationProvider.Localize("ID_FEATURE_LOCK_LEVEL") + " " + level.ToString());
                }
                else if (league > 0)
                {
                    _UnlockText.text = string.Format(LocalizationProvider.Localize("ID_FEATURE_LOCK_FORMAT"), 
                                                     LocalizationProvider.Localize("ID_FEATURE_LOCK_LEAGUE") + " " + league.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the unlock state through the service locator's game data provider, while Init
        /// reads feature data through GamedataProvider.Gamedata.
        /// </summary>
        public static bool IsScreenLocked(MainHubController.HubScreens hubscreen)
        {
            string featureId = GetFeatureIdForHubScreen(hubscreen);
            return ServiceLocator.Get<IGamedataProvider>().Gamedata.FeatureUnlock.IsLocked(featureId);
        }

        /// <summary>
        /// Only Chat, Rewards and Rankings have a feature id. Loadout and Battle fall through and
        /// get string.Empty.
        /// </summary>
        public static string GetFeatureIdForHubScreen(MainHubController.HubScreens screenType)
        {
            string featureId = string.Empty;

            switch (screenType)
            {
                case MainHubController.HubScreens.Chat:
                    featureId = "GUILD";
                    break;
                case MainHubController.HubScreens.Rewards:
                    featureId = "PRISM_SHOP";
                    break;
                //Your Rankings screen
                case MainHubController.HubScreens.Rankings:
                    featureId = "EVENT";
                    break;
            }

            return featureId;
        }
    }
}
