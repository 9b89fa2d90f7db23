/*
 * Keeps a pool of five firework particle systems per team, created from the team prefabs in Awake.
 * Each ON_SPECTATOR_CHEER event plays the first pooled system for the event's team that is not
 * already playing. When all five are busy, the cheer shows no effect.
 */
using UnityEngine;
using BELNEZA.Events;

[System.Serializable]
public class SpectateFX : MonoBehaviour
{
    private const int MAX_FIREWORKS_PER_SIDE = 5;

    public GameObject redTeamFXPrefab;
    public GameObject blueTeamFXPrefab;

    ParticleSystem[] activeBlueTeamFX = new ParticleSystem[MAX_FIREWORKS_PER_SIDE];
    ParticleSystem[] activeRedTeamFX = new ParticleSystem[MAX_FIREWORKS_PER_SIDE];

    private void Awake ()
    {
        for (int i = 0; i < MAX_FIREWORKS_PER_SIDE; i++)
        {
            // Each copy is placed at the prefab's own position and rotation and is not parented to
            // this object.
            activeBlueTeamFX[i] = Instantiate<GameObject>(blueTeamFXPrefab, blueTeamFXPrefab.transform.position, blueTeamFXPrefab.transform.localRotation).GetComponent<ParticleSystem>();
            activeRedTeamFX[i] = Instantiate<GameObject>(redTeamFXPrefab, redTeamFXPrefab.transform.position, redTeamFXPrefab.transform.localRotation).GetComponent<ParticleSystem>();
        }
    }

    private void OnEnable ()
    {
        // Listens only while enabled; OnDisable removes the same handler.
        GameEventsManager.Instance.RegisterListener(GameEventStrings.ON_SPECTATOR_CHEER, PlayFX);
    }

    private void OnDisable ()
    {
        GameEventsManager.Instance.UnregisterListener(GameEventStrings.ON_SPECTATOR_CHEER, PlayFX);
    }

    private void PlayFreeFX (int slot)
    {
        // Any slot other than BlueTeam uses the red pool.
        if (slot == (int)SpectateSystemSlots.BlueTeam)
        {
            for (int i = 0; i < MAX_FIREWORKS_PER_SIDE; i++)
            {
                if (!activeBlueTeamFX[i].isPlaying)
                {
                    activeBlueTeamFX[i].Play();
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < MAX_FIREWORKS_PER_SIDE; i++)
            {
                if (!activeRedTeamFX[i].isPlaying)
                {
                    activeRedTeamFX[i].Play();
                    break;
                }
            }
        }
    }

    private void PlayFX (object sl)
    {
        // Accepts the event payload as any value that converts to an integer slot, such as a boxed
        // int or enum.
        int slot = System.Convert.ToInt32(sl);
        PlayFreeFX(slot);
    }
}
