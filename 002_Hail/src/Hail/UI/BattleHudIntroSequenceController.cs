/*
 * Plays two intro screens one after another, the battle-type screen and then the versus screen,
 * and then calls onComplete. Both are opened up front and deactivated. Each is activated after its
 * own Delay, runs its PlayRoutine to the end, and is closed before the next one begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hail.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class BattleHudIntroSequenceController : MonoBehaviour
    {

       public void StartSequence(Action onComplete) {

            List<BattleHudIntroBaseScreenController> screenSequence = new List<BattleHudIntroBaseScreenController>();

            BattleHudIntroBaseScreenController screen = WindowsManager.Open<BattleHudIntroBaseScreenController>("Hail/1.0_Battle/BattleIntroScreen_BattleType", UILayer.SCREEN, false);
            // Deactivated straight after opening so it stays hidden until its turn in
            // PlaySequence.
            screen.gameObject.SetActive(false);
            screenSequence.Add(screen);

            screen = WindowsManager.Open<BattleHudIntroBaseScreenController>("Hail/1.0_Battle/BattleIntroScreen_Vs", UILayer.SCREEN, false);
            screen.gameObject.SetActive(false);
            screenSequence.Add(screen);

            StartCoroutine(PlaySequence(screenSequence, onComplete));
        }

        IEnumerator PlaySequence(List<BattleHudIntroBaseScreenController> screenSequence, Action onComplete)
        {
            for (int i = 0; i < screenSequence.Count; i++) {
                yield return new WaitForSeconds(screenSequence[i].Delay);
                screenSequence[i].gameObject.SetActive(true);
                yield return StartCoroutine(screenSequence[i].PlayRoutine());
                screenSequence[i].Close();
            }

            // onComplete may be null, and it runs only after every screen has closed.
            if(onComplete != null) {
                onComplete();
            }
        }
    }
}
