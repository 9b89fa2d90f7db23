/*
 * Runs one battle on the Unity side. Init loads prefabs, effects and audio, builds the two
 * HailPlayer components and the AISystem simulation for the local slot, runs each HailManager's
 * Init in turn and queues tower or replay commands; StartIntro then moves the state through INTRO
 * to RUNNING. During play, card drops go through SendSpawnCardAction to the PVP service or
 * straight into the AISystem, and the simulation reports back through OnAIEvent, which updates
 * loadouts, scores and timer effects and finally calls EndMatch. EndMatch freezes the field, shows
 * the match-over callout and then reports the result, after which CleanUp and ChangeGameMode leave
 * the battle. Static helpers convert between world points, grid cells and positions scaled by
 * 1000, and reach the live game through the static Instance set in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Hail;
using OZ;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Simulation;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Events;
using BELNEZA.Keystone.Hotfixes;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

/// <summary>
/// MonoBehaviour that owns the battle state, listens to every AISystem event through
/// IAIEventListener and keeps the local player and opponent components. Only one is expected at a
/// time, because Awake overwrites the static Instance that the static helpers read.
/// </summary>
public class HailGame : MonoBehaviour, IAIEventListener, AISystem.IAISystemProfiler
{
    /// <summary>
    /// Run in array order by Init, each to completion before the next starts; null entries are
    /// skipped.
    /// </summary>
    public HailManager[] Managers = new HailManager[0];
    public HailPlayer Player { get { return _player; } }
    public HailPlayer Opponent { get { return _opponent; } }
    public HailBot OpponentBot { get { return _opponentBot; } }
    /// <summary>
    /// Changed only through ChangeState, which posts GAME_STATE_CHANGE only when the value actually
    /// differs.
    /// </summary>
    public HailGame.GameStates GameState { get; private set; }
    public HailGame.GameTypes GameType { get; private set; }
    public BELNEZA.Client.Gamedata.DataBattleMode BattleModeType { get; private set; }
    public BELNEZA.Client.Gamedata.BattleModesData BattleModeData { get; private set; }
    public HailGame.GameResults GameResult { get; private set; }
    /// <summary>
    /// Set to true only by StartOvertime, when the two scores are equal; reset to false near the
    /// end of Init.
    /// </summary>
    public bool InSuddenDeath { get; private set; }
    /// <summary>
    /// Reset to empty in Init and passed to the PVP service unchanged in SendMatchComplete, so
    /// whoever sets it must do so before the match ends.
    /// </summary>
    public string GameEndType { get; set; }
    /// <summary>
    /// Stays null when SetupAgroLayer finds no MainUI or no BattleLayer under it.
    /// </summary>
    public GameObject AgroUILayer { get; private set; }
    public string Theme { get { return _theme; } }
    /// <summary>
    /// Latches true in EndMatch so that EndMatch runs its body once per game.
    /// </summary>
    public bool MatchEnded { get; private set; }
    public bool DisplayLogs { get; set; }
    public const int MAX_CARD_COUNT = 8;
    public const int MAX_TRAY_COUNT = 4;
    public const int MAX_TOWER_COUNT = 3;
    /// <summary>
    /// Used as the required length of the CardLevelOverride and CardLevelMax lists and as the
    /// exclusive upper bound of the rarity index in GetOverrideLevelForRarity.
    /// </summary>
    private const int OVERRIDE_LEVEL_SCHEMA = 5; //Card level is stored in DB as 0 (common), 1 (uncommon), 2 (epic), 3 (rare), 4 (legendary)

    //Scaling everything by 100 stabilized the box2d simulation.
    public const float GRID_PER_WORLD_UNITS = 100;

    private HailPlayer _player;
    private HailPlayer _opponent;
    private HailBot _opponentBot;
    /// <summary>
    /// Saved from the match-complete reply in SendMatchComplete and handed to the menu config in
    /// ChangeGameMode.
    /// </summary>
    private PVPMatchCompleteResponse _matchResponse;

    private List<AIAgent> kPlayertower;
    private List<AIAgent> leftPlayertower;
    private List<AIAgent> rightPlayertower;

    private List<AIAgent> kOpponentower;
    private List<AIAgent> leftOpponentower;
    private List<AIAgent> rightOpponentower;

    /// <summary>
    /// Ticks added to a card's spawn tick before it appears; read from game constants in Awake, and
    /// this initializer remains when no GamedataManager exists.
    /// </summary>
    private int _spawnDelayTicks = 30;
    /// <summary>
    /// Seconds to wait before posting BATTLE_END in replay and spectate games, where no server
    /// reply is awaited.
    /// </summary>
    private int _postBattleSpectateDelay = 2;

    private AISystem aiSys;
    /// <summary>
    /// Last underscore-separated token of the active scene name, filled in by UpdateTheme.
    /// </summary>
    private string _theme = string.Empty;
    /// <summary>
    /// Index of the replay camera sequence last played by ChangeReplayCam; it wraps to 0.
    /// </summary>
    int replayCamIndex = 0;
    /// <summary>
    /// The looping timer effect started by the ON_TICK_HIT_SECOND case; it is stopped and destroyed
    /// before any replacement and again in EndMatch.
    /// </summary>
    FX _currentFX;
    Vector2 consoleScrollPosition = Vector2.zero;

    static System.Action<SuperCamSequence> sequenceCallback;
    public static bool saveGame = false;

    /// <summary>
    /// Assigned in Awake; static helpers return defaults when it is null (GetSpawnDelay returns 0).
    /// </summary>
    public static HailGame Instance
    {
        get;
        private set;
    }
    /// <summary>
    /// Set in Init. GetHailGameData clones it rather than handing out this object.
    /// </summary>
    public HailMode.HailData GameData
    {
        get;
        private set;
    }

    public const string SAVE_FILE_DIR = "/Resources/GameSaveFiles/";
    public const string SAVE_FILE_NAME = "{0}_{1}_gamecommands.json";
    public const string SNAPSHOTS_FILE_NAME = "snapshots.json";
    /// <summary>
    /// Seconds before a timer boundary at which a countdown effect starts in the ON_TICK_HIT_SECOND
    /// handler.
    /// </summary>
    private const int COUNTDOWN_REMAINING = 10;
    private const string COUNTDOWN_EC = "ec_regulation_countdown_default";
    private const string OVERTIME_EC = "ec_overtime_default";
    private const string OVERTIME_COUNTDOWN_EC = "ec_overtime_countdown_default";
    public const string LOG_FILE_DIR = "/Resources/LogFiles/";
    public const string LOG_FILE_NAME = "{0}_{1}_updatelog.csv";

    /// <summary>
    /// JSON strings of every command reported through CommandAdded, in arrival order.
    /// </summary>
    List<string> commands = new List<string>();
    Dictionary<int, AISystem.AISystemSnapshotDescription> snapshots = new Dictionary<int, AISystem.AISystemSnapshotDescription>();

    /// <summary>
    /// Reads the spawn delay and post-battle delay from game constants, passing the same values as
    /// the field initializers as fallbacks, so the two agree whichever source wins.
    /// </summary>
    public void Awake()
    {
        // Set first so that anything reading HailGame.Instance after this point sees this object,
        // even before Init runs.
        Instance = this;
        if (GamedataManager.Instance != null)
        {
            _spawnDelayTicks = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("battle_spawn_delay_ticks", 30);
            _postBattleSpectateDelay = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("post_battle_spectate_delay", 2);
        }
    }

    /// <summary>
    /// Derives the theme from the scene name: "Arena_Forest_merged" loses "_merged", giving
    /// "Arena_Forest", which splits into "Arena" and "Forest", and "Forest" is stored. A name with
    /// no underscore yields the whole name.
    /// </summary>
    void UpdateTheme()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        string themeName = sceneName.Replace("_merged", string.Empty);
        string[] tokens = themeName.Split('_');
        if (tokens.Length > 0)
        {
            _theme = tokens[tokens.Length - 1];
        }
    }

    /// <summary>
    /// Coroutine that sets up the battle across several frames. Each yield return null lets one
    /// frame render so the loading screen can show its progress, and each Progress call advances
    /// that screen. The order matters: game data must be in place before the AISystem is built,
    /// managers must finish before players are initialized, and players must exist before towers or
    /// replay commands are queued.
    /// </summary>
    public IEnumerator Init(HailMode.HailData data)
    {
        // Approx 12 of these per loading screen.
        UI.TitleScreenController.currentLoadCount++; LoadingScreenManager.Instance.Progress();
        yield return null;
        AudioManager.Instance.ResetCache();
        // Added before any manager runs, so HailKeyframeManager is present as a component for
        // later setup steps.
        gameObject.AddComponent<HailKeyframeManager>();
        UpdateTheme();
        // Approx 12 of these per loading screen.
        UI.TitleScreenController.currentLoadCount++; LoadingScreenManager.Instance.Progress();
        yield return null;

        // Posts GAME_STATE_CHANGE for LOADING; ChangeState skips the post if the state already
        // equals LOADING.
        ChangeState(HailGame.GameStates.LOADING);

        // Prefabs are loaded up front so that battle UI, callouts, emotes and health bars do not
        // load on first use mid-match.
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/unitplacementpreview", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/unitname", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/indicators/dropzone_v2", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/manaused", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/indicators/spawntimer", false);

        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_60secs", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_30secs", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_finalcountdown", false);

        Hail.UI.UIPrefabsManager.Load("hail/fx/uifxmanager", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_suddendeath", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_extratime", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_matchover", false);

        Hail.UI.UIPrefabsManager.Load("hail/loading/gameplaydesyncthrobber", false);

        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/indicators/pf_ui_indicator_spell_base", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/hudtowerdestroyed", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/hudtowerdestroyed_enemy", false);
        Hail.UI.UIPrefabsManager.Load("hail/0.0_Global/hudtextcallout", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/callouts/time_doubleenergy", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/battletextcallout", false);
        LoadingScreenManager.Instance.Progress();

        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/EmotesLayer", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/BtnEmoteIcon", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/BtnEmoteText", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/id_angry", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/id_cry", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/id_laugh", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/id_shrug", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Score_Enemy", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/Score_Player", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/HealthBars/HealthBarTower", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/HealthBars/HealthBarUnit", false);
        Hail.UI.UIPrefabsManager.Load("Hail/1.0_Battle/HealthBars/HealthBarKingTower", false);
        LoadingScreenManager.Instance.Progress();

        // Loading pages.
        yield return null;

        // Hit, pulse, death and cheer effects are preloaded into temporary asset storage before
        // the match starts.
        FXManager.Instance.PreloadFX("ec_hit_small_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_pulse_red_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_pulse_white_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_pulse_blue_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_hit_small_team1", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_ui_star_explosion_large_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_death_small_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_large_small_default", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_cheer_blue", AssetManager.AssetStorage.TEMPORARY);
        FXManager.Instance.PreloadFX("ec_cheer_red", AssetManager.AssetStorage.TEMPORARY);
        

        AudioManager.Instance.LoadAudioBank("Battle");

        GameObject fireworks = AssetManager.Instance.LoadAsset("fx_bundle/Misc/Spectate.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
        GameObject fireworksObject = Instantiate(fireworks, Vector3.zero, Quaternion.identity) as GameObject;
        // 11
        UI.TitleScreenController.currentLoadCount++; LoadingScreenManager.Instance.Progress();
        yield return null;

        this.GameData = data;
        this.GameType = data.GameType;
        this.BattleModeType = data.BattleMode;
        // Battle mode rows are looked up by the mode key; BattleModeData may be null, and the
        // callers that use it (GetOverrideLevelForRarity, the timer handler) check for that.
        this.BattleModeData = BELNEZA.Client.GamedataManager.Instance.Gamedata.BattleModes.FindByPK(this.BattleModeType);

        // When a PVP match is current, player, opponent, seed and async flag are copied from it,
        // but only if either side is missing from the passed data, so data that arrives complete
        // is left as it is.
        if (ClientManager.Instance.HailPVPService.CurrentMatch != null)
        {
            if (GameData.Player == null || GameData.Opponent == null)
            {
                GameData.Player = ClientManager.Instance.HailPVPService.CurrentMatch.pc;
                GameData.Opponent = ClientManager.Instance.HailPVPService.CurrentMatch.opponent;
                GameData.Seed = ClientManager.Instance.HailPVPService.CurrentMatch.seed;
                GameData.IsAsync = ClientManager.Instance.HailPVPService.CurrentMatch.IsAsync;
            }
        }

        // create player and opponent
        GameObject playerObj = new GameObject("player");
        GameObject opponentObj = new GameObject("opponent");
        _player = playerObj.AddComponent<HailPlayer>();
        _opponent = opponentObj.AddComponent<HailPlayer>();
		// 12
		LoadingScreenManager.Instance.Progress();

		GameEndType = string.Empty;

        // init AI system and add AI game data provider
        IGameDataProvider gameDataProvider = new AISystemClientGameDataProvider();

        // The second argument is true only for replays and the last is true only for the FTE
        // battle mode.
        aiSys = new AISystem(gameDataProvider, data.GameType == HailGame.GameTypes.REPLAY, false, data.MatchId, this.BattleModeType == BELNEZA.Client.Gamedata.DataBattleMode.FTE);

        // A forced client slot overrides the slot assigned by the PVP service; LocalPriority is
        // the local side's slot (0 or 1) and 1 - LocalPriority is always the other side.
        if (data.ForceClientSlot)
            aiSys.LocalPriority = data.ClientSlot;
        else
            aiSys.LocalPriority = ClientManager.Instance.HailPVPService.ClientSlot;

        // Registered for all events so that OnAIEvent receives every AISystem event; the emote
        // listener is removed again in OnDestroy and CleanUp.
        AIEventManager.Instance.RegisterForAllEvents(this);
        GameEventsManager.Instance.RegisterListener("EMOTE_MESSAGE", OnEmote);

        // The tick manager and FX tick registration are added before managers initialize.
        gameObject.AddComponent<HailTickManager>();
        FXManager.Instance.RegisterTickUpdate();

        for (int i = 0; i < Managers.Length; i ++)
        {
            HailManager m = Managers[i];
            if (m == null)
                continue;
            // Waiting on each manager's coroutine serializes their initialization; a later manager
            // can rely on earlier ones having finished.
            yield return StartCoroutine(m.Init());
        }

        // Manager init's over, finished with fetching game data and decompresssing assets.
        //13
        UI.TitleScreenController.currentLoadCount++; LoadingScreenManager.Instance.Progress();
        yield return null;

        if (GameType == HailGame.GameTypes.PVE)
        {
            // In PVE the bot takes the slot not held locally; with LocalPriority 1 the bot gets
            // slot 0.
            int opponentSlot = 1 - AISystem.Instance.LocalPriority;
            AISystem.Instance.AddBotForSlot(opponentSlot);
        }

        // Hands are randomized in every mode except FTE.
        bool randomizeHand = data.BattleMode != DataBattleMode.FTE;
        // The two players are initialized in slot order, so slot 0's player is set up before slot
        // 1's whichever one is local.
        if (AISystem.Instance.LocalPriority == 0)
        {
            _player.Init(PlayerTags.PLAYER, AISystem.Instance.LocalPriority, data.Player.Cards, data.Player.Abilities, randomizeHand);
            _opponent.Init(PlayerTags.OPPONENT, 1 - AISystem.Instance.LocalPriority, data.Opponent.Cards, data.Opponent.Abilities, randomizeHand);
        }
        else
        {
            _opponent.Init(PlayerTags.OPPONENT, 1 - AISystem.Instance.LocalPriority, data.Opponent.Cards, data.Opponent.Abilities, randomizeHand);
            _player.Init(PlayerTags.PLAYER, AISystem.Instance.LocalPriority, data.Player.Cards, data.Player.Abilities, randomizeHand);
        }


        // Replays load the full saved command list; spectate games load it after adding actions
        // missed while joining; only live games queue tower creation here.
        if (data.GameType == HailGame.GameTypes.REPLAY)
        {
            aiSys.LoadSerializedCommands(data.SerializedCommands);
        }
        // This is for spectation, it has actions reported that we don't have deserialized.
        else if (data.GameType == HailGame.GameTypes.SPECTATE)
        {
            for (int i = 0; i < ClientManager.Instance.SpectateService.MissedActions.Count; ++i)
            {
                HailMatchAction action = ClientManager.Instance.SpectateService.MissedActions[i];
                UseCardAISystemCommand missedAction = action.Command;
                // Actions without a command, and actions whose ID the AISystem already reports as
                // duplicate, are skipped so no card is played twice.
                if (missedAction == null || AISystem.Instance.IsDuplicateCommand(action.ActionID))
                {
                    continue;
                }
                int cachedSpawnTick = missedAction.SpawnTick;
                int cachedSpawnDelay = missedAction.SpawnDelay;
                // The missed action is scheduled at its spawn tick plus its spawn delay; for
                // example spawn tick 400 with delay 30 runs it at tick 430.
                int updatedSpawnTick = cachedSpawnTick + cachedSpawnDelay;
                missedAction.Tick = updatedSpawnTick;
                missedAction._aiSystem = AISystem.Instance;
                missedAction.ActionID = action.ActionID;
                data.SerializedCommands.Add(missedAction);
            }
            aiSys.LoadSerializedCommands(data.SerializedCommands);
        }
        else
        {
            CreateTowerAgents(data.Player.Towers, data.Opponent.Towers);
        }
        // Done after the players and commands are set up; it only builds a UI layer and has no
        // effect on the simulation.
        SetupAgroLayer();
        
        GameObject stage = new GameObject("stage");
        // The idle camera sequence depends on both the level and the game type.
        string idleSequenceID = LevelInfoList.Instance.GetLevelIdleSequence(GameData.LevelID, GameType);
        SuperCamManager.InitializeCamera(stage.transform, idleSequenceID);        
        
        InSuddenDeath = false;
        UI.TitleScreenController.currentLoadCount++; LoadingScreenManager.Instance.Progress();

        // Fade out the loading screen.
        UI.TitleScreenController.FadeOut(null);

        // One tick is run at once for every type except spectate; spectate games start from the
        // commands loaded above.
        if (data.GameType != HailGame.GameTypes.SPECTATE)
            aiSys.Tick();
    }

    /// <summary>
    /// Builds a full-screen child canvas named "Agro" under the BattleLayer of MainUI. Adding a
    /// Canvas gives the object a RectTransform, which is stretched to the parent by zero/one
    /// anchors and zero offsets.
    /// </summary>
    private void SetupAgroLayer()
    {
        GameObject mainUI = GameObject.Find("MainUI");
        if (mainUI)
        {
            GameObject battleUI = BELNEZA.Keystone.Utils.FindGameObject("BattleLayer", mainUI);
            if (battleUI)
            {
                AgroUILayer = new GameObject();
                AgroUILayer.name = "Agro";
                AgroUILayer.AddComponent<Canvas>();
                AgroUILayer.transform.SetParent(battleUI.transform, false);
                AgroUILayer.transform.localPosition = Vector3.zero;
                AgroUILayer.transform.localRotation = Quaternion.identity;
                AgroUILayer.transform.localScale = Vector3.one;
                RectTransform rect = AgroUILayer.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Cycles the camera through the level's replay sequences: with three sequences the index goes
    /// 1, 2, 0, 1 and so on. The HUD is hidden first and shown again by the sequence's completion
    /// callback.
    /// </summary>
    public void ChangeReplayCam()
    {
        int camCount = LevelInfoList.Instance.GetReplayIdleSequenceCount(GameData.LevelID);
        RenderGlobals.HudIsUp(false);
        if (camCount > 0)
        {
            replayCamIndex += 1;
            if (replayCamIndex >= camCount)
            {
                replayCamIndex = 0;
            }
            GameObject stage = new GameObject("stage");
            string idleSequenceID = LevelInfoList.Instance.GetLevelReplayIdleSequence(GameData.LevelID, replayCamIndex);
            SuperCamManager.PlaySequence(idleSequenceID, (SuperCamSequence s) =>
                {
                    RenderGlobals.HudIsUp(true);
                });            
        }
    }

    private IEnumerator InitSandbox(HailMode.HailData data)
    {
        yield return null;
    }

    /// <summary>
    /// Queues three tower-creation commands for the local slot. The default card IDs are replaced
    /// when the list holds at least two cards; with exactly two, the second card is used for the
    /// third tower too. The level comes from the account's level, passed through
    /// GetOverrideLevelForRarity with rarity -1.
    /// </summary>
    private void CreatePlayerTowers(List<UserCard> PlayerTowerList)
    {
        int team = aiSys.LocalPriority;
        List<string> cardIDs = new List<string>(){ "card_tower_king", "card_tower_arena", "card_tower_arena" };
        int playerLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Level;
        // Rarity -1 becomes index 0 after the increment inside GetOverrideLevelForRarity.
        playerLevel = GetOverrideLevelForRarity(playerLevel, -1);

        if (PlayerTowerList != null && PlayerTowerList.Count >= 2)
        {
            cardIDs.Clear();
            cardIDs.Add(PlayerTowerList[0].ID); //King.
            cardIDs.Add(PlayerTowerList[1].ID);
            if (PlayerTowerList.Count == 2)
            {
                cardIDs.Add(PlayerTowerList[1].ID);
            }
            else
            {
                cardIDs.Add(PlayerTowerList[2].ID);
            }
        }

        // The first ID (commented as the king) is created with the value 4 and the other two with
        // 2 and 1; the three commands are queued in this order.
        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[0], playerLevel, 4, aiSys));
        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[1], playerLevel, 2, aiSys));
        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[2], playerLevel, 1, aiSys));
    }

    /// <summary>
    /// Mirrors CreatePlayerTowers for the other slot, except that the level is the first tower
    /// card's level passed through the override, and stays 0 when fewer than two tower cards are
    /// given.
    /// </summary>
    private void CreateOpponentTowers(List<UserCard> OpponentTowerList)
    {
        int team = 1 - aiSys.LocalPriority;
        List<string> cardIDs = new List<string>() { "card_tower_king", "card_tower_arena", "card_tower_arena" };
        int opponentLevel = 0;
        if (OpponentTowerList != null && OpponentTowerList.Count >= 2)
        {
            cardIDs.Clear();
            cardIDs.Add(OpponentTowerList[0].ID); //King.
            cardIDs.Add(OpponentTowerList[1].ID);
            if (OpponentTowerList.Count == 2)
            {
                cardIDs.Add(OpponentTowerList[1].ID);
            }
            else
            {
                cardIDs.Add(OpponentTowerList[2].ID);
            }
            opponentLevel = GetOverrideLevelForRarity(OpponentTowerList[0].Level, -1);
        }

        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[0], opponentLevel, 4, aiSys));
        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[1], opponentLevel, 2, aiSys));
        aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(team, cardIDs[2], opponentLevel, 1, aiSys));
    }

    /// <summary>
    /// Queues tower commands in slot order, slot 0 first whichever side is local, matching the
    /// order used for player initialization in Init.
    /// </summary>
    private void CreateTowerAgents(List<UserCard> PlayerTowerList, List<UserCard> OpponentTowerList)
    {
        if (aiSys.LocalPriority == 0)
        {
            CreatePlayerTowers(PlayerTowerList);
            CreateOpponentTowers(OpponentTowerList);
        }
        else
        {
            CreateOpponentTowers(OpponentTowerList);
            CreatePlayerTowers(PlayerTowerList);
        }
    }
    
    /// <summary>
    /// Moves the game from loading to running. Spectate games and forced-slot games skip the intro
    /// and go straight to RUNNING, restoring from missed actions when a reconnect was requested.
    /// Otherwise the intro camera plays, the coroutine waits until the camera is idle and the HUD
    /// intro is done, and PVP games also send their queued commands and wait for the service to
    /// report Ready.
    /// </summary>
    public IEnumerator StartIntro()
    {
        if (GameData.GameType == GameTypes.SPECTATE || GameData.ForceClientSlot)
        {
            ChangeState(GameStates.RUNNING);

            if (GameData.ForceReconnect)
            {
                // The reconnect flag is cleared after the restore so a later call to StartIntro
                // does not repeat it.
                ActorManager.Instance._restoreOnMissedAction = true;
                ActorManager.Instance.OnConnectionRecovered();
                GameData.ForceReconnect = false;
                ClientManager.Instance.HailPVPService.DelaySendConnectionCheck();
            }

            yield break;
        }

        SuperCamManager.PlaySequence(LevelInfoList.Instance.GetLevelIntroSequence(GameData.LevelID, GameType), null);
        ChangeState(GameStates.INTRO);

        AudioManager.Instance.PlayFromAudioBank("battle_flyin");

        // Wait for the camera.
        while (!SuperCamManager.Instance.PlayingIdle ||
            !Hail.UI.BattleHudManager.Instance.IntroFinished)
        {
            yield return null;
        }


        if (GameType == GameTypes.PVP)
        {
            // The commands queued so far, such as tower creation, go to the service with the ready
            // message.
            List<BELNEZA.Simulation.BaseAISystemCommand> cachedCommands = AISystem.Instance.GetSerializedCommands();
            ClientManager.Instance.HailPVPService.SendReady(cachedCommands);
            while (!ClientManager.Instance.HailPVPService.Ready)
            {
                yield return null;
            }
        }

        // set the current state
        ChangeState(GameStates.RUNNING);
    }

    /// <summary>
    /// Handles emotes broadcast as EMOTE_MESSAGE in PVE and PVP games by queueing an emote command
    /// for the sending side. A player emote in PVE restarts RandomBotEmote, so the bot answers 2.5
    /// seconds after the latest player emote rather than once per emote; the bot's own emote comes
    /// back through here with IsPlayer false and does not restart it.
    /// </summary>
    private void OnEmote(object emoteObject)
    {
        if (GameType == GameTypes.PVE || GameType == GameTypes.PVP)
        {
            Hail.UI.EmoteInfo emoteInfo = emoteObject as Hail.UI.EmoteInfo;
            if (emoteInfo.IsPlayer && GameType == GameTypes.PVE)
            {
                StopCoroutine("RandomBotEmote");
                StartCoroutine("RandomBotEmote");
            }
            AISystem.Instance.AddAISystemCommand(new PlayEmoteAISystemCommand(emoteInfo.IsPlayer ? AISystem.Instance.LocalPriority : 1 - AISystem.Instance.LocalPriority, emoteObject, AISystem.Instance));
        }
    }

    /// <summary>
    /// Picks one of the first four emote rows (fewer if the table is shorter) and broadcasts it as
    /// an opponent emote, which OnEmote then queues for the opponent slot.
    /// </summary>
    public IEnumerator RandomBotEmote()
    {
        yield return new WaitForSeconds(2.5f);
        Hail.UI.EmoteInfo emoteInfo = new Hail.UI.EmoteInfo();
        List<PvPEmotesData> emoteDataList = BELNEZA.Client.GamedataManager.Instance.Gamedata.PvPEmotesData.Items;
        int index = new System.Random().Next(0, Math.Min(4, emoteDataList.Count));
        emoteInfo.EmoteId = emoteDataList[index].Id;
        emoteInfo.IsPlayer = false;
        GameEventsManager.Instance.BroadcastMessage("EMOTE_MESSAGE", emoteInfo);
    }

    /// <summary>
    /// Waits the given seconds, then invokes the callback.
    /// </summary>
    public IEnumerator DelayRoutine(float seconds, Action callback)
    {
        yield return new WaitForSeconds(seconds);
        callback.Invoke();
    }

    private void SendCurrentTick()
    {
    }

    /// <summary>
    /// Static accessor that returns 0 instead of failing when no game exists.
    /// </summary>
    public static int GetSpawnDelay()
    {
        if (Instance == null)
            return 0;
        return Instance._spawnDelayTicks;
    }

    /// <summary>
    /// Converts a world point to a grid cell. The cast truncates toward zero, so negative values
    /// are moved down by one to act as a floor: x = -2.3 truncates to -2, then -2 + 9 - 1 gives
    /// column 6, while x = 2.3 gives 2 + 9 = column 11.
    /// </summary>
    public static void WorldToGrid(Vector3 worldPoint, out IntVector2 gridPoint)
    {
        int x_dir = (worldPoint.x < 0) ? -1 : 1;
        int z_dir = (worldPoint.z < 0) ? -1 : 1;
        int x = (int)worldPoint.x;
        int z = (int)worldPoint.z;

        x += 9 + ((x_dir == -1) ? -1 : 0);
        z += 16 + ((z_dir == -1) ? -1 : 0);

        gridPoint.X = x;
        gridPoint.Y = z;
    }

    /// <summary>
    /// Inverse of WorldToGrid: the default offset of 0.5 places the point at the cell's centre, so
    /// column 6 maps to x = -2.5. y is always set to 0.
    /// </summary>
    public static void GridToWorld(IntVector2 gridPoint, out Vector3 worldPoint, float worldOffset = 0.5f)
    {
        worldPoint.x = gridPoint.X - 9 + worldOffset;
        worldPoint.z = gridPoint.Y - 16 + worldOffset;
        worldPoint.y = 0f;
    }

    /// <summary>
    /// Positions are world coordinates times 1000 with the same offsets: position (9500, 15000)
    /// maps to world (0.5, 0, -1).
    /// </summary>
    public static void PositionToWorld(IntVector2 position, out Vector3 worldPoint)
    {
        worldPoint.y = 0f;
        worldPoint.x = ((float)position.X / 1000f) - 9f;
        worldPoint.z = ((float)position.Y / 1000f) - 16f;
    }

    public static void PositionToWorld(int pX, int pY, out Vector3 worldPoint)
    {
        worldPoint.y = 0f;
        worldPoint.x = ((float)pX / 1000f) - 9f;
        worldPoint.z = ((float)pY / 1000f) - 16f;
    }

    /// <summary>
    /// Inverse of PositionToWorld; the cast truncates, so world x 0.0004 maps to position 9000.
    /// </summary>
    public static void WorldToPosition(Vector3 worldPoint, out IntVector2 gridPoint)
    {
        gridPoint.X = (int)((worldPoint.x + 9f) * 1000);
        gridPoint.Y = (int)((worldPoint.z + 16f) * 1000);
    }

    /// <summary>
    /// Returns the level a card should use in the current battle mode. The rarity is shifted by
    /// one; only results 0 to 4 are looked up, so rarity arguments -1 to 3 are handled and anything
    /// else returns originalLevel. A positive override for that index wins outright; otherwise a
    /// positive maximum caps the level. Example: level 9, rarity -1 (index 0), no override,
    /// CardLevelMax[0] = 7 gives 7. Both lists must hold exactly five entries to be used.
    /// </summary>
    public int GetOverrideLevelForRarity(int originalLevel, int rarity)
    {
        //card_level_override specifies an override level for all cards of the specified rarity level.
        //Level is stored in DB 0 offset: 0 (common), 1 (uncommon), 2 (epic), 3 (rare), 4 (legendary)
        //Language is 1 offset: 1 (common), 2 (uncommon), 3 (epic), 4 (rare), 5 (legendary)
        //BattleModeData is 1 offset (index min 1, max 5 )
        rarity++; //Convert from DB to gamedata
        if (rarity < 0 || rarity >= OVERRIDE_LEVEL_SCHEMA || BattleModeData == null)
            return originalLevel;

        if (BattleModeData.CardLevelOverride != null &&
            BattleModeData.CardLevelOverride.Count == OVERRIDE_LEVEL_SCHEMA &&
            BattleModeData.CardLevelOverride[rarity] > 0)
            return BattleModeData.CardLevelOverride[rarity];

        if (BattleModeData.CardLevelMax != null &&
            BattleModeData.CardLevelMax.Count == OVERRIDE_LEVEL_SCHEMA &&
            originalLevel > BattleModeData.CardLevelMax[rarity] &&
            BattleModeData.CardLevelMax[rarity] > 0)
            return BattleModeData.CardLevelMax[rarity];

        return originalLevel;
    }

    /// <summary>
    /// Starts sudden death only on a tied score: either side leading returns false and leaves
    /// InSuddenDeath unchanged.
    /// </summary>
    public bool StartOvertime()
    {
        if (Player.Score > Opponent.Score)
            return false;

        if (Player.Score < Opponent.Score)
            return false;

        InSuddenDeath = true;

        return true;
    }

    // Rotate a vector about Y using an XZ plane
    public static Vector3 RotateXZ(Vector3 vector, int degrees)
    {
        // Standard 2D rotation in the XZ plane with y kept: rotating (1, 0, 0) by 90 degrees gives
        // about (0, 0, 1).
        float cos = Mathf.Cos(Mathf.Deg2Rad * degrees);
        float sin = Mathf.Sin(Mathf.Deg2Rad * degrees);

        return new Vector3(cos * vector.x - sin * vector.z, vector.y, sin * vector.x + cos * vector.z);
    }

    /// <summary>
    /// Scales a world length to position units, truncating: 1.5 becomes 1500.
    /// </summary>
    public static int WorldToGridMagnitude(float worldMagnitude)
    {
        return (int)(1000 * worldMagnitude);
    }

    /// <summary>
    /// Repeated requests for the current state are ignored, so listeners get one GAME_STATE_CHANGE
    /// per actual change.
    /// </summary>
    void ChangeState(HailGame.GameStates state)
    {
        if (GameState == state)
            return;

        GameState = state;

        Hail.EventManager.Instance.Post(new Hail.HailGameEvent(Hail.HailGameEvent.EventTypes.GAME_STATE_CHANGE, this));
    }

    /// <summary>
    /// Finishes the match once: stops the timer effect, ramps down render overrides, moves to
    /// RESULTS, stops audio, plays the outro effect outside replays, freezes actors and closes the
    /// HUD. The result is reported only after the match-over callout completes, through
    /// SendMatchComplete.
    /// </summary>
    void EndMatch(HailGame.GameResults gameResult)
    {
        if (MatchEnded)
            return;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayFromAudioBank("battle_countdown_end");
        }

        if (_currentFX != null)
        {
            _currentFX.Stop();
            Destroy(_currentFX);
            _currentFX = null;
        }

        MatchEnded = true;
        if (RenderGlobals.Instance != null)
        {
            RenderGlobals.Instance.RampDownAllOverrides(0.5f);
        }

        // resultValue uses the same numbers as the enum; GameResults.NULL falls through and leaves
        // 0.
        SafeInt resultValue = 0;
        switch (gameResult)
        {
            case GameResults.OPPONENT_WIN:
                resultValue = 0;
                break;
            case GameResults.PLAYER_WIN:
                resultValue = 1;
                break;
            case GameResults.DRAW:
                resultValue = 2;
                break;
        }

        ChangeState(GameStates.RESULTS);
        string ecDefaultOutcome = "ec_outro_lose_default";
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.StopAllActiveEmitters(true);
        }

        FX fx = null;
        if (FXManager.Instance != null && (Instance.GameType != GameTypes.REPLAY))
        {
            fx = FXManager.Instance.LoadFX(ecDefaultOutcome, gameObject, AssetManager.AssetStorage.TEMPORARY);
            if (fx != null)
            {
                fx.loop = false;
                fx.Play();
            }
        }
        // Active effects, flare tracks and projectiles found in the scene are switched by these
        // flags before the playfield is frozen below.
        FX[] displayingFXs = FindObjectsOfType<FX>();
        for (int i = 0; i < displayingFXs.Length; i++)
        {
            if (displayingFXs[i].gameObject.activeSelf)
                displayingFXs[i].useStandardUpdate = true;
        }

        FXFlareTrack[] updateFlares = FindObjectsOfType<FXFlareTrack>();
        for (int i = 0; i < updateFlares.Length; i++)
        {
            if (updateFlares[i].gameObject.activeSelf)
                updateFlares[i].ClearPrefab();
        }

        FXProjectileTest[] updateProjectiles = FindObjectsOfType<FXProjectileTest>();
        for (int i = 0; i < updateProjectiles.Length; i++)
        {
            if (updateProjectiles[i].gameObject.activeSelf)
                updateProjectiles[i].forceStandardUpdate = true;
        }

        if (Hail.UI.BattleHudManager.Instance != null)
        {
            Hail.UI.BattleHudManager.Instance.CloseBattleHud();
        }

        FreezePlayfield();
        // Only a score of exactly 3 marks a winning team; otherwise -1 is passed. If both reach 3,
        // team 1 is passed because its check runs last.
        int winningTeam = -1;
        if (_player.Score == 3)
            winningTeam = 0;

        if (_opponent.Score == 3)
            winningTeam = 1;

        ActorManager.Instance.RunGameEnd(winningTeam);
        Hail.UI.GlobalCalloutsController.ShowCallout("", "Hail/1.0_Battle/Callouts/Time_MatchOver", () =>
        {
            SendMatchComplete(gameResult, resultValue, fx);
        });
    }

    /// <summary>
    /// For live games, serializes the game, reports result, both scores, end type and the current
    /// simulation state, and stores the reply. BATTLE_END is posted after the outro effect's
    /// remaining time, e.g. length 3 s at 1.2 s elapsed waits 1.8 s, or at once when there is no
    /// effect. Replay and spectate games skip the report and post BATTLE_END with no reply after
    /// the post-battle delay.
    /// </summary>
    void SendMatchComplete(GameResults gameResult, SafeInt resultValue, FX fx)
    {
        if (GameData.GameType != HailGame.GameTypes.REPLAY &&
            GameData.GameType != HailGame.GameTypes.SPECTATE)
        {
            string serializedGameData = SerializedGameData();
            ClientManager.Instance.HailPVPService.SendMatchComplete(resultValue, _player.Score, (int)_opponent.Score, serializedGameData, GameEndType,
                AISystem.Instance.CurrentState, (err, res) =>
                {
                    //If it's a win, send this notification to increment player achievements.
                    if (err == null && gameResult == GameResults.PLAYER_WIN)
                        GameEventsManager.Instance.BroadcastMessage("battle_end_won");

                    _matchResponse = res;

                    if (fx)
                    {
                        OZ.GameplayUtility.Delay(null, fx.fxLength - fx.CurrentTime, () =>
                        {
                            //Now show the actual outcome with rewards.
                            Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.BATTLE_END, res, this));
                        });
                    }
                    else
                    {
                        //Now show the actual outcome with rewards.
                        Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.BATTLE_END, res, this));
                    }
                });
        }
        else
        {
            OZ.GameplayUtility.Delay(null, _postBattleSpectateDelay, () =>
            {
                Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.BATTLE_END, null, this));
            });
        }
    }

    /// <summary>
    /// Waits three seconds, then loads the Boot scene.
    /// </summary>
    IEnumerator BackToBoot()
    {
        yield return new WaitForSeconds(3);
        SceneManager.LoadScene("Boot");
    }
    
    /// <summary>
    /// Any tag other than PLAYER returns the opponent.
    /// </summary>
    public HailPlayer GetPlayerByTag(PlayerTags tag)
    {
        if (tag == PlayerTags.PLAYER)
            return Player;
        else
            return Opponent;
    }

    public void FreezePlayfield()
    {
        // Iterates a copy of the actor values, so the loop does not enumerate the dictionary
        // directly while animators are paused.
        List<HailActor> actors = new List<HailActor>(ActorManager.Instance.Actors.Values);
        foreach (HailActor actor in actors)
        {
            if (actor.AnimControl != null)
                actor.AnimControl.PauseAnimator();
        }
    }

    /// <summary>
    /// Unloads the battle audio bank, removes the emote listener and leaves the spectated match
    /// when spectating.
    /// </summary>
    void OnDestroy()
    {
        AudioManager.Instance.UnloadAudioBank("Battle");

        GameEventsManager.Instance.UnregisterListener("EMOTE_MESSAGE", OnEmote);
        if (GameData.GameType == HailGame.GameTypes.SPECTATE &&
            ClientManager.Instance.SpectateService != null)
        {
            ClientManager.Instance.SpectateService.LeaveMatch();
        }
    }

    /// <summary>
    /// Plays a card for the given team. The spawn tick is the current tick plus the ticks needed to
    /// afford the card, e.g. tick 600 with 45 ticks to go gives 645, and the energy is reserved at
    /// once. In PVP the action goes to the service and the energy is refunded if it fails; in other
    /// modes it is queued locally through SendLocalAction. The sound and the card-played broadcast
    /// happen in both cases, before any server answer.
    /// </summary>
    public void SendSpawnCardAction(CardData data, int team, IntVector2 p, System.Action<bool> spawnSuccess)
    {
        int slot = AISystem.TeamToSlot(team);
        int cardCost = (int)data.Model.Cost;
        int localSpawnTick = AISystem.Instance.TotalTicks + AISystem.Instance.GetTicksUntilEnoughEnergy(slot, (int)data.Model.Cost);
        AISystem.Instance.RegisterSpendEnergy(slot, cardCost);

        if (Instance.GameType == GameTypes.PVP)
        {
            ClientManager.Instance.HailPVPService.SendAction(p.X, p.Y, data.Level, data.GetID(), localSpawnTick, GetSpawnDelay(),
                (bool isSuccessful) =>
                {
                    if (isSuccessful == false)
                    {
                        AISystem.Instance.RefundEnergy(slot, cardCost);
                    }
                    spawnSuccess(isSuccessful);
                });
        }
        else
        {
            SendLocalAction(slot, data, localSpawnTick, p, spawnSuccess);
        }
        AudioManager.Instance.PlayFromAudioBank("battle_plop");
        GameEventsManager.Instance.BroadcastMessage("battle_card_played");
    }

    /// <summary>
    /// Builds replay data from the current game: a clone of GameData with the recorded commands,
    /// type REPLAY and the local slot, so loading it replays from this side's view. Returns null
    /// without GameData and an unchanged clone without an AISystem.
    /// </summary>
    public HailMode.HailData GetHailGameData()
    {
        if (this.GameData == null)
            return null;
        HailMode.HailData data = GameData.Clone();
        if (AISystem.Instance == null)
            return data;
        data.SerializedCommands = AISystem.Instance.GetSerializedCommands();
        data.GameType = HailGame.GameTypes.REPLAY;
        data.ClientSlot = AISystem.Instance.LocalPriority;
        return data;
    }

    public void SaveAILogs()
    {
    }
    
    public string SerializedGameData()
    {
        // JsonConvert writes "null" when there is no game data.
        return JsonConvert.SerializeObject(GetHailGameData());
    }

    /// <summary>
    /// Queues a card command on the local AISystem. If the current tick has already reached the
    /// spawn tick plus the spawn delay, the command would be late, so the low-connectivity
    /// indicator is shown and the tick moves to the next one: spawn 645 with delay 30 at tick 680
    /// becomes 681. The card is also recorded as used with the PVP service.
    /// </summary>
    void SendLocalAction(int slot, CardData data, int spawnTick, IntVector2 p, System.Action<bool> successCallback)
    {
        int adjustedSummonTick = spawnTick;
        int serverTick = AISystem.Instance.TotalTicks;
        int spawnDelay = GetSpawnDelay();
        if (serverTick >= (adjustedSummonTick + spawnDelay))
        {
            ActorManager.Instance.ShowLowConnectivityIndicator();
            adjustedSummonTick = AISystem.Instance.TotalTicks + 1;
        }
        UseCardAISystemCommand commandData = new UseCardAISystemCommand(slot, data.Level, data.Model.ID, adjustedSummonTick, spawnDelay, p.X, p.Y, AISystem.Instance);
        commandData.SuccessCallback = successCallback;
        AISystem.Instance.AddAISystemCommand(commandData);
        ClientManager.Instance.HailPVPService.UpdateUsedCards(data.Model.ID);
    }

    /// <summary>
    /// Payload of a QUEUE_NEXT_CARD HUD event; Cooldown is in seconds.
    /// </summary>
    public class CardCooldownConfig
    {
        public PlayerTags Owner;
        public string CardId;
        public float Cooldown;
    }

    /// <summary>
    /// Payload of an UPDATE_SPECIAL HUD event.
    /// </summary>
    public class AbilityCooldownDecreaseConfig
    {
        public PlayerTags Player;
        public int TicksDecreased;
    }

    /// <summary>
    /// Values match the resultValue numbers that EndMatch sends to the server.
    /// </summary>
    public enum GameResults
    {
        NULL = -1,
        OPPONENT_WIN = 0,
        PLAYER_WIN = 1,
        DRAW = 2,
    }

    public enum GameStates
    {
        LOADING = 0,
        INTRO = 1,
        RUNNING = 2,
        RESULTS = 3,
        ENDING = 4,
    }

    public enum GameTypes
    {
        PVE = 0,
        PVP = 1,
        REPLAY = 2,
        SPECTATE = 3,
    }

    public enum PlayerTags
    {
        PLAYER = 0,
        OPPONENT = 1,
    }

    /// <summary>
    /// Single entry point for AISystem events, translating them into loadout, score, HUD and
    /// end-of-match updates. Null events are ignored.
    /// </summary>
    public void OnAIEvent(AIEvent e)
    {
        if (e == null)
            return;

        switch (e.EventType)
        {
            case AIEvent.AIEventTypes.UPDATE_SPECIAL_COOLDOWN:
                AbilityCooldownDecreaseConfig cooldownConfig = new AbilityCooldownDecreaseConfig();
                // The agent's slot is converted to a team, and the team number is used directly as
                // a PlayerTags value.
                cooldownConfig.Player = (PlayerTags)AISystem.SlotToTeam(e.Agent.Registers.Slot);
                cooldownConfig.TicksDecreased = (int)e.Arg;
                Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.UPDATE_SPECIAL, cooldownConfig, this));
                break;
            case AIEvent.AIEventTypes.CARD_USED:
                // Only the player's loadout is advanced in every mode; the opponent's is advanced
                // only in replays, where its hand is shown.
                AIConfig_UseCard useCardConfig = (AIConfig_UseCard)e.Arg;
                if (useCardConfig != null)
                {
                    if (useCardConfig.Team == (int)PlayerTags.PLAYER)
                    {
                        _player.Loadout.UseCard(_player.Loadout.GetCardById(useCardConfig.CardId));
                        if (useCardConfig.LoadCard)
                        {
                            _player.Loadout.LoadCard();
                            // Returning early here also skips the HUD refresh at the end of this
                            // case.
                            if (_player.Loadout.NextCard == null) return;
                            if (_player.Loadout.NextCard.Model == null) return;
                            HailGame.CardCooldownConfig cooldownNextCardConfig = new HailGame.CardCooldownConfig()
                            {
                                Owner = HailGame.PlayerTags.PLAYER,
                                CardId = _player.Loadout.NextCard.Model.ID,
                                Cooldown = AISystem.Instance.GameDataProvider.GetUseCardCooldown() / 1000f
                            };
                            Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.QUEUE_NEXT_CARD, cooldownNextCardConfig, this));
                        }
                    }
                    else if (GameData.GameType == GameTypes.REPLAY)
                    {
                        _opponent.Loadout.UseCard(_opponent.Loadout.GetCardById(useCardConfig.CardId));
                        if (useCardConfig.LoadCard)
                        {
                            _opponent.Loadout.LoadCard();
                            if (_opponent.Loadout.NextCard == null) return;
                            if (_opponent.Loadout.NextCard.Model == null) return;
                            HailGame.CardCooldownConfig cooldownNextCardConfig = new HailGame.CardCooldownConfig()
                            {
                                Owner = HailGame.PlayerTags.OPPONENT,
                                CardId = _opponent.Loadout.NextCard.Model.ID,
                                Cooldown = AISystem.Instance.GameDataProvider.GetUseCardCooldown() / 1000f
                            };
                            Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.QUEUE_NEXT_CARD, cooldownNextCardConfig, this));
                        }
                    }
                    
                    Hail.UI.BattleHudManager.Instance.BattleHudController.Refresh();
                }
                break;
            case AIEvent.AIEventTypes.CARD_LOAD:
                // The argument is compared as a team number. The opponent's card is always loaded,
                // but the HUD is told about it only in replays.
                if ((int)e.Arg == (int)PlayerTags.PLAYER)
                {
                    _player.Loadout.LoadCard();
                    if (_player.Loadout.NextCard == null) return;
                    if (_player.Loadout.NextCard.Model == null) return;
                    HailGame.CardCooldownConfig cooldownNextCardConfig = new HailGame.CardCooldownConfig() { Owner = HailGame.PlayerTags.PLAYER, 
                        CardId = _player.Loadout.NextCard.Model.ID, 
                        Cooldown = AISystem.Instance.GameDataProvider.GetUseCardCooldown() / 1000f };
                    Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.QUEUE_NEXT_CARD, 
                        cooldownNextCardConfig, this));
                    Hail.UI.BattleHudManager.Instance.BattleHudController.Refresh();
                }
                else
                {
                    _opponent.Loadout.LoadCard();
                    if (_opponent.Loadout.NextCard == null) return;
                    if (_opponent.Loadout.NextCard.Model == null) return;
                    if (GameData.GameType == GameTypes.REPLAY)
                    {
                        HailGame.CardCooldownConfig cooldownNextCardConfig = new HailGame.CardCooldownConfig()
                        {
                            Owner = HailGame.PlayerTags.OPPONENT,
                            CardId = _opponent.Loadout.NextCard.Model.ID,
                            Cooldown = AISystem.Instance.GameDataProvider.GetUseCardCooldown() / 1000f
                        };
                        Hail.EventManager.Instance.Post(new Hail.BattleHudEvent(Hail.BattleHudEvent.EventTypes.QUEUE_NEXT_CARD, 
                            cooldownNextCardConfig, this));
                        Hail.UI.BattleHudManager.Instance.BattleHudController.Refresh();
                    }
                }
                break;
            case AIEvent.AIEventTypes.OBJECTIVE_SCORE:
                // The scoring side is taken as the opposite team of the event's agent: an agent on
                // team 0 credits OPPONENT and one on team 1 credits PLAYER.
                PlayerTags tag = (PlayerTags)((AISystem.SlotToTeam(e.Agent.Registers.Slot) == 0) ? 1 : 0);
                HailPlayer player = GetPlayerByTag(tag);
                string towerID = (string)e.Arg;                
                AIAgent tower = AISystem.Instance.GetAgentFromID(towerID);

                // An objective of 4 updates only the score; any other positive objective also
                // updates the objective count and may widen the drop zone; 0 or below changes
                // nothing.
                if (tower.Registers.Objective == 4)
                {
                    player.Score = AISystem.Instance.CurrentState.GetAIPlayerForSlot(player.Slot).score;
                    Hail.EventManager.Instance.Post(new Hail.HailGameEvent(Hail.HailGameEvent.EventTypes.SCORE, player));
                }
                else if (tower.Registers.Objective > 0)
                {
                    player.Score = AISystem.Instance.CurrentState.GetAIPlayerForSlot(player.Slot).score;
                    player.Objective = (int)AISystem.Instance.CurrentState.GetAIPlayerForSlot(player.Slot).objective;

                    Hail.EventManager.Instance.Post(new Hail.HailGameEvent(Hail.HailGameEvent.EventTypes.SCORE, player));
                    Hail.EventManager.Instance.Post(new Hail.HailGameEvent(Hail.HailGameEvent.EventTypes.OBJECTIVE, player));

                    //Find which was the side who got the score:
                    if (AISystem.SlotToTeam(tower.Registers.Slot) == 1)
                    {
                        if (tower.Registers.Objective == 1)
                            Hail.UI.BattleHudManager.Instance.IncreaseDropZone(true);
                        else if (tower.Registers.Objective == 2)
                            Hail.UI.BattleHudManager.Instance.IncreaseDropZone(false);
                    }
                }
                break;
            case AIEvent.AIEventTypes.END_MATCH:
                // The result is decided only if the actor manager reports it did not restore to
                // the server command list; a restore leaves the match running. Equal scores give a
                // draw and otherwise the higher score wins.
                ActorManager.Instance.RestoreToServerCommandList(delegate (bool restored)
                {
                    if (restored == false)
                    {
                        if (_player.Score == _opponent.Score)
                            GameResult = GameResults.DRAW;
                        else if ((int)_player.Score < (int)_opponent.Score)
                            GameResult = GameResults.OPPONENT_WIN;
                        else
                            GameResult = GameResults.PLAYER_WIN;

                        EndMatch(GameResult);
                    }
                });
                break;
            case AIEvent.AIEventTypes.RESET_LOADOUT:
                // Sometimes when in replay mode the loadout gets cleared out due to network
                // latency... So here we will run through all cards and try to load a card if it is empty
                for (int i = 0; i < 4; i++)
                {
                    if (_player.Loadout.CardLoadout.Tray[i] == null)
                    {
                        _player.Loadout.LoadCard();
                        break;
                    }
                }
                break;
            case AIEvent.AIEventTypes.ON_TICK_HIT_SECOND:
                // The argument is the elapsed second. Example with RegularTimer 180 and
                // OvertimeLength 60: the regulation countdown starts at 170, the overtime effect
                // at 180 and the overtime countdown at 230. Each replaces the effect before it.
                // Checks run in this order, so with an overtime length of 0 the first branch
                // matches at 170 and the third never does.
                int currentTime = (int)e.Arg;
                if (Hail.UI.BattleHudManager.Instance.BattleHudController != null)
                    Hail.UI.BattleHudManager.Instance.BattleHudController.SetTimer(currentTime);
                if (BattleModeData != null)
                {
                    if (currentTime + COUNTDOWN_REMAINING == (BattleModeData.RegularTimer + BattleModeData.OvertimeLength))
                    {
                        if (_currentFX != null)
                        {
                            _currentFX.Stop();
                            Destroy(_currentFX);
                            _currentFX = null;
                        }
                        _currentFX = FXManager.Instance.LoadFX(OVERTIME_COUNTDOWN_EC, gameObject, AssetManager.AssetStorage.TEMPORARY);
                        if (_currentFX != null)
                        {
                            _currentFX.useStandardUpdate = false;;
                            _currentFX.loop = true;
                            _currentFX.Play();
                        }
                    }
                    else if (currentTime == BattleModeData.RegularTimer)
                    {
                        if (_currentFX != null)
                        {
                            _currentFX.Stop();
                            Destroy(_currentFX);
                            _currentFX = null;
                        }
                        _currentFX = FXManager.Instance.LoadFX(OVERTIME_EC, gameObject, AssetManager.AssetStorage.TEMPORARY);
                        if (_currentFX != null)
                        {
                            _currentFX.useStandardUpdate = false; ;
                            _currentFX.loop = true;
                            _currentFX.Play();
                        }
                    }
                    else if (currentTime + COUNTDOWN_REMAINING == BattleModeData.RegularTimer)
                    {
                        if (_currentFX != null)
                        {
                            _currentFX.Stop();
                            Destroy(_currentFX);
                            _currentFX = null;
                        }
                        _currentFX = FXManager.Instance.LoadFX(COUNTDOWN_EC, gameObject, AssetManager.AssetStorage.TEMPORARY);
                        if (_currentFX != null)
                        {
                            _currentFX.useStandardUpdate = false; ;
                            _currentFX.loop = true;
                            _currentFX.Play();
                        }
                    }
                }
                break;
            case AIEvent.AIEventTypes.EMOTE:
                // Only replays re-broadcast recorded emotes; live games receive them through
                // OnEmote.
                if (GameType == GameTypes.REPLAY)
                {
                    GameEventsManager.Instance.BroadcastMessage("EMOTE_MESSAGE", e.Arg);
                }
                break;
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Tears the battle down: clears the find cache, cleans up actors and the simulation,
    /// optionally changes game mode, removes the emote listener and destroys this object.
    /// ChangeGameMode runs before the destroy, so its fade callback must not depend on this object
    /// still being alive after the fade.
    /// </summary>
    public void CleanUp(bool redirectAfterCleanUp = true)
    {
        BELNEZA.Keystone.Utils.PurgeFindCache();
        if (ActorManager.Instance != null)
            ActorManager.Instance.CleanUp();
        if (AISystem.Instance != null)
            AISystem.Instance.CleanUp();
        if (redirectAfterCleanUp)
            ChangeGameMode();
        if (GameEventsManager.Instance != null)
            GameEventsManager.Instance.UnregisterListener("EMOTE_MESSAGE", OnEmote);
        Destroy(gameObject);
    }

    /// <summary>
    /// Concatenates the drops of every completed match, skipping null matches and null drop lists;
    /// returns an empty list when there are none.
    /// </summary>
    List<BELNEZA.Client.Gamedata.IConsumable> GetTotalDropsFromCompletedMatches()
    {
        List<BELNEZA.Client.Gamedata.IConsumable> refReturn = new List<BELNEZA.Client.Gamedata.IConsumable>();
        List<PVPMatchCompleteResponse> matches = BELNEZA.Client.ClientManager.Instance.HailPVPService.GetCompletedMatchesList();
        for (int i = 0; i < matches.Count; i++)
        {
            if (matches[i] != null && matches[i].Drops != null)
            {
                refReturn.AddRange(matches[i].Drops);
            }
        }
        return refReturn;
    }

    /// <summary>
    /// With menu flow, fades in and then builds the menu config from the stored reply, game data,
    /// result and total drops. The completed-match list is cleared only after its drops are
    /// gathered. Without menu flow, it opens the prototype screen instead.
    /// </summary>
    public void ChangeGameMode()
    {
        if (Setup.menuFlow)
        {
            LoadingScreenManager.Instance.FadeIn(5, () =>
            {
                HailMenuMode.Config config = new HailMenuMode.Config();

                config.MatchResponse = _matchResponse;
                config.HailData = this.GameData;
                config.HubScreen = this.GameData.HubScreen;
                config.GameResults = this.GameResult;
                config.BattleDrops = GetTotalDropsFromCompletedMatches();
                BELNEZA.Client.ClientManager.Instance.HailPVPService.ClearCompletedMatchesList();

                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMenuMode, config, null, true);
            }
            , false
            , "loading_scientist");
        }
        else
        {
            ProtoMode.Config config = new ProtoMode.Config();
            config.WindowToLoad = "HailScreen";
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.ProtoMode, config, null, true);
        }
    }

    /// <summary>
    /// Draws an 18 by 32 grid of unit squares at cell centres; cells reported as blocked by a
    /// building are drawn red and raised 0.1.
    /// </summary>
    void OnDrawGizmos()
    {
        for (int z = 0; z < 32; ++z)
        {
            for (int x = 0; x < 18; ++x)
            {
                Gizmos.color = Color.white;
                Vector3 worldPoint;
                HailGame.GridToWorld(new IntVector2(x, z), out worldPoint);
                if (BELNEZA.Simulation.AIWorld.Instance != null && 
                    BELNEZA.Simulation.AIWorld.Instance.CheckBuildingInterference(x,z, 0))
                {
                    Gizmos.color = Color.red;
                    worldPoint.y += 0.1f;
                }
                Gizmos.DrawWireCube(worldPoint, new Vector3(1f, 0f, 1f));
            }
        }
    }

    /// <summary>
    /// Writes data to a file named from the UTC time to the minute and the first five characters of
    /// the match ID, e.g. "202001011230_ab12c_gamecommands.json"; WriteAllText replaces a file of
    /// the same name, so two saves of the same match in the same minute keep only the last. An
    /// empty ID writes nothing; an ID shorter than five characters makes Substring throw.
    /// </summary>
    public static void SaveGame(string matchId, string data)
    {
        if (string.IsNullOrEmpty(matchId))
            return;

        if (!System.IO.Directory.Exists(Application.dataPath + SAVE_FILE_DIR))
        {
            System.IO.Directory.CreateDirectory(Application.dataPath + SAVE_FILE_DIR);
        }

        string matchName = System.DateTime.UtcNow.ToString("yyyyMMddHHmm");

        System.IO.File.WriteAllText(string.Format(Application.dataPath + SAVE_FILE_DIR + SAVE_FILE_NAME, matchName, matchId.Substring(0, 5)), data);
    }

    /// <summary>
    /// True when snapshots are enabled and the tick is a multiple of the interval: interval 50
    /// accepts 100 but not 125. Checking the interval is positive first avoids a modulo by zero.
    /// </summary>
    public bool ShouldTakeSnapshot(int tick)
    {
        if (GameData.debugConfig == null)
            return false;

        return GameData.debugConfig.takeSnapshots && GameData.debugConfig.snapshotInterval > 0 && tick % GameData.debugConfig.snapshotInterval == 0;
    }

    public void PublishSnapshot(AISystem.AISystemSnapshotDescription snapshot, int tick)
    {
    }

    /// <summary>
    /// Stores each added command as JSON in the commands list.
    /// </summary>
    public void CommandAdded(BaseAISystemCommand command)
    {
        commands.Add(JsonConvert.SerializeObject(command));
    }
}
