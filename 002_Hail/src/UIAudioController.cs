/*
 * Plays an optional AutoPlayEvent once on Start, and audioEvent whenever Play is called, through
 * AudioManager.PlayUI; unset events play nothing.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UIAudioController : MonoBehaviour
{
    public AudioEvent audioEvent;
    public AudioEvent AutoPlayEvent;

    void Start()
    {
        if (AutoPlayEvent != null)
        {
            AudioManager.Instance.PlayUI(AutoPlayEvent);
        }
    }

    public void Play()
    {
        if(audioEvent != null && AudioManager.Instance != null)
            AudioManager.Instance.PlayUI(audioEvent);
    }

}
