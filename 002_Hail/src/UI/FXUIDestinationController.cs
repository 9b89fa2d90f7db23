/*
 * Target of a flying effect; it registers with FXUIManager while enabled. PlayFlyFX copies the
 * origin's curve and duration into AnimCurveTool, plays the optional start effect and this
 * controller's own effect, then animates from the origin's position to ECParent. When that
 * animation completes, it stops the effect and plays FXOnFinish.
 */
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using Hail.UI;

namespace UI
{
    [System.Serializable]
	public class FXUIDestinationController : FXUIController
    {
        public FXFlyingType FXType;
        public FXUIController FXOnStart;
        public FXUIController FXOnFinish;
        public AnimCurveTool AnimCurveTool;

        bool _isPlaying = false;
        public bool IsPlaying
        {
            get { return _isPlaying; }
        }

        public void PlayFlyFX(FXUIOriginController origin)
        {
            AnimCurveTool.Curve = origin.AnimCurve;
            AnimCurveTool.Duration = origin.Duration;

            if (FXOnStart != null)
            {
                FXOnStart.PlayEC();
            }

            Vector3 startPos = origin.transform.position;

            if (!origin.UICanvas)
            {
                // Origins outside the UI canvas have their position converted with
                // WindowsManager.SuperCamToUICam before animating.
                startPos = WindowsManager.SuperCamToUICam(startPos);
            }

            PlayEC();

            _isPlaying = true;

            AnimCurveTool.Animate(startPos, ECParent.transform.position, 
                () =>
                {
                        _isPlaying = false;

                        // FXOnFinish is skipped if the effect already ended or was stopped before
                        // the animation completed.
                        if (_playing)
                        {
                            StopEC();

                            if (FXOnFinish != null)
                            {
                               FXOnFinish.PlayEC();
                            }
                        }

                }, 1);

        }

        /// <summary>
        /// These overrides do not call the base, so enabling or disabling only registers or
        /// unregisters and never auto-plays or stops the effect.
        /// </summary>
        protected override void OnEnable()
        {
            FXUIManager.Instance.RegisterFlyingFX(this);
        }

        protected override void OnDisable()
        {
            FXUIManager.Instance.UnregisterFlyingFX(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FXUIManager.Instance.UnregisterFlyingFX(this);
        }
    }
}
