/*
 * Fills a donations tooltip once, on Start, with the player's daily donations against their
 * league's daily cap and the time left until the next UTC midnight.
 */
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using System;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	public class GuildDonationsTooltipController : UIMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _ValueDonated;
		[SerializeField] private TextMeshProUGUI _ResetsTime;

		private int DailyDonations => BELNEZA.Client.ClientManager.Instance.GuildService.DailyDonations;

		private void Start()
		{
			if (_ValueDonated != null)
			{
				var max = GamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague().GuildMaxDailyDonationsAmount;
				_ValueDonated.text = string.Format(LocalizationProvider.Localize("ID_DONATION_VALUE_DONATED_FORMAT"), DailyDonations, max);
			}

			if (_ResetsTime != null)
			{
				// The reset is the next UTC midnight. At 22:30 UTC the date advances one day and
				// its time is cut to 00:00, leaving 1h30m to pass to the formatter.
				DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				DateTime date = EPOCH.AddSeconds(BELNEZA.Client.ClientManager.Instance.GetUTCTime());
				DateTime tomorrow = date.AddDays(1);
				tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0, DateTimeKind.Utc);
				TimeSpan timeLeftForReset = tomorrow.Subtract(BELNEZA.Client.ClientManager.Instance.GetUTCDateTime());

				_ResetsTime.text = string.Format(LocalizationProvider.Localize("ID_DONATION_RESETS_IN_FORMAT"), timeLeftForReset.GetFormattedTime(2));
			}
		}
	}
}
