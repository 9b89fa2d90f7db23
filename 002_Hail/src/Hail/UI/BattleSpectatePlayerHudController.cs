/*
 * Shows one side while spectating: player info, mana bar, the special ability slot and a tray of
 * eight card slots that start as placeholders. Cards become known only as they are played.
 * OnPlayerCardUsed puts each new card id into the first empty entry of _playerCards and reveals
 * the matching tray slot, so tray order follows the order in which cards were first played.
 * Abilities go to the special slot instead, and towers and ids with no model are not added to the
 * tray. The slots share indices with _playerCards, which is why CreateCards builds one slot per
 * array entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class BattleSpectatePlayerHudController : UIMonoBehaviour
    {
        [SerializeField]
        private UserInfoController _PlayerInfo;

        [SerializeField]
        private BattleHudManaBarController _ManaBarController;

        [SerializeField]
        private BattleHudLoadoutAbilitySlot _SpecialCard;

        [SerializeField]
        private Transform _CardsContainer;

        private CardData _ability;
        private HailGame.PlayerTags _owner;
        /// <summary>
        /// Built in the same order as _playerCards, so equal indices refer to the same card.
        /// </summary>
        private List<BattleSpectateCardSlotController> _trayCards = new List<BattleSpectateCardSlotController>();
        /// <summary>
        /// Holds revealed cards by tray position. The array length fixes the tray at eight slots,
        /// and null entries are still hidden.
        /// </summary>
        private CardData[] _playerCards = new CardData[8];

        public void Init (HailGame.PlayerTags player, UserInfoController.Config playerInfo, CardData abilityCard, BattleHudController.Setup setupConfig)
        {
            _owner = player;
            if (_PlayerInfo != null) {
                _PlayerInfo.Init(playerInfo);
            }

            if (_ManaBarController != null)
            {
                _ManaBarController.Init(player, setupConfig.StartMana, setupConfig.MaxMana, setupConfig.ManaFillTime, TimeTick);
            }

            // Slots are built before the ability is stored, and each starts from a null entry of
            // _playerCards.
            CreateCards();

            _ability = abilityCard;
            InitSpecialAbilityCard();
        }

        public void CreateCards()
        {
            for (int i = 0; i < _playerCards.Length; i++) {
                BattleSpectateCardSlotController card = UIPrefabsManager.Load<BattleSpectateCardSlotController>("Hail/Cards/SpectateCardSlot", false, false, false);
                card.transform.SetParent(_CardsContainer, false);
                card.Init(_playerCards[i], i);
                _trayCards.Add(card);
            }
        }

        public void InitSpecialAbilityCard()
        {
            CardData abilityData = _ability;

            if (_SpecialCard != null)
            {
                if (abilityData != null) {
                    // The slot's timer starts from the ability's Cooldown, and input is disabled
                    // since spectators only watch.
                    _SpecialCard.Init(null, (int)abilityData.Model.Cooldown, null, _owner);
                    _SpecialCard.DisableInputFunctionality();
                }
                else {
                    // card not defined, disable
                    _SpecialCard.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Kept empty; it only serves as the mana bar's tick callback.
        /// </summary>
        public void TimeTick()
        {
        }

        public void ToggleTrophies(bool enable)
        {
            if (_PlayerInfo != null) {
                _PlayerInfo.ToggleTrophies(enable);
            }
        }

        public void UpdateMana(BattleHudManaBarController.UpdateConfig config)
        {
            if (_ManaBarController != null) {
                _ManaBarController.UpdateManaBar(config);
            }
        }

        public void OnPlayerCardUsed(string id, int level)
        {
            // Already revealed ids return without changes, so repeated reports are ignored.
            if (!CardWasRevealed(id)) {

                CardModel model = GamedataProvider.Gamedata.Cards.GetCardModelByID(id);

                // dont reveal abilities or towers
                if (model == null || CardManager.IsAbility(id) || CardManager.IsTower(id)) {
                    // An ability isn't added to the tray; it is shown on the special slot and
                    // animated as used. Towers and ids with no model are dropped.
                    if (CardManager.IsAbility(id)) {
                        _SpecialCard.ShowCard(_ability);
                        _SpecialCard.PlayAbilityUsed();
                    }
                    return;
                }

                // Finds the first empty entry: with slots 0 and 1 filled, nextIndex is 2. When all
                // eight are filled it stays 0, so slot 0 is written over.
                int nextIndex = 0;
                for (int i = 0; i < _playerCards.Length; i++)
                {
                    if (_playerCards[i] == null) {
                        nextIndex = i;
                        break;
                    }
                }

                _playerCards[nextIndex] = new CardData(model, level);
                RevealCard(nextIndex);
            }
        }

        /// <summary>
        /// Scans every entry by id and returns true if any entry matches.
        /// </summary>
        bool CardWasRevealed(string id)
        {
            bool wasRevealed = false;
            for (int i = 0; i < _playerCards.Length; i++) {
                if(_playerCards[i] != null && _playerCards[i].GetID().Equals(id)) {
                    wasRevealed = true;
                }
            }
            return wasRevealed;
        }

        void RevealCard(int slotIndex)
        {
            // Ignores an index with no tray slot behind it.
            if (slotIndex >= 0 && slotIndex < _trayCards.Count) {
                _trayCards[slotIndex].RevealCard(_playerCards[slotIndex]);
            }
        }

        /// <summary>
        /// Does nothing; in this class the tray changes only through OnPlayerCardUsed.
        /// </summary>
        public void UpdateLoadout()
        {
        }

        public virtual void DecreaseAbilityTimer(int ticks)
        {
            if (_SpecialCard != null)
            {
                _SpecialCard.DecreaseTimer(ticks);
            }
        }

        public void PlayLoadoutIntro()
        {
            StartCoroutine(PlayIntroRoutine());
        }

        /// <summary>
        /// Starts each slot's intro 0.2 seconds of scaled time after the previous one, so with
        /// eight slots the last begins 1.4 seconds after the first.
        /// </summary>
        IEnumerator PlayIntroRoutine()
        {
            for (int i = 0; i < _trayCards.Count; i++) {
                _trayCards[i].PlayIntro();
                yield return new WaitForSeconds(.2f);
            }
        }
    }
}
