/*
 * Shows one card in a league's unlock grid by delegating to a UICharacterCardController, and
 * supplies the members IPoolObject requires. The card is presented as unlocked only when its
 * ArenaUnlock is at or below playerLeague and CardManager reports it released.
 */
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class ArenaUnlocksCellController : BELNEZA.Keystone.UI.ScrollViewCell, IPoolObject
    {
        [SerializeField] private UICharacterCardController _CardController;

        public void Init(string cardId, int playerLeague)
        {
            _CardController.Init(cardId, -1, card => card.ArenaUnlock <= playerLeague && CardManager.Instance.IsCardReleased(card.ID), false, true, true);
        }

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Finds the CanvasGroup on first access, adds one if none exists, and caches it.
        /// </summary>
        public CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                }

                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }

        public void OnClick()
        {
            if (_CardController != null)
            {
                _CardController.OnClick();
            }
        }

        public string GetPrefabPath()
        {
            return "ui_bundle/Hail/2.0_MainHub/ArenaUnlocksCell";
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public void OnReuse()
        {

        }

        public void OnRelease()
        {

        }
    }
}
