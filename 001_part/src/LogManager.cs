/*
 * Routes log calls through a lazily created singleton component that filters them by channel,
 * optionally wraps them in rich-text color tags, and sends them to Unity's console at the matching
 * severity. The static Log, LogWarning and LogError calls are compiled out unless USE_LOGS is
 * defined, so their arguments are not evaluated in other builds. Per-channel on/off flags live in
 * a dictionary loaded from and saved back to PlayerPrefs as JSON, so toggles persist between
 * sessions. The singleton reference is found or created on first access, claimed in Awake and
 * cleared in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Makes Awake and OnDestroy run in the editor as well, so logging works outside play mode.
/// </summary>
[ExecuteInEditMode]
public class LogManager : MonoBehaviour {
    private enum LogType {
        GENERAL,
        WARNING,
        ERROR
    }

    private const string LOG_MANAGER_PLAYER_PREFS_KEY = "LOG_MANAGER_PLAYER_PREFS_KEY";
    private const string LOG_MANAGER_OBJ_NAME = "pf_core_log_manager";

    /// <summary>
    /// Unity's overloaded null check treats a destroyed component as null, so the getter below
    /// replaces it.
    /// </summary>
    private static LogManager _instance;
        
    // Log channels with false value will not be logged.
    public Dictionary<LogChannel, bool> ChannelDict;

    public static bool LogsEnabled = true;
        
    /// <summary>
    /// Looks for an existing object by name before creating one; a new object is marked
    /// DontSaveInEditor so it is not written into the scene. AddComponent runs Awake at once, which
    /// sets _instance and loads the channel flags.
    /// </summary>
    private static LogManager Instance {
        get {
            if (_instance == null) {
                GameObject go = GameObject.Find(LOG_MANAGER_OBJ_NAME);
                if (go == null) {
                    go = new GameObject(LOG_MANAGER_OBJ_NAME);
                    go.hideFlags = HideFlags.DontSaveInEditor;
                    _instance = go.AddComponent<LogManager>();
                } else {
                    _instance = go.GetComponent<LogManager>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless USE_LOGS is defined.
    /// </summary>
    [Conditional("USE_LOGS")]
    public static void Log(object logObject, LogChannel channel = LogChannel.GENERAL, 
        LogColor color = LogColor.GENERAL) {
        Instance.LogInternal(logObject, LogType.GENERAL, channel, color);
    }
        
    [Conditional("USE_LOGS")]
    public static void LogWarning(object logObject, LogChannel channel = LogChannel.GENERAL, 
        LogColor color = LogColor.GENERAL) {
        Instance.LogInternal(logObject, LogType.WARNING, channel, color);
    }

    [Conditional("USE_LOGS")]
    public static void LogError(object logObject, LogChannel channel = LogChannel.GENERAL, 
        LogColor color = LogColor.GENERAL) {
        Instance.LogInternal(logObject, LogType.ERROR, channel, color);
    }

    /// <summary>
    /// Not conditional like the log methods; every toggle rewrites the whole saved dictionary.
    /// </summary>
    public static void ToggleChannel(LogChannel channel, bool toggle) {
        if (!Instance.ChannelDict.ContainsKey(channel)) {
            Debug.LogError("LogManager does not contain channel: " + channel);
            return;
        }
            
        Instance.ChannelDict[channel] = toggle;
        Instance.SaveChannelPrefs();
    }

    /// <summary>
    /// A duplicate is destroyed only if it carries the reserved object name; any other duplicate is
    /// left alive and reported. DestroyImmediate is used outside play mode because Destroy is not
    /// allowed in edit mode.
    /// </summary>
    private void Awake() {
        // singleton 
        if (_instance != null) {
            if (name.Equals(LOG_MANAGER_OBJ_NAME)) {
                if (Application.isPlaying) {
                    Destroy(gameObject);    
                } else {
                    DestroyImmediate(gameObject);
                }
            } else {
                Debug.LogError("Multiple LogManager instances found. Gameobject name: " + name);
            }
            return;
        }
        _instance = this;
            
        SetUpChannelPrefs();
    }

    private void LogInternal(object logObject, LogType logType, LogChannel channel, LogColor color) {
        if (!LogsEnabled) return;
            
        if (logObject == null) {
            Debug.LogError("Log object is null.");
            return;
        }

        // Reloads the flags if the dictionary is missing, so the lookup below always has a
        // dictionary.
        if (ChannelDict == null) {
            SetUpChannelPrefs();
        }
        
        // A channel absent from the dictionary is treated as disabled.
        if (!ChannelDict.ContainsKey(channel) || !ChannelDict[channel]) {
            return;
        }
                                  
        string logMessage = logObject.ToString();
        switch (color) {
            case LogColor.GENERAL:
                break;
            case LogColor.GREEN:
                logMessage = BuildColorCodedString("green", logMessage);
                break;
            case LogColor.ORANGE:
                logMessage = BuildColorCodedString("orange", logMessage);
                break;
            case LogColor.RED:
                logMessage = BuildColorCodedString("red", logMessage);
                break;
            default:
                Debug.LogError("Unhandled log color: " + color);
                break;
        }
        
        switch (logType) {
            case LogType.GENERAL:
                Debug.Log(logMessage);
                break;
            case LogType.WARNING:
                Debug.LogWarning(logMessage);
                break;
            case LogType.ERROR:
                Debug.LogError(logMessage);
                break;
            default:
                Debug.LogError("Unhandled log type: " + logType);
                break;
        }
    }
        
    /// <summary>
    /// Builds Unity rich-text markup, e.g. ("red", "Hit") gives
    /// "&lt;color=red&gt;Hit&lt;/color&gt;".
    /// </summary>
    private string BuildColorCodedString(string color, string log) {
        StringBuilder colorCodedString = new StringBuilder();
        colorCodedString.Append("<color=");
        colorCodedString.Append(color);
        colorCodedString.Append(">");
        colorCodedString.Append(log);
        colorCodedString.Append("</color>");
        return colorCodedString.ToString();
    }
        
    private void SetUpChannelPrefs() {
        if (ChannelDict == null) {
            ChannelDict = new Dictionary<LogChannel, bool>();
        }

        // Stored JSON replaces the dictionary, and any channel missing from it is added as enabled
        // and saved back. With no stored key, every channel starts enabled and is saved at once.
        if (PlayerPrefs.HasKey(LOG_MANAGER_PLAYER_PREFS_KEY)) {
            string serializedJsonString = PlayerPrefs.GetString(LOG_MANAGER_PLAYER_PREFS_KEY);
            ChannelDict = JsonConvert.DeserializeObject<Dictionary<LogChannel, bool>>(serializedJsonString);

            bool dictionaryWasUpdated = false;
            // this helps us add a new log channel dynamically and otherwise protects against null lookups
            foreach (LogChannel channel in Enum.GetValues(typeof(LogChannel))) {
                if (!ChannelDict.ContainsKey(channel)) {
                    ChannelDict.Add(channel, true);
                    dictionaryWasUpdated = true;
                }
            }
            if (dictionaryWasUpdated) {
                SaveChannelPrefs();    
            }
        } else {
            foreach (LogChannel channel in Enum.GetValues(typeof(LogChannel))) {
                ChannelDict.Add(channel, true);
            }

            SaveChannelPrefs();
        }
    }
        
    private void SaveChannelPrefs() {
        // Enum dictionary keys are written by name, e.g. {"GENERAL":true,"AI":false,...}.
        string serializedJsonString = JsonConvert.SerializeObject(ChannelDict);
        PlayerPrefs.SetString(LOG_MANAGER_PLAYER_PREFS_KEY, serializedJsonString);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Clearing the reference lets the Instance getter find or create a new manager later.
    /// </summary>
    private void OnDestroy() {
        _instance = null;
    }
}

public enum LogChannel {
    GENERAL,
    AI,
    ANIMATION,
    AUDIO,
    RENDERING,
    SERVER,
    GAMEPLAY,
    UI
}

public enum LogColor {
    GENERAL,
    GREEN,
    RED,
    ORANGE
}
