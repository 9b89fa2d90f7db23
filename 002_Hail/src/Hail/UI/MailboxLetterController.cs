/*
 * Base view for a mail letter. Init stores the gift and claim callback and writes the subject and
 * message. ClaimGift plays the claim effect and passes the gift to the callback. Subclasses such
 * as the gift letter override both.
 */
using System;
using UnityEngine;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

using BELNEZA.Client.Service;
using UnityEngine.UI;

namespace Hail.UI
{
    public class MailboxLetterController : BELNEZA.Keystone.UI.UIMonoBehaviour
    {
        public ScrollRect               Scroll;

        public TextMeshProUGUI          SubjectLabel;

        public TextMeshProUGUI          MessageLabel;

        public global::UI.FXUIController ClaimParticle;

        protected Gift _gift;

        protected Action<Gift, Action> _claimAction;

        public virtual void Init(Gift gift, Action<Gift, Action> claimAction)
        {
            _gift = gift;
            _claimAction = claimAction;
            SubjectLabel.text = gift.Subject;
            MessageLabel.text = gift.Message;
            if(Scroll != null)
            {
                // A normalized position of (1,1) scrolls the content to its top, so a long message
                // starts from its beginning.
                Scroll.normalizedPosition = Vector2.one;
            }
        }

        public virtual void ClaimGift()
        {
            if(_claimAction != null)
            {
                if(ClaimParticle != null)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
                    ClaimParticle.PlayParticle(0);
                }

                // The completion callback is empty and _claimAction is not cleared, so every call
                // invokes the claim again.
                _claimAction(_gift, () =>
                {
                });
            }
        }
    }
}
