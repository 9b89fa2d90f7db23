/*
 * Controls one selectable card in the draft. Init stores the card id and two callbacks, fills the
 * card view, and plays the intro. A click reports the card id through onSelect at once, plays two
 * sounds, then plays the selected animation and calls onAnimComplete when it ends. The two
 * callbacks let the owner track the server pick and the animation separately.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.Client.Consumables;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Hail.UI
{
    public class TournamentCardController : UIMonoBehaviour
    {
        private const string ANIM_INTRO = "BtnDraftChooseIntro";
        private const string ANIM_SELECTED = "BtnDraftChooseSelected";

        [SerializeField] private UICharacterCardController _CardView;
        [SerializeField] private Animation _Anim;

        private string _card;
        private Action<string> _onSelect;
        private Action _onAnimComplete;

        public void Init(string card, Action<string> onSelect, Action onAnimComplete)
        {
            _card = card;
            _onSelect = onSelect;
            _onAnimComplete = onAnimComplete;
            SetCardView(card);

            // The selected clip is sampled at its start before the intro plays. The select screen
            // reuses these controllers between picks.
            _Anim.SampleAtTime(ANIM_SELECTED, 0.0f);
            _Anim.Play(ANIM_INTRO);
        }

        /// <summary>
        /// Every click calls onSelect. TournamentCardSelectController ignores the call while its
        /// draft request is pending, but the selected animation still plays and still reports
        /// completion.
        /// </summary>
        public void OnClickCard()
        {
            if (_onSelect != null)
            {
                _onSelect(_card);
            }

            AudioManager.Instance.PlayFromAudioBank("ui_click");
            AudioManager.Instance.PlayFromAudioBank("ui_cardfly");

            StartCoroutine(_Anim.PlayWithCallback(ANIM_SELECTED, () => {
                if (_onAnimComplete != null)
                {
                    _onAnimComplete();
                }
            }));
        }

        private void SetCardView(string card)
        {
            if (_CardView == null)
            {
                return;
            }

            // An unknown card id returns before ClearCard, so the view keeps whatever it showed
            // before.
            CardModel cardModel = GamedataProvider.Gamedata.Cards.FindByPK(card);
            if (cardModel == null)
            {
                return;
            }

            // The displayed level comes from the draft battle mode's level for the card's rarity,
            // not from the player's own collection.
            int cardLevel = GamedataProvider.Gamedata.BattleModes.GetCardLevelForBattleMode((int) cardModel.Rarity, DataBattleMode.DRAFT);
            _CardView.ClearCard();
            // The predicate accepts every card model.
            _CardView.Init(card, cardLevel, (CardModel cardModel2) =>
            {
                return true;
            }, false, false, true);
        }
    }
}
