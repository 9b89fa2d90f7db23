/*
 * Shows one loss slot as empty or marked, either at once or with sound and animation.
 */
using UnityEngine;
using BELNEZA.Keystone;

namespace Hail.UI
{
    public class TournamentLossPipController : MonoBehaviour
    {
        private const string ANIM_LOSS = "TournamentLoss";

        [SerializeField] private Animation _LossAnim;

        /// <summary>
        /// Jumps to the last or first frame of the loss clip to show the slot's state without
        /// playing it or its sound.
        /// </summary>
        public void ToggleIcon(bool on)
        {
            if (_LossAnim == null)
            {
                return;
            }

            if (on)
            {
                _LossAnim.SampleAtTime(ANIM_LOSS, _LossAnim.GetClip(ANIM_LOSS).length);
            } 
            else
            {
                _LossAnim.SampleAtTime(ANIM_LOSS, 0f);
            }
        }

        public void PlayLoss()
        {
            if (_LossAnim == null)
            {
                return;
            }

            AudioManager.Instance.PlayFromAudioBank("ui_tournamentloss");
            _LossAnim.Play(ANIM_LOSS);
        }
    }
}
