/*
 * Shows a player's display name and, on click, opens the player info window for that nickname.
 * Init must run before OnClickProfile, which reads _config.
 */
using UnityEngine;

using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;

namespace Hail.UI
{
	public class ProfileTooltipController : UIMonoBehaviour
	{
		public class Config
		{
			public string Nickname;
		}

		[SerializeField] private TextMeshProUGUI _ProfileName;

		private Config _config;

		public void Init(Config config)
		{
			_config = config;

			_ProfileName.text = User.GetDisplayName(_config.Nickname);
		}

		public void OnClickProfile()
		{
			PlayerInfoController infoController = WindowsManager.Open<PlayerInfoController>("Hail/2.0_MainHub/Guilds/6.7_PlayerInfo");
			if (infoController != null)
			{
				infoController.Init(_config.Nickname, false, true);
			}
		}
	}
}
