/*
 * Shows a popup asking whether to accept a revenge match and forwards the player's choice to the
 * two callbacks given to Init. Init stores both callbacks and, when a timer widget is assigned,
 * starts a ten-second countdown with OnCancel as its completion callback. OnConfirm and OnCancel
 * each invoke their callback before closing the window.
 */
using System;

using BELNEZA.Keystone.Services;



using UnityEngine;

using UnityEngine.UI;



using TMPro;



using UI;



namespace Hail.UI

{

    public class RevengeRequestPopupController : WindowController

    {

        private ITimeProvider _timeProvider;

        [SerializeField]

        private TimerWidgetController _timer;



        private System.Action _onConfirm;

        private System.Action _onCancel;

        private ITimeProvider TimeProvider

        {

            get

            {

                if (_timeProvider == null)

                {

                    // Resolved on first use, so the service is looked up only when Init needs a
                    // timestamp.
                    _timeProvider = ServiceLocator.Get<ITimeProvider>();

                }



                return _timeProvider;

            }

        }



        public void Init(System.Action onConfirm, System.Action onCancel)

        {

            _onConfirm = onConfirm;

            _onCancel = onCancel;



            if (_timer != null)

            {

                _timer.Init(TimeProvider.GetUTCTime() + 10d, OnCancel, LocalizationManager.Instance.Localize("ID_REVENGE_ACCEPT_TIME_REMAINING"));

            }

        }

        public void OnConfirm()

        {

            _onConfirm.Invoke();

            Close();

        }



        public void OnCancel()

        {

            _onCancel.Invoke();

            Close();

        }

    }

}
