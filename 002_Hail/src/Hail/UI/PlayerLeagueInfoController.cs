/*
 * Shows the user's league name and trophy count. They refresh at Start and whenever
 * USER_STATS_UPDATED is broadcast while the object is enabled. The listener is added in OnEnable
 * and removed in OnDisable, so a disabled object receives no updates.
 */
using UnityEngine;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;

namespace Hail.UI
{
	public class PlayerLeagueInfoController : UIMonoBehaviour
	{
		#region Inspector Fields

		[SerializeField] private TextMeshProUGUI _LeagueText;
		[SerializeField] private TextMeshProUGUI _TrophiesText;

		#endregion

		private void Start()
		{
			SetStats();
		}

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", SetStats);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", SetStats);
		}

		private void SetStats()
		{
			var stats = ServiceLocator.Get<IUserStatProvider>();
			// Nothing is updated when no IUserStatProvider is registered.
			if (stats != null)
			{
				// The tier is looked up by trophy count. If no tier matches, the league number is
				// formatted into ID_GLOBAL_LEAGUE_FORMAT instead of showing a tier name.
				SeasonTiersData data = GamedataProvider.Gamedata.SeasonTiersData.GetTierByTrophies((int)stats.UserStat.Trophies);
	            if (_LeagueText != null)
	            {
	                if (data == null)
	                {
	                    _LeagueText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEAGUE_FORMAT"), stats.UserStat.League);
	                }
	                else
	                {
	                    _LeagueText.text = LocalizationProvider.Localize(data.LocId);
	                }
	            }
				global::UI.TMProExtension.Text(_TrophiesText, stats.UserStat.Trophies.ToString());
			}
		}
	}
}
