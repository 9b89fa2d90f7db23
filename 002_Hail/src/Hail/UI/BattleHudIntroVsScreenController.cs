/*
 * Puts both players' display names on the battle intro screen and gives the base controller the
 * sounds to play for the intro and the outro.
 */
using BELNEZA.Client.Model;
using UnityEngine;
using TMPro;
using UnityEngine.U2D;

namespace Hail.UI
{
	// Controls the intro screen window for a battle
	public class BattleHudIntroVsScreenController : BattleHudIntroBaseScreenController
	{
		[SerializeField]
		private TextMeshProUGUI OpponentName;
		[SerializeField]
		private TextMeshProUGUI PlayerName;

		protected override void Start()
		{
			base.Start();

			// A label is filled only when its field is assigned and that player's data exists, so
			// a missing game instance or player leaves the prefab's text unchanged.
			if(HailGame.Instance != null)
			{
				if(OpponentName != null && HailGame.Instance.GameData.Opponent != null)
				{
					OpponentName.text = User.GetDisplayName(HailGame.Instance.GameData.Opponent.Nickname);
				}

				if(PlayerName != null && HailGame.Instance.GameData.Player != null)
				{
					PlayerName.text = User.GetDisplayName(HailGame.Instance.GameData.Player.Nickname);
				}
			}
		}

		protected override void PlayIntroSound()
		{
			AudioManager.Instance.PlayFromAudioBank("battle_intro");
		}

		protected override void PlayOutroSound()
		{
			AudioManager.Instance.PlayFromAudioBank("battle_fight");
		}
	}
}
