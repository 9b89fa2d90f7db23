/*
 * Builds battle settings for a debug or menu-flow launch and hands them to GameModeManager. Open
 * creates the screen object and either tries a server reconnect or falls through to LoadIntoGame
 * with the menu flow. OpenDebug prepares the level and card lists, then ReadSaveData restores the
 * last loadouts from PlayerPrefs and ValidateSaveData replaces any that don't match current game
 * data. LoadIntoGame writes the loadouts back before turning them into a HailData. Card, level and
 * tower choices are held as fixed-size parallel arrays of eight and three.
 */
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Controller;
using BELNEZA.Client.Core;
using BELNEZA.Client.Core.FTE;
using BELNEZA.Client.Core.FTE.BattleFTE;
using BELNEZA.Client.Core.FTE.MagentaFTE;
using BELNEZA.Client.Core.FTE.PeanutFTE;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The the interface that used to setup a game mode
/// </summary>
public class HailScreen : MonoBehaviour
{
  #region Static DATA

  /// <summary>
  /// Layout sizes taken from the current screen, each reduced by a 4-pixel margin, e.g. a
  /// 1000-pixel width gives WidthHalf 496 and WidthNarrow 96.
  /// </summary>
  public static class DebugVector
  {
    public static float WidthHalf
    {
      get { return Screen.width*0.5f - 4; }
    }

    public static float WidthQuarter
    {
      get { return Screen.width*0.25f - 4; }
    }

    public static float WidthFifth
    {
      get { return Screen.width*0.2f - 4; }
    }

    public static float WidthNarrow
    {
      get { return Screen.width*0.1f - 4; }
    }

    public static float WidthButton
    {
      get { return Screen.width*0.4f - 4; }
    }

    public static float Height
    {
      // Screen.height and 18 are both ints, so the division truncates before the margin is taken:
      // 1080 gives 60 - 4 = 56, and 1090 also gives 56.
      get { return Screen.height/18 - 4; }
    }

    public static float HeightNarrow
    {
      // The same integer division at half the row height: 1080 / 36 = 30, minus 4 is 26.
      get { return Screen.height/36 - 4; }
    }
  }

  #endregion

  #region Private variables declaration

  private const string SAVE_FILE_DIR = "/Resources/Gamedata/savedata.json";

  /// <summary>
  /// PlayerPrefs keys for the saved loadouts. Renaming any of them leaves the values already stored
  /// under the old key unread.
  /// </summary>
  private const string PLAYER_DEBUG_LOADOUT_PREF = "hailscreen_player_loadout_pref";
  private const string OPPONENT_DEBUG_LOADOUT_PREF = "hailscreen_opponenet_loadout_pref";

  private const string PLAYER_DEBUG_LOADOUT_LEVEL_PREF = "hailscreen_player_loadout_level_pref";
  private const string OPPONENT_DEBUG_LOADOUT_LEVEL_PREF = "hailscreen_opponenet_loadout_level_pref";

  private const string PLAYER_DEBUG_TOWER_LOADOUT_PREF = "hailscreen_player_tower_loadout_pref";
  private const string OPPONENT_DEBUG_TOWER_LOADOUT_PREF = "hailscreen_opponent_tower_loadout_pref";

  private const string PLAYER_DEBUG_SPECIAL_LOADOUT_PREF = "hailscreen_player_special_loadout_pref";
  private const string OPPONENT_DEBUG_SPECIAL_LOADOUT_PREF = "hailscreen_opponent_special_loadout_pref";

  private const string INITIAL_CARDS_ID = "initial_cards";

  /// <summary>
  /// If true auto connect to server, if false just open the form
  /// and let user config the data.
  /// </summary>
  public static bool AutoConnect = true;

  public static bool SandboxMenu = false;

  /// <summary>
  /// Sub-views of the debug form; _menu holds the current one and ChangeMenu switches it.
  /// </summary>
  public enum ScreenMenus
  {
    LANDING,
    CARD_SELECT,
    MAP_SELECT,
    TOWER_SELECT,
    TIME_SELECT,
    REPLAY_SELECT,
    SPECIAL_SELECT
  }

  /// <summary>
  /// The team selection.
  /// </summary>
  private HailGame.PlayerTags _playerFocus;

  /// <summary>
  /// The selected level.
  /// </summary>
  private string _level = "";

  private bool _gameStarted;

  private ScreenMenus _menu;
  private bool _useSorted;
  private int _cardIndex = 0;
  private int _towerIndex = 0;

  private Vector2 _scroll = new Vector2();

  private List<string> _levelList = new List<string>();
  private List<string> _availableCards = new List<string>();
  private List<CardModel> _allCardsSorted = new List<CardModel>();

  /// <summary>
  /// Choices by slot, where card i pairs with level i, so the paired arrays must keep the same
  /// length: eight for cards, three for towers.
  /// </summary>
  private string[] _selectedPlayerCards = new string[8];
  private string[] _selectedOpponentCards = new string[8];

  private int[] _selectedPlayerCardsLevel = new int[8];
  private int[] _selectedOpponentCardsLevel = new int[8];

  private string[] _selectedPlayerTowers = new string[3];
  private string[] _selectedOpponentTowers = new string[3];

  /// <summary>
  /// One ability per side, passed on as a single-entry list.
  /// </summary>
  private string _selectedPlayerSpecial = string.Empty;
  private string _selectedOpponentSpecial = string.Empty;

  /// <summary>
  /// The regular battle length, in seconds.
  /// </summary>
  private int _regularLength = 180;

  /// <summary>
  /// The escalation time, in seconds.
  /// </summary>
  private int _escalationTime = 60;

  /// <summary>
  /// The escalation multiplier.
  /// </summary>
  private int _escalationMultiplier = 2;

  /// <summary>
  /// The overtime length, in seconds
  /// </summary>
  private int _overtimeLength = 60;

  /// <summary>
  /// Enable to use custom timer.
  /// </summary>
  private bool _overrideTimer;

  private string _matchId = string.Empty;
  private string _tickMin = string.Empty;
  private string _tickMax = string.Empty;
  private string _logAgentId = string.Empty;

  private List<MatchInfo> matches = new List<MatchInfo>();
  private HailMatchSimulator matchSimulator = new HailMatchSimulator();
  private HailMatchTester matchTester = new HailMatchTester();

  /// <summary>
  /// Static, so it is shared by all instances and read through GetModeData.
  /// </summary>
  private static BattleModesData _modeData;

  #endregion

  #region Public methods

  public void OpenDebug()
  {
    // Every registered level except "MainMenu" becomes a choice, and one of them is picked at
    // random as the starting level.
    _levelList = LevelInfoList.Instance.levelInfoList.Keys.ToList().FindAll(obj => obj != "MainMenu");
    _level = "sc_lvl_pirate_merged";
    _level = _levelList[Random.Range(0, _levelList.Count() - 1)];
    // These sorted ids feed the membership checks in ValidateSaveData.
    _availableCards = GamedataManager.Instance.Gamedata.Cards.GetKeys();
    _availableCards.Sort();

    _allCardsSorted = GamedataManager.Instance.Gamedata.Cards.Items.OrderBy(x => x.ID).ToList();

    // Levels start at 1; ReadSaveData below may replace these arrays.
    for (var i = 0; i < 8; i++)
    {
      _selectedPlayerCardsLevel[i] = 1;
      _selectedOpponentCardsLevel[i] = 1;
    }

    _selectedPlayerTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };
    _selectedOpponentTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };

    // A solid-clear black camera, parented to this screen, gives the view a plain background.
    var screenCam = new GameObject( "screen_cam" );
    var camComp = screenCam.AddComponent<Camera>();
    camComp.backgroundColor = Color.black;
    camComp.clearFlags = CameraClearFlags.SolidColor;
    screenCam.transform.SetParent( transform );
    // Order matters: saved values are read first and then checked against _availableCards, which
    // must already be filled above.
    ReadSaveData();
    ValidateSaveData();
  }

  /// <summary>
  /// Static entry point that attaches a fresh HailScreen to a new HailGame object, then chooses
  /// between a reconnect and a normal launch.
  /// </summary>
  public static void Open()
  {
    var go = new GameObject( "HailGame" );
    var screen = go.AddComponent<HailScreen>();

    var connect = AutoConnect;
    // A reconnect is tried only when AutoConnect is set and, if game data is loaded, the
    // battle_reconnect constant is true (default false). Without a GamedataManager, the
    // AutoConnect value alone decides.
    if ( connect && GamedataManager.Instance )
      connect = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant( "battle_reconnect", false );

    if ( !connect )
    {
      LoadIntoFE( screen );
      return;
    }

    // A returned match is rebuilt into mode data marked ForceReconnect and entered after the
    // loading screen fades in. A null match falls back to the normal launch.
    ClientManager.Instance.HailPVPService.SendMatchReconnect( ( error, match ) =>
    {
      if ( match != null )
      {
        var data = HailMode.BuildDataFromResponse( match, true );
        data.HubScreen = Hail.UI.MainHubController.HubScreens.Battle;
        data.ForceReconnect = true;
        LoadingScreenManager.Instance.FadeIn( 12, () =>
        {
          UI.TitleScreenController.FadeOut();
          GameModeManager.Instance.SetMode( GameModeManager.GameModeType.HailMode, data );
        } );
      }
      else
      {
        LoadIntoFE( screen );
      }
    } );
  }

  /// <summary>
  /// Normal launch: menu flow on, with sandbox, PvP and random opponent all off.
  /// </summary>
  private static void LoadIntoFE( HailScreen src )
  {
    src.LoadIntoGame(true);
  }

  public static BattleModesData GetModeData()
  {
    return _modeData;
  }

  /// <summary>
  /// Immediate-mode button that fills the available height, at least 60 pixels tall. It returns
  /// true only in the GUI pass where it was clicked.
  /// </summary>
  public bool DrawButton( string txt )
  {
    return GUILayout.Button( txt , GUILayout.ExpandHeight( true ) , GUILayout.MinHeight( 60 ) );
  }

  #endregion

  #region Helper methods

  /// <summary>
  /// Uses exact string equality per slot, so a null s matches a null entry.
  /// </summary>
  private bool ContainsString( string s, string[] arr )
  {
    for ( int i = 0; i < arr.Length; i++ )
    {
      if ( arr[ i ] == s ) return true;
    }
    return false;

  }

  /// <summary>
  /// Selecting the menu already shown is a no-op.
  /// </summary>
  private void ChangeMenu( ScreenMenus menu )
  {
    if ( menu == _menu )
      return;

    _menu = menu;
  }
  #endregion

  #region DebugSaveData
  /// <summary>
  /// Joins with commas for PlayerPrefs, e.g. {"a","b","c"} gives "a,b,c" and an empty array gives
  /// an empty string. ReadSaveData splits on ',' to reverse it, so ids must not contain commas.
  /// </summary>
  private string ArrayToString(string[] array)
  {
    var result = string.Empty;
    for(int i = 0; i < array.Length; i ++)
    {
      if (i == 0)
        result = array[i];
      else
        result = result + "," + array[i];
    }
    return result;
  }

  /// <summary>
  /// Integer version of the same join: {3,1,2} gives "3,1,2".
  /// </summary>
  private string ArrayToString(int[] array)
  {
    var result = string.Empty;
    for (int i = 0; i < array.Length; i++)
    {
      if (i == 0)
        result = array[i].ToString();
      else
        result = result + "," + array[i];
    }
    return result;
  }

  /// <summary>
  /// Saves every loadout slot under its key. Specials are stored as plain ids because each side has
  /// only one.
  /// </summary>
  private void WriteSaveData()
  {
    PlayerPrefs.SetString(PLAYER_DEBUG_LOADOUT_PREF, ArrayToString(_selectedPlayerCards));
    PlayerPrefs.SetString(OPPONENT_DEBUG_LOADOUT_PREF, ArrayToString(_selectedOpponentCards));

    PlayerPrefs.SetString(PLAYER_DEBUG_LOADOUT_LEVEL_PREF, ArrayToString(_selectedPlayerCardsLevel));
    PlayerPrefs.SetString(OPPONENT_DEBUG_LOADOUT_LEVEL_PREF, ArrayToString(_selectedOpponentCardsLevel));

    PlayerPrefs.SetString(PLAYER_DEBUG_TOWER_LOADOUT_PREF, ArrayToString(_selectedPlayerTowers));
    PlayerPrefs.SetString(OPPONENT_DEBUG_TOWER_LOADOUT_PREF, ArrayToString(_selectedOpponentTowers));

    PlayerPrefs.SetString(PLAYER_DEBUG_SPECIAL_LOADOUT_PREF, _selectedPlayerSpecial);
    PlayerPrefs.SetString(OPPONENT_DEBUG_SPECIAL_LOADOUT_PREF, _selectedOpponentSpecial);
  }

  /// <summary>
  /// Check if the data configure is supported by the gamedata
  /// </summary>
  private void ValidateSaveData()
  {
    // One flag per array, set at the first slot that is empty or not a known card id. Tower slots
    // must also contain "tower".
    var needReloadCardData = false;
    var needReloadTowerData = false;
    var needReloadOppCardData = false;
    var needReloadOppTowerData = false;

    for (int i = 0; i < _selectedPlayerCards.Length; i++)
    {
      if (string.IsNullOrEmpty(_selectedPlayerCards[ i ]) || !_availableCards.Contains(_selectedPlayerCards[ i ]))
      {
        needReloadCardData = true;
        break;
      }
    }

    for ( int i = 0; i < _selectedPlayerTowers.Length; i++ )
    {
      if (string.IsNullOrEmpty(_selectedPlayerTowers[i]) || !_availableCards.Contains(_selectedPlayerTowers[i]) || !_selectedPlayerTowers[i].Contains("tower"))
      {
        needReloadTowerData = true;
        break;
      }
    }

    for ( int i = 0; i < _selectedOpponentCards.Length; i++ )
    {
      if (string.IsNullOrEmpty(_selectedOpponentCards[i]) || !_availableCards.Contains(_selectedOpponentCards[i]))
      {
        needReloadOppCardData = true;
        break;
      }
    }

    for ( int i = 0; i < _selectedOpponentTowers.Length; i++ )
    {
      if (string.IsNullOrEmpty(_selectedOpponentTowers[i]) || !_availableCards.Contains(_selectedOpponentTowers[i]) || !_selectedOpponentTowers[i].Contains("tower"))
      {
        needReloadOppTowerData = true;
        break;
      }
    }

    // A wrong length also forces a reset: a saved "a,b" of two known cards passes the loop but
    // still reverts to the default loadout. Levels revert to 1 along with their cards.
    if (needReloadCardData || _selectedPlayerCards.Length != 8)
    {
      _selectedPlayerCards = LoadGameDataDefault();
      _selectedPlayerCardsLevel = new int[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    if (needReloadOppCardData || _selectedOpponentCards.Length != 8)
    {
      _selectedOpponentCards = LoadGameDataDefault();
      _selectedOpponentCardsLevel = new int[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    // Towers fall back to one king tower and two arena towers.
    if (needReloadTowerData || _selectedPlayerTowers.Length != 3)
    {
      _selectedPlayerTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };
    }

    if (needReloadOppTowerData || _selectedOpponentTowers.Length != 3)
    {
      _selectedOpponentTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };
    }
  }

  private string[] LoadGameDataDefault()
  {
    // The default loadout is the debug_default_loadout constant split on commas; its length is
    // taken as is.
    return GamedataManager.Instance.Gamedata.Constants.GetConstantByID("debug_default_loadout").Split( ',' );
  }

  private void ReadSaveData()
  {
    // Each choice comes from its key when present, else from the same defaults OpenDebug uses.
    // ValidateSaveData runs afterward to catch stale ids.
    if (PlayerPrefs.HasKey(PLAYER_DEBUG_LOADOUT_PREF))
    {
      _selectedPlayerCards = PlayerPrefs.GetString(PLAYER_DEBUG_LOADOUT_PREF).Split(',');
    }
    else
    {
      _selectedPlayerCards = LoadGameDataDefault();
    }

    if(PlayerPrefs.HasKey(OPPONENT_DEBUG_LOADOUT_PREF))
    {
      _selectedOpponentCards = PlayerPrefs.GetString(OPPONENT_DEBUG_LOADOUT_PREF).Split(',');
    }
    else
    {
      _selectedOpponentCards = LoadGameDataDefault();
    }

    if (PlayerPrefs.HasKey(PLAYER_DEBUG_LOADOUT_LEVEL_PREF))
    {
      // Slots start at 0 and TryParse writes 0 on failure, so a stored "3,x,2" gives
      // {3,0,2,0,0,0,0,0}. The initial 1 in value is always overwritten.
      _selectedPlayerCardsLevel = new int[8];
      var values = PlayerPrefs.GetString(PLAYER_DEBUG_LOADOUT_LEVEL_PREF).Split(',');
      for(int i = 0; i < values.Length; i++)
      {
        var value = 1;
        if (int.TryParse(values[i], out value))
        {
          _selectedPlayerCardsLevel[i] = value;
        }
      }
    }
    else
    {
      _selectedPlayerCardsLevel = new int[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    if (PlayerPrefs.HasKey(OPPONENT_DEBUG_LOADOUT_LEVEL_PREF))
    {
      _selectedOpponentCardsLevel = new int[8];
      var values = PlayerPrefs.GetString(OPPONENT_DEBUG_LOADOUT_LEVEL_PREF).Split(',');
      for (int i = 0; i < values.Length; i++)
      {
        var value = 1;
        if (int.TryParse(values[i], out value))
        {
          _selectedOpponentCardsLevel[i] = value;
        }
      }
    }
    else
    {
      _selectedOpponentCardsLevel = new int[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    if( PlayerPrefs.HasKey(PLAYER_DEBUG_TOWER_LOADOUT_PREF))
    {
      _selectedPlayerTowers = PlayerPrefs.GetString(PLAYER_DEBUG_TOWER_LOADOUT_PREF).Split(',');
    }
    else
    {
      _selectedPlayerTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };
    }

    if (PlayerPrefs.HasKey(OPPONENT_DEBUG_TOWER_LOADOUT_PREF))
    {
      _selectedOpponentTowers = PlayerPrefs.GetString(OPPONENT_DEBUG_TOWER_LOADOUT_PREF).Split(',');
    }
    else
    {
      _selectedOpponentTowers = new string[] { "card_tower_king", "card_tower_arena", "card_tower_arena" };
    }

    if (PlayerPrefs.HasKey(PLAYER_DEBUG_SPECIAL_LOADOUT_PREF))
    {
      _selectedPlayerSpecial = PlayerPrefs.GetString(PLAYER_DEBUG_SPECIAL_LOADOUT_PREF);
    }
    else
    {
      // Without a saved special, each side defaults to card_tidalwave.
      _selectedPlayerSpecial = "card_tidalwave";
    }

    if(PlayerPrefs.HasKey(OPPONENT_DEBUG_SPECIAL_LOADOUT_PREF))
    {
      _selectedOpponentSpecial = PlayerPrefs.GetString(OPPONENT_DEBUG_SPECIAL_LOADOUT_PREF);
    }
    else
    {
      _selectedOpponentSpecial = "card_tidalwave";
    }
  }
  #endregion

  #region Debug UI

  public void LoadIntoGame(
    bool menuFlow = false,
    bool sandbox = false,
    bool pvp = false,
    bool random = false)
  {
    //write debugging save data
    WriteSaveData();

    // Set before any server call, so it stays true even when a match request below returns
    // nothing.
    _gameStarted = true;
    // Create game settings.
    var data = new HailMode.HailData();
    // PvP launches start as PVP but become PVE when the server answers with an async match.
    data.GameType = pvp ? HailGame.GameTypes.PVP : HailGame.GameTypes.PVE;

    data.LevelID = _level;

    data.Player.Cards = new List<UserCard>();
    data.Opponent.Cards = new List<UserCard>();

    // At most eight cards per side go in, each id paired with the level in the same slot.
    for (int i = 0; i < _selectedPlayerCards.Length; i++)
    {
      if (i >= 8)
        break;

      data.Player.Cards.Add(new UserCard
      {
        ID = _selectedPlayerCards[i],
        Level = _selectedPlayerCardsLevel[i]
      });
    }

    // A random opponent takes a whole PvP deck from game data with every card at level 1, in place
    // of the saved opponent loadout.
    if (random)
    {
      var count = GamedataManager.Instance.Gamedata.PvpDecksData.Items.Count();
      var deck = GamedataManager.Instance.Gamedata.PvpDecksData.Items[Random.Range(0, count - 1)];

      for (int i = 0; i < deck.Cards.Count; i ++)
      {
        data.Opponent.Cards.Add(new UserCard
        {
          ID = deck.Cards[i],
          Level = 1
        });
      }
    }
    else
    {
      for (int i = 0; i < _selectedOpponentCards.Length; i++)
      {
        if (i >= 8)
          break;

        data.Opponent.Cards.Add(new UserCard
        {
          ID = _selectedOpponentCards[i],
          Level = _selectedOpponentCardsLevel[i]
        });
      }
    }

    // Towers and abilities always go in at level 1.
    for (int i = 0; i < _selectedPlayerTowers.Length; i++)
    {
      data.Player.Towers.Add(new UserCard
      {
        ID = _selectedPlayerTowers[i],
        Level = 1
      });
    }

    for (int i = 0; i < _selectedOpponentTowers.Length; i++)
    {
      data.Opponent.Towers.Add(new UserCard
      {
        ID = _selectedOpponentTowers[i],
        Level = 1
      });
    }

    data.Player.Abilities = new List<UserCard>();
    data.Player.Abilities.Add(new UserCard { ID = _selectedPlayerSpecial, Level = 1 });

    data.Opponent.Abilities = new List<UserCard>();
    data.Opponent.Abilities.Add(new UserCard { ID = _selectedOpponentSpecial, Level = 1 });
    data.SandboxMode = sandbox;

    // Deferred so the PvP path can fill MatchId first. It picks the target mode from the flags
    // captured here.
    System.Action onReady = () =>
    {
      if ( menuFlow )
      {
        //flag for connecting
        Setup.menuFlow = true;

        //check if FTE
        if (BELNEZA.FTE.FtueManager.CheckAndStartSequence("fte_battle_01", false))
        {
          // When the fte_battle_01 sequence starts, a server match replaces the debug settings.
          // Player and opponent come from the response, and the player's lists are then swapped
          // for the equipped cards, towers and abilities. The level comes from the player's league
          // and the battle mode from FTE battle record 1.
          ClientManager.Instance.HailPVPService.SendMatchRequest((BELNEZA.Client.ResponseError err, HailMatchFoundResponse res) =>
          {
            // Without a response no mode is entered, and the launch stops here.
            if (res == null)
            {
              Debug.LogWarning("Match request returned no response: " + err);
              return;
            }

            data.GameType = HailGame.GameTypes.PVE;
            data.MatchId = res.match_id;
            data.Player = res.pc;
            data.Opponent = res.opponent;

            //load actual deck data
            data.Opponent.Cards = res.opponent.Cards;
            data.Opponent.Towers = res.opponent.Towers;
            data.Opponent.Abilities = res.opponent.Abilities;

            data.Player.Cards = CardManager.Instance.GetEquippedCards();
            data.Player.Towers = CardManager.Instance.GetEquippedTowers();
            data.Player.Abilities = CardManager.Instance.GetEquippedAbilities();

            data.LevelID = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetPlayerLeague().LevelId;

            //update FTE data
            var fteData = GamedataManager.Instance.Gamedata.FTEBattles.FindByPK(1);
            data.BattleMode = fteData.GameMode;

            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, data);

          }, CardManager.Instance.GetEquippedTowers(), CardManager.Instance.GetEquippedAbilities(), CardManager.Instance.GetEquippedCards());
        }
        else
        {
          //start up SP
          HailMenuMode.start = Time.realtimeSinceStartup;
          // Otherwise the menu mode starts with the debug data and LoggingIn set; the start time
          // is recorded just before.
          var cfg = new HailMenuMode.Config { HailData = data, LoggingIn = true };
          GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMenuMode, cfg);
        }
      }
      else
      {
        // Outside the menu flow, the debug settings are used unchanged.
        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, data);
      }
    };

    if (pvp)
    {
      // The request sends the equipped towers, abilities and cards, not the debug choices held in
      // data.
      ClientManager.Instance.HailPVPService.SendMatchRequest((err, response) =>
      {
        // A null response logs and returns without calling onReady, so no mode change happens.
        if (response == null)
        {
          Debug.LogWarning("Match request returned no response: " + err);
          return;
        }

        if (response.IsAsync)
        {
          data.GameType = HailGame.GameTypes.PVE;
        }

        data.MatchId = response.match_id;
        onReady.Invoke();
      } , CardManager.Instance.GetEquippedTowers(), CardManager.Instance.GetEquippedAbilities(), CardManager.Instance.GetEquippedCards());
    }
    else
    {
      onReady.Invoke();
    }
  }

  private void ChangeTeam( HailGame.PlayerTags team )
  {
    _playerFocus = team;
  }
  #endregion
}
