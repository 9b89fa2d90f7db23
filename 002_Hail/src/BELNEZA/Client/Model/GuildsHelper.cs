/*
 * Localizes a guild user status by appending its enum name verbatim to ID_GUILD_USER_STATUS_ and
 * looking up that tag.
 */
using UnityEngine;

using BELNEZA.Keystone.Services;

namespace BELNEZA.Client.Model
{
	public class GuildsHelper
	{
		public static string GetLocalizedGuildUserStatus( GuildUserStatus status )
		{
			string localizationTag = "ID_GUILD_USER_STATUS_" + status.ToString();
			return LocalizationManager.Instance.Localize( localizationTag );
		}
	}
}
