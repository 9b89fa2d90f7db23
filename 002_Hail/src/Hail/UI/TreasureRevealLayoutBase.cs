using System;
using UnityEngine;
using TMPro;
using Hail.Audio;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using Gameplay;
using System.Collections;

namespace Hail.UI
{
    /// <summary>
    /// A layout for one revealed reward. Subclasses give the FX id and may override the reveal
    /// animation and the skip behaviour.
    /// </summary>
    public abstract class TreasureRevealLayoutBase : UIMonoBehaviour
    {
        #region EDITOR EXPOSED VARIABLES

        #region Animation

        [SerializeField] protected Animation _Animation;    //animator which contains all the animation clips related to the layout itself
        #endregion

        #region Text fields
        
        [SerializeField] private TextMeshProUGUI _NameText;  //Reward name text under the name tag label(sb/gc for example)
        [SerializeField] protected TextMeshProUGUI _CardTypeText;    //reward type text which appears under the reward name - (gold coins/bonus/char card for example)
        #endregion

        #region Containers

        [SerializeField] protected Transform _CardContainer; //Container the RewardItemCard(s) instances(only for item type reward layouts)
        #endregion

        #region FX

        [SerializeField] private UIFXController _IdleFX;   // FX controller for idle ec instance
        [SerializeField] private UIFXController _FlyEndFX; // FX controller for card fly intance
        #endregion

        #endregion

        #region CONSTSTATIC

        #region Animations

        //layout animations
        private const string ANIM_IN = "ChestOpeningLayoutIn";                            //animation for the reward in - appears by translation
        private const string ANIM_OUT = "ChestOpeningLayoutOut";                          //animation for the reward out - appear moved down and disappears
        private const string ANIM_HIDDEN = "ChestOpeningLayoutHidden";                    //hides the reward invisible
        private const string ANIM_IDLE = "ChestOpeningLayoutIdle";                        //idle animation which hides the reward and idles the card(y axis shake)
        #endregion

        #region EC Prefixes

        private const string EC_PREFIX_IDLE = "ec_ui_chest_card_idle_";                   //sets the variation of idle fx according by id
        private const string EC_PREFIX_FLY_END = "ec_ui_chest_card_fly_end_";             //sets the variation of fly end fx according by id
        #endregion

        /// <summary>
        /// Not read in this base class; FX variants are chosen from GetFxId.
        /// </summary>
        protected int _fxAppendID = default(int);                //determines the id of the FX variation
        #endregion

        #region ChestReveal Inner Classes
        /// <summary>
        /// The layout configuration - main properties
        /// </summary>
        public class Config
        {
            public int CurrentSoftCurrency;
            public int OverflowSoftCurrency;
            public int OverflowQuantity;
            public int StartCount;
            public int EndCount;
            public IConsumable Treasure;
        }
        #endregion

        #region -Base methods------------------------------------------------------------------------------



        /// <summary>
        /// Each class should return a different int in order to splice properly with the fx ec's
        /// </summary>
        public abstract int GetFxId();

        protected TreasureRevealLayoutBase()
        {
        }

        protected TreasureRevealLayoutBase.Config _config;      //the reward configuration

        /// <summary>
        /// Inits the text fields and the fx ec's according to reward type(card/item/currency for example - see 'GetFxId')
        /// </summary>
        /// <param name="layoutConfig"></param>
        public virtual void Init(TreasureRevealLayoutBase.Config layoutConfig)
        {
            _config = layoutConfig;

            SetText(_NameText, _config.Treasure.GetLocalizedName());

            SetFxIds();
        }

        /// <summary>
        /// Adds fx appends in order to load the proper fx variations for this layout(idle fx, fly end fx)
        /// </summary>
        private void SetFxIds()
        {
            int idxR = GetFxId();

            string ecIdle = EC_PREFIX_IDLE + idxR;
            if (!UIFXController.ECExists(ecIdle))
            {
                ecIdle = EC_PREFIX_IDLE + "0";
            }
            string ecFlyEnd = EC_PREFIX_FLY_END + idxR;
            if (!UIFXController.ECExists(ecFlyEnd))
            {
                ecFlyEnd = EC_PREFIX_FLY_END + "0";
            }
            if (_IdleFX != null)
            {
                _IdleFX.ECString = ecIdle;
            }
            if (_FlyEndFX != null)
            {
                _FlyEndFX.ECString = ecFlyEnd;
            }
        }

        /// <summary>
        /// Animation in - play 'ANIM_IN' animation
        /// </summary>
        /// <param name="onComplete"></param>
        public void AnimateIn(Action onComplete)
        {
            // If _Animation is null, onComplete is never called, so a caller waiting on it stays
            // blocked.
            if (_Animation != null)
            {
                StartCoroutine(_Animation.PlayWithCallback(ANIM_IN, onComplete));
            }
        }

        /// <summary>
        /// Animation out - play 'ANIM_OUT' animation
        /// </summary>
        /// <param name="onComplete"></param>
        public void AnimateOut(Action onComplete)
        {
            if (_Animation != null)
            {
                StartCoroutine(_Animation.PlayWithCallback(ANIM_OUT, onComplete));
            }
        }

        /// <summary>
        /// Each layout has its own reveal animation definition, and as such in the beginning of the layout lifecycle
        /// there is currently nothing but a dummy animation between 2 callbacks: start and end
        /// </summary>
        /// <param name="onComplete"></param>
        public void AnimateReveal(Action onComplete)
        {
            // The base reveal is a fixed 2 second wait. Subclasses replace PlayAnimation for their
            // own sequence.
            StartCoroutine(PlayAnimation(delegate
            {
                OnSequenceEnd(onComplete);
            }));
        }

        /// <summary>
        /// Each layout has its own reveal animation definition, and as such in the beginning of the layout lifecycle
        /// there is currently nothing but a dummy animation between 2 callbacks: start and end
        /// </summary>
        /// <param name="onComplete"></param>
        protected virtual IEnumerator PlayAnimation(Action onComplete)
        {
            yield return new WaitForSeconds(2f);
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Skips the intro: the idle and fly end FX are played instantly and the sequence ends.
        /// </summary>
        /// <param name="onComplete"></param>
        public virtual void SkipIntro(Action onComplete = null)
        {
            //Play the idle and fly end FX
            _IdleFX.PlayEC();
            // Unlike SetFxIds, this does not check for null FX controllers.
            _FlyEndFX.PlayEC();
            
            // The controller calls this with no callback, so here it does nothing unless a
            // subclass passes one.
            OnSequenceEnd(onComplete);
        }

        /// <summary>
        /// This function is being called when layout reveal is skipped, or when layout reveal animation has ended and the player is checking out the info.  
        /// </summary>
        public virtual void SkipReveal(Action onComplete = null)
        {
            OnSequenceEnd(onComplete);
        }

        /// <summary>
        /// callback for the 3 animations: intro, reveal,
        /// and outro
        /// </summary>
        /// <param name="onComplete"></param>
        protected void OnSequenceEnd(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        #endregion

        #region -helpers-----------------------------------------------------------------------------------
        /// <summary>
        /// Simple set text.
        /// </summary>
        /// <param name="textComponent"></param>
        /// <param name="text"></param>
        protected void SetText(TextMeshProUGUI textComponent, string text)
        {
            if (textComponent != null)
            {
                textComponent.text = text;
            }
        }

        /// <summary>
        /// plays idle animation by name and stops other animations.
        /// </summary>
        protected void PlayIdleAnim()
        {
            if (_Animation != null)
            {
                // Stops every clip first so that Play does not blend the idle clip with a clip
                // still running.
                _Animation.Stop();
                _Animation.Play(ANIM_IDLE);
            }
        }

        /// <summary>
        /// plays hide animation by name and stops other animations.
        /// </summary>
        protected void PlayHiddenAnim()
        {
            if (_Animation != null)
            {
                _Animation.Stop();
                _Animation.Play(ANIM_HIDDEN);
            }
        }
        #endregion------------------------------------------------------------------------  
    }
}
