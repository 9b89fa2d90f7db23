/*
 * Switches between game modes, where each mode is a prefab loaded from Resources/GameMode/ by its
 * enum name and carries a GameMode component. SetMode fades the UI out and then calls
 * StartSetMode, which loads the prefab and starts the SwitchMode coroutine. The isBusy flag blocks
 * a second switch unless the request is forced. SwitchMode fades out and unloads the old mode,
 * then creates the new one as a persistent object and hands it its data. It then runs the new
 * mode's FadeOut, OnLoad and FadeIn in that order, calls OnReady, clears isBusy and broadcasts
 * ON_GAME_MODE_READY.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Utility;
using BELNEZA.Simulation;
using BELNEZA;
using BELNEZA.Events;

/// <summary>
/// Data for a mode that records which mode was active before it and that mode's data.
/// </summary>
public class BaseModeConfig
{
    public GameModeManager.GameModeType PrevModeType;
    public object PrevModeData;
}

/// <summary>
/// Every mode implements these hooks. Data is assigned before any of them runs, and SwitchMode
/// calls FadeOut before OnLoad.
/// </summary>
public abstract class GameMode : MonoBehaviour
{
    public object Data;
    public abstract IEnumerator OnLoad ();
    public abstract IEnumerator OnUnload ();
    public abstract void OnReady ();
    public abstract IEnumerator FadeIn ();
    public abstract IEnumerator FadeOut ();
}

public class GameModeManager : MonoBehaviour
{
    public enum GameModeType
    {
        TitleScreenMode = 0,
        MainMode = 1,
        BattleMode = 2,
        CampaignMode = 3,
        EventCampaignMode = 4,
        BookMode = 5,
        CharacterManagementMode = 6,
        GuildMode = 7,
        PVPMode = 8,
        ProtoMode = 9,
        Undefined = 10,
        AutomationMode = 11,
        HailMode = 12,
        HailMenuMode = 13,
        TransitionMode = 14
    }

    #region Variables
    /// <summary>
    /// Singleton instance of the <see cref="GameModeManager"/>
    /// </summary>
    private static GameModeManager _instance;
    private GameObject currentGameMode;
    /// <summary>
    /// Set as soon as the prefab is found, before the switch has finished.
    /// </summary>
    public GameModeType CurrentModeType { get; private set; }
    public object CurrentModeData { get; private set; }
    public GameObject GameModeObject
    {
        get { return currentGameMode; }
    }
    /// <summary>
    /// Falls back to a scene search until Awake has stored the instance.
    /// </summary>
    public static GameModeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameModeManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// True from the start of StartSetMode until the new mode's OnReady has run.
    /// </summary>
    bool isBusy;
    static float _startTimestamp;
    #endregion

    #region Overrides
    /// <summary>
    /// Undefined at startup means the first SetMode call never matches the current type, whatever
    /// type it asks for.
    /// </summary>
    void Awake ()
    {
        DontDestroyOnLoad(gameObject);
        CurrentModeType = GameModeType.Undefined;
        _instance = this;
    }
    #endregion

    #region PrivateMethods
    /// <summary>
    /// The order matters: the old mode is destroyed before unused assets are released, so its
    /// assets can be freed before the new mode's OnLoad runs.
    /// </summary>
    IEnumerator SwitchMode (GameModeType modeType, GameObject g, object data = null, bool forceLoad = false)
    {
        // Keeps the device awake during the switch. It is set back to the system setting just
        // before OnReady.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (currentGameMode != null)
        {
            GameMode currentGameModeObject = currentGameMode.GetComponent<GameMode>();
            if (currentGameModeObject != null)
            {
                // An unforced switch to a mode of the same prefab name ends here, and the old mode
                // stays.
                if (!forceLoad && g.GetComponent<GameMode>().name == currentGameModeObject.name)
                {
                    yield break;
                }

                yield return StartCoroutine(currentGameModeObject.FadeOut());
                yield return StartCoroutine(currentGameModeObject.OnUnload());
                Destroy(currentGameMode);
            }
        }
        
        currentGameMode = Instantiate(g);
        // The instance takes the prefab's name without Unity's clone suffix, which makes the name
        // check above work on the next switch.
        currentGameMode.name = g.name;
        DontDestroyOnLoad(currentGameMode);
        GameMode gm = currentGameMode.GetComponent<GameMode>();
        
        gm.Data = data;
        
        yield return StartCoroutine(gm.FadeOut());

        if (FXManager.Instance != null)
        {
            FXManager.Instance.ClearCachedEvents();
        }
        
        // Releases assets no longer referenced by any object.
        yield return Resources.UnloadUnusedAssets();
        yield return StartCoroutine(gm.OnLoad());

        System.GC.Collect();

        // Once the new mode has loaded, the active render profile is applied to every camera and
        // to the scene.
        if (RenderProfileManager.Instance.ActiveProfile != null)
        {
            RenderProfileManager.Instance.ActiveProfile.SetupEveryCamera();
            RenderProfileManager.Instance.ActiveProfile.SetupScene();
        }

        yield return StartCoroutine(gm.FadeIn());
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        gm.OnReady();
        isBusy = false;

        GameEventsManager.Instance.BroadcastMessage(GameEventStrings.ON_GAME_MODE_READY, modeType);
    }
    #endregion

    #region PublicMethods
    /// <summary>
    /// A request for the current mode type is ignored unless forceLoad is set. Otherwise the UI
    /// fades out first, and onFadedOut runs before loading starts.
    /// </summary>
    public void SetMode (GameModeType gt, object data = null, System.Action onFadedOut = null, bool forceLoad = false)
    {
        if (!forceLoad && CurrentModeType == gt)
        {
            return;
        }

        _startTimestamp = Time.fixedTime;

        Hail.UI.WindowsManager.FadeOut(() =>
        {
            if (onFadedOut != null)
            {
                onFadedOut();
            }

            StartSetMode(gt, data, forceLoad);
        });
    }

    /// <summary>
    /// A forced request while a switch is running stops every coroutine on this manager, abandoning
    /// that switch, and starts over.
    /// </summary>
    void StartSetMode (GameModeType gt, object data = null, bool forceLoad = false)
    {
        if (isBusy)
        {
            if (!forceLoad)
            {
                return;
            }
            
            StopAllCoroutines();
        }

        isBusy = true;

        string gModeString = gt.ToString();
        // Mode prefabs live at Resources/GameMode/ under the exact enum name; a missing prefab
        // clears isBusy.
        GameObject go = (GameObject)Resources.Load("GameMode/" + gModeString, typeof(GameObject));
        // A missing prefab leaves CurrentModeType unchanged.
        if (go != null)
        {
            CurrentModeType = gt;
            CurrentModeData = data;
            StartCoroutine(SwitchMode(gt, go, data, forceLoad));
        }
        else
        {
            isBusy = false;
        }
    }
    #endregion
}
