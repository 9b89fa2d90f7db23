/*
 * Runs the game's audio as one persistent component that other code reaches through a static
 * instance. On startup it loads a mix prefab that supplies one category per AudioType, plus music
 * and ambience jukebox players and a UI emitter, all kept across scene loads. One-shot sounds go
 * through PlayUI, which builds or pools an emitter, records it in a table keyed by instance ID,
 * and lets Update release it once it stops. Music and ambience tracks are streamed in
 * asynchronously and handed to their jukebox by broadcast message. Named banks and per-unit spawn,
 * death and movement events are loaded into lookup dictionaries before being played by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BELNEZA;

/// Singleton object that controls music, ambience, UI sounds and unit sound triggers
public class AudioManager : MonoBehaviour
{

public static AudioManager Instance { get { return _instance; } }

//has to be same order as audio_mix.prefab categories
public enum AudioType
{
	UI,
	AMBIENCE,
	MUSIC,
	SFX,
	AMBIENCEFX,
    SFX_IMPORTANT
}

private static AudioManager _instance;

private AudioCategory[] audioCategories;
private GameObject musicInstance;
private GameObject ambientInstance;
private GameObject mixInstance;
private AudioEmitter uiEmitter;
public GameObject battleListener;

private List<string> musicAvailable = new List<string>();
private string currentMusicId = String.Empty;
private string currentAmbienceId = String.Empty;
private bool lockMusicState;
private float _lastMusicVolume;
private float _lastAmbienceVolume;
/// <summary>
/// Maps an emitter's Unity instance ID, as returned by PlayUI, to the emitter; entries leave only
/// when Update sees the emitter has stopped.
/// </summary>
private Dictionary<int, AudioEmitter> activeEmitters = new Dictionary<int, AudioEmitter>();
/// <summary>
/// Last realtimeSinceStartup at which each event name was requested with checkTime, used by PlayUI
/// to drop rapid repeats.
/// </summary>
private Dictionary<string, float> lastPlayedAudio = new Dictionary<string, float>();
/// <summary>
/// Keys are "&lt;bank&gt;_&lt;entry&gt;" built in LoadAudioBank; the ignore-case comparer lets
/// callers look up IDs in any casing.
/// </summary>
private Dictionary<string, AudioEvent> registeredAudioBanks = new Dictionary<string, AudioEvent>(StringComparer.OrdinalIgnoreCase);
public GameObject instanceRoot;

public Dictionary<string, AudioEvent> AudioBanks { get { return registeredAudioBanks; } }

/// <summary>
/// Keyed by the unit ID with the "pf_chr_" prefix removed; a unit with no matching prefab simply
/// has no entry.
/// </summary>
public Dictionary<string, AudioEvent> cachedSpawnAudio = new Dictionary<string, AudioEvent>();
public Dictionary<string, AudioEvent> cachedDeathAudio = new Dictionary<string, AudioEvent>();
public Dictionary<string, AudioEvent> cachedMovementAudio = new Dictionary<string, AudioEvent>();

/// <summary>
/// User volume per category, in AudioType order, so six entries; ToggleMute restores from here, so
/// muting never loses the chosen levels.
/// </summary>
private float[] userVolume = new float[]
{
	1.0f,
	1.0f,
	1.0f,
	1.0f,
	1.0f,
	1.0f
};

#region UnityFuncs
/// <summary>
/// Finds or creates a persistent "AudioInstances" root that non-pooled emitters from PlayUI are
/// parented under, then publishes this instance before building the audio objects.
/// </summary>
void Awake()
{
	registeredAudioBanks.Clear();
	instanceRoot = GameObject.Find("AudioInstances");
	if(instanceRoot == null)
	{
		instanceRoot = new GameObject();
		instanceRoot.name = "AudioInstances";
	}
	DontDestroyOnLoad(instanceRoot);
	
	_instance = this;
	Initialize();
}

/// <summary>
/// With the default loopOnly, only emitters whose event loops are stopped, and one-shots finish on
/// their own; stopped emitters are cleaned up later by Update.
/// </summary>
public void StopAllActiveEmitters(bool loopOnly = true)
{
	foreach(AudioEmitter ae in activeEmitters.Values)
	{
		if(ae != null)
		{
			if(!loopOnly || ae.m_AudioEvent.m_Loop)
				ae.Stop();
		}
	}
}

/// <summary>
/// Releases at most one finished emitter per frame: after removing an entry the loop must break,
/// because the dictionary can't be changed while it is still being enumerated.
/// </summary>
void Update()
{
	foreach(KeyValuePair<int, AudioEmitter> kvp in activeEmitters)
	{
		if(kvp.Value != null)
		{
			if(kvp.Value.GetIsPlaying() == false)
			{
				// Pooled emitters go back to FXPoolManager, while emitters created by PlayUI were
				// new GameObjects and are destroyed instead.
				if(kvp.Value.usePooling)
				{
					if(FXPoolManager.Instance)
					{
						FXPoolManager.Instance.Release(kvp.Value.gameObject);
					}
				}
				else
				{
					Destroy(kvp.Value.gameObject);
				}
				activeEmitters.Remove(kvp.Key);
				break;
			}
		}
	}

	// Ducking is advanced every frame per category, so SetDuckMultiplier changes take effect over
	// time here; categories are null if Initialize returned early.
	if(audioCategories != null)
	{
		for(int i = 0; i < audioCategories.Length; ++i)
		{
			audioCategories[i].ProcessDuckList();
		}
	}
}

#endregion
#region CacheAudio
private string FixupHackSpider(string id)
{
	if(id == "unit_spider") {
		return "unit_giantspider";
	}
	return id;
}

private string FixupHackGrimReaper(string id)
{
	if(id == "unit_grimreaper") {
		return "unit_reaper";
	}
	return id;
}

/// <summary>
/// Loads the unit's spawn event prefab once and forces it into the SFX_IMPORTANT category, unlike
/// the death and movement events, which keep the category set in their prefabs.
/// </summary>
public void RegisterSpawnAudio(string spawnId)
{
	// Strip "pf_chr_".
	spawnId = spawnId.Replace("pf_chr_", string.Empty);

	spawnId = this.FixupHackGrimReaper(spawnId);
	if(cachedSpawnAudio.ContainsKey(spawnId) == false)
	{
		spawnId = this.FixupHackSpider(spawnId);
		// Example: "pf_chr_unit_grimreaper" is stripped to "unit_grimreaper", renamed to
		// "unit_reaper", and loads ".../AudioEvent_unit_reaper_spawn.prefab".
		GameObject go = AssetManager.Instance.LoadAsset("audio_bundle/Events/General/Characters/AudioEvent_" + spawnId + "_spawn.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
		if(go != null)
		{
			AudioEvent ae = go.GetComponent<AudioEvent>();
			ae.m_AudioCategory = audioCategories[(int)AudioType.SFX_IMPORTANT];
			cachedSpawnAudio[spawnId] = go.GetComponent<AudioEvent>();
		}
	}
}

public void RegisterDeathAudio(string spawnId)
{
	// Strip "pf_chr_".
	spawnId = spawnId.Replace("pf_chr_", string.Empty);

	spawnId = this.FixupHackGrimReaper(spawnId);
	if(cachedDeathAudio.ContainsKey(spawnId) == false)
	{
		spawnId = this.FixupHackSpider(spawnId);
		GameObject go = AssetManager.Instance.LoadAsset("audio_bundle/Events/General/Characters/AudioEvent_" + spawnId + "_death.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
		if(go != null)
		{
			cachedDeathAudio[spawnId] = go.GetComponent<AudioEvent>();
		}
	}
}

public void ResetCache()
{
	cachedSpawnAudio.Clear();
	cachedDeathAudio.Clear();
	cachedMovementAudio.Clear();
}

public void RegisterMovementAudio(string spawnId)
{
	// Strip "pf_chr_".
	spawnId = spawnId.Replace("pf_chr_", string.Empty);

	spawnId = this.FixupHackGrimReaper(spawnId);
	if(cachedMovementAudio.ContainsKey(spawnId) == false)
	{
		spawnId = this.FixupHackSpider(spawnId);
		GameObject go = AssetManager.Instance.LoadAsset("audio_bundle/Events/General/Characters/AudioEvent_" + spawnId + "_movement.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
		if(go != null)
		{
			cachedMovementAudio[spawnId] = go.GetComponent<AudioEvent>();
		}
	}
}

/// <summary>
/// Plays through PlayUI with the repeat-time check and pooling requested; a unit that was never
/// registered plays nothing.
/// </summary>
public void PlaySpawnAudio(string spawnId)
{
	if(cachedSpawnAudio.ContainsKey(spawnId))
	{
		if(cachedSpawnAudio[spawnId] != null)
		{
			PlayUI(cachedSpawnAudio[spawnId], true, null, true);
		}
	}
}

public void PlayDeathAudio(string spawnId)
{
	if(cachedDeathAudio.ContainsKey(spawnId))
	{
		if(cachedDeathAudio[spawnId] != null)
		{
			PlayUI(cachedDeathAudio[spawnId], true, null, true);
		}
	}
}

public void PlayMovementAudio(string spawnId)
{
	if(cachedMovementAudio.ContainsKey(spawnId))
	{
		if(cachedMovementAudio[spawnId] != null)
		{
			PlayUI(cachedMovementAudio[spawnId], true, null, true);
		}
	}
}

#endregion

#region Music
public float GetLevelMusicVolume()
{
	String levelName = SceneManager.GetActiveScene().name;
	return LevelInfoList.Instance.levelInfoList[levelName].musicVolume;
}

/// <summary>
/// Menu scenes, meaning any scene name containing "MainMenu", always start their music; other
/// levels skip it when the music option is at or below Mathf.Epsilon.
/// </summary>
public void PlayCurrentLevelMusic()
{
	String levelName = SceneManager.GetActiveScene().name;

	bool shouldUseAudio = true;

	//allow menus to make it so if music is turned down in the options, the menus dont play music
	if(levelName.Contains("MainMenu") == false)
	{
		//will call Play which checks the curentMusic, so if its already playing we just return.
		if(SettingsManager.Instance && SettingsManager.Instance.Settings.Options.musicVol <= Mathf.Epsilon)
		{
			shouldUseAudio = false;
		}
	}
	
	if(shouldUseAudio)
	{
	AudioManager.Instance.PlayMusic(LevelInfoList.Instance.levelInfoList[levelName].defaultMusic, LevelInfoList.Instance.levelInfoList[levelName].musicVolume);
	}
}

//hack to stop levels from using the music from lootscreen or other, 
//called when new level audio is loaded
public void EnableLockMusic(bool lockMusic)
{
	lockMusicState = lockMusic;
}

#endregion

/// <summary>
/// True only while the emitter is still in the table; once Update has released it, the same ID
/// reports false.
/// </summary>
public bool IsAudioEmitterPlaying(int id)
{
	return activeEmitters.ContainsKey(id);
}

/// <summary>
/// Matches on the emitter GameObject's name, which PlayUI sets to the event name, and stops only
/// the first match found.
/// </summary>
public void StopFromName(string s)
{
	foreach(int key in activeEmitters.Keys)
	{
		if(activeEmitters[key] != null)
		{
			AudioEmitter emit = activeEmitters[key];
			if(emit.name.Equals(s))
			{
				activeEmitters[key].Stop();
				break;
			}
		}
	}
}


public void StopFromId(int id)
{
	if(activeEmitters.ContainsKey(id))
	{
		activeEmitters[id].Stop();
	}
}
//should only be done from options menu, absolutely do not do this in any scripts
//same with mute
public float GetVolume(AudioType at)
{
	return userVolume[(int)at];
}

/// <summary>
/// Stores the level first so a later unmute via ToggleMute restores this value, then applies it to
/// the category at once.
/// </summary>
public void SetVolume(AudioType at, float vol)
{
	userVolume[(int)at] = vol;
	audioCategories[(int)at].SetVolumeScalar(userVolume[(int)at]);
}

public void SetDuckMultiplier(AudioType at, float vol, float t)
{
	audioCategories[(int)at].SetDuckMultiplier(vol, t);
}

/// <summary>
/// Muting sets every category scalar to zero without touching userVolume, so unmuting returns each
/// category to its stored user level.
/// </summary>
public void ToggleMute(bool mute)
{
	for(int i = 0; i < audioCategories.Length; ++i)
	{
		if(mute)
		{
			audioCategories[i].SetVolumeScalar(0.0f);
		}
		else
		{
			audioCategories[i].SetVolumeScalar(userVolume[i]);
		}
	}
}

public void ToggleMute(bool mute, AudioType cat)
{
	if(mute)
	{
		audioCategories[(int)cat].SetVolumeScalar(0.0f);
	}
	else
	{
		audioCategories[(int)cat].SetVolumeScalar(userVolume[(int)cat]);
	}
}

#region Initialization
/// <summary>
/// Does nothing unless Setup.fromMenu is set, leaving the categories, players and UI emitter null;
/// SetVolume, ToggleMute and PlayMusic use these fields without null checks.
/// </summary>
void Initialize()
{
	if(Setup.fromMenu == false) { return; }

	GameObject mixPrefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_mix.prefab", AssetManager.AssetStorage.PERMANENT);
	if(mixPrefab != null)
	{
		mixInstance = Instantiate(mixPrefab);
		mixInstance.name = "Audio_Mix";
		DontDestroyOnLoad(mixInstance);

		AudioMix mix = mixInstance.GetComponent<AudioMix>();
		if(mix != null)
		{
			audioCategories = mix.AudioCategories;
			
			//have to set index on all the mixes
			for(int i = 0; i < audioCategories.Length; ++i)
			{
				audioCategories[i].index = i;
			}
		}
	}

	GameObject ambiencePrefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_ambientplayer.prefab", AssetManager.AssetStorage.PERMANENT);
	if(ambiencePrefab != null)
	{
		ambientInstance = Instantiate(ambiencePrefab);
		ambientInstance.name = "Audio_AmbientPlayer";
		DontDestroyOnLoad(ambientInstance);
	}
	
	GameObject musicPrefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_musicplayer.prefab", AssetManager.AssetStorage.PERMANENT);
	if(musicPrefab != null)
	{
		musicInstance = Instantiate(musicPrefab);
		musicInstance.name = "Audio_MusicPlayer";
		DontDestroyOnLoad(musicInstance);
	}

	//create the ui emitter
	{
		GameObject go = new GameObject();
		go.name = "UI_AudioEmitter";
		uiEmitter = go.AddComponent<AudioEmitter>();
		uiEmitter.m_PlayMode = AudioEmitter.PlayMode.Breadcrumb;
		DontDestroyOnLoad(go);
	}
}
#endregion

public void PlayEmitter(AudioEmitter ae)
{
	if(ae != null)
	{
		ae.Play();
	}
}

public void StopMusic()
{
	if(lockMusicState) { return; }

	if(musicInstance != null)
	{
		Messenger.Broadcast(musicInstance, "StopCurrentJukeboxAudio");
	}
}

/// <summary>
/// Clearing the jukebox event name makes PlayMusic's "already playing" check fail, so the same
/// track can be started again afterwards.
/// </summary>
public void ForceStopMusic()
{
	StopMusic();

	if(musicInstance != null)
	{
		musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name = String.Empty;
	}
}

public void StopAmbience()
{
	if(ambientInstance != null)
	{
		Messenger.Broadcast(ambientInstance, "StopCurrentJukeboxAudio");
	}
}

public void ForceStopAmbience()
{
	StopAmbience();

	if(ambientInstance != null)
	{
		ambientInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name = String.Empty;
	}
}

#region Play UI
/// <summary>
/// Static shortcut that returns -1 when no manager exists yet, the same value used for "nothing
/// played".
/// </summary>
public static int PlayIdFromAudioBank(string id)
{
	if(Instance != null)
	{
		return Instance.PlayFromAudioBank(id);
	}
	return -1;
}

/// <summary>
/// Example: after LoadAudioBank("Shop") registers an entry "Buy", PlayFromAudioBank("SHOP_buy")
/// finds "shop_buy" through the ignore-case comparer.
/// </summary>
public int PlayFromAudioBank(string id)
{
	if(registeredAudioBanks.ContainsKey(id))
	{
		//a null entry means the audio id failed to load
		if(registeredAudioBanks[id] != null)
		{
			return PlayUI(registeredAudioBanks[id]);
		}
	}
	return -1;
}

public void ClearAudioLastPlayedTime()
{
	lastPlayedAudio.Clear();
}

/// <summary>
/// Returns the emitter's instance ID for StopFromId and IsAudioEmitterPlaying, or -1 when the event
/// is null, SFX is muted in options, the pool cap is reached or a rapid repeat is dropped.
/// </summary>
public int PlayUI(AudioEvent ev, bool checkTime = false, GameObject panObject = null, bool usePoolingIfAvailable = false)
{
	int emitterId = -1;
	
	if(ev != null)
	{
		if(ev.m_AudioCategory.index == (int)AudioType.SFX || ev.m_AudioCategory.index == (int)AudioType.SFX_IMPORTANT)
		{
			if(SettingsManager.Instance && SettingsManager.Instance.Settings.Options.sfxVol <= Mathf.Epsilon)
			{
				return -1;
			}
		}

		AudioEmitter emit = null;
		if(FXManager.usePooling && usePoolingIfAvailable)
		{
			bool shouldCreate = false;
			int activeListMax = ev.m_PoolLimit;
			int activeCount = FXPoolManager.Instance.GetActiveCount(ev.name);

			// A pool limit of -1 means a default cap of four; example: limit -1 with 3 active
			// plays, with 4 active it returns -1; limit 2 with 2 active returns -1.
			if((activeListMax == -1 && activeCount < 4) || activeCount < activeListMax)
			{
				shouldCreate = true;
			}

			if(shouldCreate)
			{
				emit = FXPoolManager.Instance.Get<AudioEmitter>(ev.name);
				emit.usePooling = true;
			}
			else
			{
				return -1;
			}
		}
		else
		{
			// The repeat-time check applies only on this non-pooled path.
			if(checkTime)
			{
				if(!lastPlayedAudio.ContainsKey(ev.name))
				{
					//initialize it
					lastPlayedAudio.Add(ev.name, Time.realtimeSinceStartup);
				}
				else
				{
					// The timestamp is updated even when the call is dropped, so requests every
					// 0.1s keep being rejected until a gap of at least 0.2s occurs.
					float interval = Time.realtimeSinceStartup - lastPlayedAudio[ev.name];
					lastPlayedAudio[ev.name] = Time.realtimeSinceStartup;
					if(interval < 0.2f)
					{
						return -1;
					}
				}
			}


			GameObject uiEmitterInstance = new GameObject();
			uiEmitterInstance.name = ev.name;
			uiEmitterInstance.transform.parent = instanceRoot.transform;
			emit = uiEmitterInstance.AddComponent<AudioEmitter>();
		}

		if(panObject)
		{
			emit.usePan = true;
			emit.panObject = panObject;
		}

		emit.Play(ev);
		emitterId = emit.GetInstanceID();

		// Registering the emitter here lets Update destroy or release it once it stops playing.
		activeEmitters.Add(emitterId, emit);
	}

	return emitterId;
}
#endregion

/// <summary>
/// Registers every entry of the bank prefab under a lowercased "&lt;bank&gt;_&lt;entry&gt;" key; an
/// ID already present keeps its first event, and a missing prefab registers nothing.
/// </summary>
public void LoadAudioBank(string id)
{
	string lowerId = id.ToLower();
	GameObject go = AssetManager.Instance.LoadAsset("audio_bundle/audiobanks/audiobank_"+id+".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;
	if(go == null)
		return;

	AudioBank ab = go.GetComponent<AudioBank>();
	if(ab != null)
	{
		for(int i = 0; i < ab.audiobankList.Count; ++i)
		{
			string audioId = lowerId + "_" + ab.audiobankList[i].id.ToLower();
			if(!registeredAudioBanks.ContainsKey(audioId))
			{
				registeredAudioBanks.Add(audioId, ab.audiobankList[i].audioEvent);
			}
		}
	}
}

public void UnloadAudioBank(string id)
{
	id = id.ToLower();
	List<string> keys = new List<string>();

	// Example: unloading "shop" removes "shop_buy" but not "shopkeeper_hello", because the match
	// includes the trailing underscore.
	foreach(string key in registeredAudioBanks.Keys)
	{
		// This is a prefix match, so only keys that begin with "<bank>_" are removed.
		if(key.StartsWith(id + "_", StringComparison.Ordinal))
		{
			keys.Add(key);	
		}
	}
	//cant modify while enumerating so first we get keys and then delete
	for(int i = 0; i < keys.Count; ++i)
	{
		registeredAudioBanks.Remove(keys[i]);
	}
	string file = "audio_bundle/audiobanks/audiobank_" + id + ".prefab";
	BELNEZA.AssetManager.Instance.UnloadAsset(file);
}

#region Music

/// <summary>
/// Restarts the last streamed music ID with volume override 0; if no track was ever started it does
/// nothing.
/// </summary>
public void ResumeLastMusicAudio()
{
	if(!string.IsNullOrEmpty(currentMusicId))
	{
		PlayMusic(currentMusicId, 0f);
	}
}

public void ForceResumeLastMusicAudio()
{
	PlayMusic(currentMusicId, _lastMusicVolume);
}

public void ForceResumeLastAmbienceAudio()
{
	PlayAmbience(currentAmbienceId, _lastAmbienceVolume);
}

public AudioEvent GetMusicAudioEvent()
{
	return musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent;
}

/// <summary>
/// Returns early when the current jukebox event name contains id, so a partial ID such as "battle"
/// matches "music_battle_01" and does not restart it.
/// </summary>
public void PlayMusic(string id, float volumeoverride = 0.0f)
{
	if(lockMusicState) { return; }

	AudioEvent currentEvent = musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent;
	if(currentEvent != null)
	{
		string currentId = musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name;
		if(currentId.Contains(id))
		{
			return;
		}
	}

	// Any ID containing "None" means silence: the jukebox is told to stop and nothing is loaded.
	if(id.Contains("None"))
	{
		Messenger.Broadcast(musicInstance, "StopCurrentJukeboxAudio");
		return;
	}

	bool isDone = false;
	// The track loads asynchronously, so currentMusicId and _lastMusicVolume change only when this
	// callback runs, not when PlayMusic returns.
	AssetManager.Instance.LoadStreamingAsset("AudioStream_Bundle/Music/" + id, (obj) =>
	{
		currentMusicId = id;

		if(obj != null)
		{
			AudioEvent audioObj = ((GameObject)obj).GetComponent<AudioEvent>();
			if(audioObj != null)
			{
				GameObject go = (GameObject)AssetManager.Instance.LoadAsset("Audio_Bundle/Helper/AudioEvent_Music.prefab", AssetManager.AssetStorage.TEMPORARY);

				// A single "GameMusic" event object is reused across tracks, and only its first
				// clip and its volume are replaced.
				GameObject newGo = GameObject.Find("GameMusic");
				if(newGo == null)
				{
					newGo = Instantiate(go);
					newGo.name = "GameMusic";
				}
				AudioEvent ae = newGo.GetComponent<AudioEvent>();
				//custom volume printed out on screen
				if(volumeoverride <= 0f)
				{
					ae.m_VolumeDB = volumeoverride;
				}
				else
				{
					ae.m_VolumeDB = audioObj.m_VolumeDB;
				}
				ae.RefreshAudioVolume();
				ae.destroyClipsOnDelete = true;
				ae.m_AudioClips[0] = audioObj.m_AudioClips[0];

				_lastMusicVolume = ae.m_VolumeDB;

				if(ae != null)
				{
					Messenger<AudioEvent>.Broadcast(musicInstance, "SetAudioJukeboxAudioEvent", ref ae);
				}
			}
		}
		isDone = true;
	});
}
#endregion

#region Random Ambience

/// <summary>
/// Only the first call creates the "AudioAmbience_RandomEmitter" object and starts its timer; later
/// calls find it and leave its event and frequency unchanged.
/// </summary>
public void SetupRandomAmbience(string id, float frequency)
{
	if(id.Contains("None"))
	{
		return;
	}

	GameObject go = AssetManager.Instance.LoadAsset("audio_bundle/Events/General/"+id, AssetManager.AssetStorage.TEMPORARY) as GameObject;
	if(go)
	{
		GameObject newGo = GameObject.Find("AudioAmbience_RandomEmitter");
		if(newGo == null)
		{
			newGo = new GameObject();
			newGo.name = "AudioAmbience_RandomEmitter";
			AudioEmitter emitter = newGo.AddComponent<AudioEmitter>();
			AudioRandomizer randomizer = newGo.AddComponent<AudioRandomizer>();
			randomizer.Setup(go, frequency);
			randomizer.StartTimer();
		}
	}
}

#endregion

#region Ambience
/// <summary>
/// Unlike PlayMusic this ignores the music lock, and each loaded track gets a new persistent event
/// object named after its stream path.
/// </summary>
public void PlayAmbience(string id, float volumeoverride = 0.0f)
{
	AudioEvent currentEvent = ambientInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent;
	if(currentEvent != null)
	{
		string currentId = ambientInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name;
		if(currentId.Contains(id))
		{
			return;
		}
	}

	bool isDone = false;
	if(id.Contains("None"))
	{
		Messenger.Broadcast(ambientInstance, "StopCurrentJukeboxAudio");
		return;
	}
	AssetManager.Instance.LoadStreamingAsset("AudioStream_Bundle/Ambience/" + id, (obj) =>
	 {
		 currentAmbienceId = id;

		 if(obj != null)
		 {
			 GameObject go = (GameObject)AssetManager.Instance.LoadAsset("Audio_Bundle/Helper/AudioEvent_Ambience.prefab", AssetManager.AssetStorage.PERMANENT);
			
			 GameObject newGo = Instantiate(go);
			 DontDestroyOnLoad(newGo);
			 newGo.name = "AudioStream_Bundle/Ambience/" + id;
			 AudioEvent ae = newGo.GetComponent<AudioEvent>();
			 //custom volume printed out on screen
			 ae.m_VolumeDB = volumeoverride;
			 ae.RefreshAudioVolume();
			 ae.destroyClipsOnDelete = true;
			 // The streamed object is used directly as the clip, whereas music takes the clip from
			 // an AudioEvent inside a prefab.
			 ae.m_AudioClips[0] = obj as AudioClip;

			 _lastAmbienceVolume = ae.m_VolumeDB;

			 if(ae != null)
			 {
				 Messenger<AudioEvent>.Broadcast(ambientInstance, "SetAudioJukeboxAudioEvent", ref ae);
			 }
		 }
		 isDone = true;
	 }
	);
}
#endregion
}
