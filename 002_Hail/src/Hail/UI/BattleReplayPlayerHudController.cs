/*
 * Shows one side of a replay: the player's info panel, mana bar and loadout tray, all fed by the
 * parent replay HUD. Each method forwards to its child component and skips any that isn't
 * assigned. The mana bar calls TimeTick on its tick, which pushes the bar's current mana into the
 * loadout so the tray follows the mana level.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public  class BattleReplayPlayerHudController : MonoBehaviour
    {
        [SerializeField]
        private UserInfoController _PlayerInfo;

        [SerializeField]
        private BattleHudManaBarController _ManaBarController;

        [SerializeField]
        private BattleHudLoadoutController _LoadoutController;

        public void Init(HailGame.PlayerTags player, UserInfoController.Config playerInfo, BattleHudController.Setup setupConfig)
        {
            if (_PlayerInfo != null)
            {
                _PlayerInfo.Init(playerInfo);
            }

            if (_ManaBarController != null)
            {
                // TimeTick is handed over as the mana bar's tick callback.
                _ManaBarController.Init(player, setupConfig.StartMana, setupConfig.MaxMana, setupConfig.ManaFillTime, TimeTick);
            }

            if (_LoadoutController != null)
            {
                // No input callbacks are given. The callback passed here seeds the loadout with
                // setupConfig.StartMana.
                _LoadoutController.Init(player, null, setupConfig.LoadoutTraySize, null, () =>
                {
                    _LoadoutController.OnManaUpdate(setupConfig.StartMana);
                }, false);
                // The ability card is display-only in a replay, so its input is switched off.
                _LoadoutController.AbilityCard.DisableInputFunctionality();
            }
        }

        public void TimeTick()
        {
            if (_LoadoutController != null)
            {
                _LoadoutController.OnManaUpdate(_ManaBarController.currentMana);
            }
        }

        public void UpdateMana(BattleHudManaBarController.UpdateConfig config)
        {
            if (_ManaBarController != null) {
                _ManaBarController.UpdateManaBar(config);
            }
        }
        public void ActivateSpecial()
        {
            // Plays the used animation only when the loadout has an ability card to show it on.
            if (_LoadoutController != null && _LoadoutController.AbilityCard) {
                _LoadoutController.AbilityCard.PlayAbilityUsed();
            }
        }

        public void UpdateLoadout()
        {
            if (_LoadoutController != null) {
                _LoadoutController.OnLoadoutUpdate();
            }
        }

        public void AddNextCardToLoadoutQueue(CardData card, float cooldownSeconds)
        {
            if (_LoadoutController != null)
            {
                _LoadoutController.AddNextCardToQueue(card, cooldownSeconds);
            }
        }

        /// <summary>
        /// Ticks go only to the ability card's timer, and nothing happens when either the loadout
        /// or its ability card is missing.
        /// </summary>
        public virtual void DecreaseAbilityTimer(int ticks)
        {
            if (_LoadoutController != null && _LoadoutController.AbilityCard != null)
            {
                _LoadoutController.AbilityCard.DecreaseTimer(ticks);
            }
        }

        public void PlayLoadoutIntro()
        {
            if (_LoadoutController != null)
            {
                _LoadoutController.PlayIntro();
            }
        }

        public void ToggleTrophies(bool enable)
        {
            if (_PlayerInfo != null) {
                _PlayerInfo.ToggleTrophies(enable);
            }
        }
    }
}
