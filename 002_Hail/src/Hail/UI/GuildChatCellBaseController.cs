/*
 * Base for guild chat cells. Init stores the ChatMessage in the protected _message field that
 * subclasses read, and fills whichever sender, rank, text and time labels are assigned, so a cell
 * prefab may leave any of them out. OnClickShowProfile fills the current profile tooltip with the
 * sender's nickname.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using System.Collections;

namespace Hail.UI
{
    public class GuildChatCellBaseController : UIMonoBehaviour
    {
        [SerializeField] private Text _Player;
        [SerializeField] private Text _Rank;
        [SerializeField] private Text _Message;
        [SerializeField] private Text _Time;

        protected ChatMessage _message;

        public virtual void Init(ChatMessage message)
        {
            _message = message;
            
            // The sender label is left untouched when the message has no sender.
            if(_Player != null && !string.IsNullOrEmpty(_message.From))
            {
                _Player.text = User.GetDisplayName(_message.From);
            }
                
            if(_Rank != null)
            {
                _Rank.text = GuildsHelper.GetLocalizedGuildUserStatus(_message.GuildStatus);
            }
                
            if(_Message != null)
            {
                _Message.text = _message.Message;
            }
                
            if(_Time != null)
            {
                _Time.text = _message.GetTimestampText();
            }
        }
        
        
        public void OnClickShowProfile()
        {
            StartCoroutine(ShowProfileRoutine());
        }

        IEnumerator ShowProfileRoutine()
        {
            // Waits one frame before looking up the current tooltip. If no tooltip is open then,
            // or it has no profile component, the routine ends without effect.
            yield return null;

            GlobalTooltipController tooltip = GlobalTooltipController.CURRENT_TOOLTIP;

            if(tooltip == null)
            {
                yield break;
            }

            ProfileTooltipController profile = tooltip.GetComponent<ProfileTooltipController>();

            if(profile != null)
            {
                ProfileTooltipController.Config config = new ProfileTooltipController.Config();

                config.Nickname = _message.From;

                profile.Init(config);
            }
        }
    }
}
