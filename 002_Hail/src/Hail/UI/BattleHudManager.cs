/*
 * Registers with EventManager in Awake, then waits in Start until the running game, its data and
 * the player's loadout exist, and opens the HUD prefab for the game type. Mana updates that arrive
 * before the HUD exists are kept and replayed once it opens; other events are dropped until then.
 * At battle end it closes the emote layer, plays the outro and opens the results screen. That
 * screen's continue button changes the game mode. Other battle code reads Instance, the controller
 * and the IntroFinished and BattleEnded flags.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Owns the battle HUD of the running match: opens the HUD for the game type (live, replay,
	/// spectate) with its emote layer, passes the battle's HUD events on to it, shows the results
	/// at the end and returns to the menu when the player continues from them.
	/// </summary>
	public class BattleHudManager : MonoBehaviour
	{
		public const string HUD_PATH = "Hail/1.0_Battle/BattleHud";
		public const string HUD_REPLAY_PATH = "Hail/1.0_Battle/BattleHud_Replay";
		public const string HUD_SPECTATE_PATH = "Hail/1.0_Battle/BattleHud_Spectate";

		public static BattleHudManager Instance { get; private set; }

		public BattleHudController BattleHudController { get; private set; }
		public bool IntroFinished { get; private set; }
		public bool BattleEnded { get; private set; }

		private GameObject _emoteLayer;
		private BattleHudLoadoutController _loadout;
		private BattleHudManaBarController _manaBar;
		/// <summary>Mana posted by the players' mana controllers before the HUD opened, handed to it when it does.</summary>
		private readonly List<BattleHudEvent> _manaBeforeHud = new List<BattleHudEvent>();

		void Awake()
		{
			Instance = this;
			// Registered in Awake, before Start opens the HUD, so early mana events reach
			// OnBattleHudEvent and are buffered.
			EventManager.Instance.RegisterListener<BattleHudEvent>(OnBattleHudEvent);
			EventManager.Instance.RegisterListener<HailGameEvent>(OnHailGameEvent);
		}

		void OnDestroy()
		{
			// Clears Instance only while it still points here, so another manager that has since
			// set it keeps it.
			if (Instance == this)
				Instance = null;
			// Unregistering is skipped when EventManager.Instance is null.
			if (EventManager.Instance != null)
			{
				EventManager.Instance.UnRegisterListener<BattleHudEvent>(OnBattleHudEvent);
				EventManager.Instance.UnRegisterListener<HailGameEvent>(OnHailGameEvent);
			}
		}

		/// <summary>Opens the HUD once the battle's players exist.</summary>
		IEnumerator Start()
		{
			// Checked once per frame; the coroutine waits as long as any of these is missing.
			while (HailGame.Instance == null || HailGame.Instance.GameData == null || HailGame.Instance.Player == null || HailGame.Instance.Player.Loadout == null)
				yield return null;
			HailGame game = HailGame.Instance;
			BattleModesData mode = game.BattleModeData;
			// Without battle mode data the HUD starts at 0 mana with a fill time of 1. Otherwise
			// ManaInterval is divided by 30, so 60 gives 2.
			OpenBattleHud(game.GameType, new BattleHudController.Setup {
				StartMana = mode != null ? mode.InitialMana : 0,
				MaxMana = BattleHudManaBarController.MAX_MANA,
				ManaFillTime = mode != null ? mode.ManaInterval / 30f : 1f,
				LoadoutTraySize = game.Player.Loadout.Tray.Length,
				PlayerInfo = UserInfo(game.GameData.Player),
				OpponentInfo = UserInfo(game.GameData.Opponent),
				PlayerAbilityCard = game.Player.Loadout.SpecialCard,
				OpponentAbilityCard = game.Opponent != null && game.Opponent.Loadout != null ? game.Opponent.Loadout.SpecialCard : null,
			});
		}

		static UserInfoController.Config UserInfo(HailPlayerInfo p)
		{
			// A missing player gives an empty config.
			return p == null ? new UserInfoController.Config() : new UserInfoController.Config { Nickname = p.Nickname, GuildName = p.GuildName, GuildIcon = p.GuildIcon, Trophies = p.Trophies };
		}

		public void OpenBattleHud(HailGame.GameTypes gameType, BattleHudController.Setup setup)
		{
			// Any type other than REPLAY and SPECTATE uses the live HUD.
			string path = gameType == HailGame.GameTypes.REPLAY ? HUD_REPLAY_PATH : gameType == HailGame.GameTypes.SPECTATE ? HUD_SPECTATE_PATH : HUD_PATH;
			BattleHudController = WindowsManager.Open<BattleHudController>(path, UILayer.BATTLE);
			// If the window fails to open, nothing else is set up, IntroFinished stays false and
			// mana events keep being buffered.
			if (BattleHudController == null)
				return;
			BattleHudController.Init(setup);
			// Only PVP and PVE games get the local player's tray and mana bar.
			if (gameType == HailGame.GameTypes.PVP || gameType == HailGame.GameTypes.PVE)
				InitPlayerControls(setup);
			// Replayed after Init and the player controls, so the bar exists to take them. The
			// buffer then empties.
			foreach (BattleHudEvent mana in _manaBeforeHud)
				OnBattleHudEvent(mana);
			_manaBeforeHud.Clear();
			_emoteLayer = UIPrefabsManager.Load(BattleHudController.GetEmoteLayerPath(), false, true);
			if (_emoteLayer != null)
				WindowsManager.AddToCanvas(_emoteLayer, UILayer.OVERLAY);
			BattleHudController.PlayHudAnimation(BattleHudController.HUDAnimation.IntroSequence);
			// Set as soon as the intro starts.
			IntroFinished = true;
		}

		/// <summary>The local player's card tray, its placement on the field and its mana bar.</summary>
		void InitPlayerControls(BattleHudController.Setup setup)
		{
			_loadout = BattleHudController.GetComponentInChildren<BattleHudLoadoutController>(true);
			_manaBar = BattleHudController.GetComponentInChildren<BattleHudManaBarController>(true);
			if (_loadout != null)
				_loadout.Init(HailGame.PlayerTags.PLAYER, BattleHudController.GetComponentInChildren<BattleHudSpawnController>(true), setup.LoadoutTraySize, null, null);
			if (_manaBar != null)
				_manaBar.Init(HailGame.PlayerTags.PLAYER, setup.StartMana, setup.MaxMana, setup.ManaFillTime, () => { if (_loadout != null) _loadout.OnManaUpdate(_manaBar.currentMana); });
		}

		void OnBattleHudEvent(BattleHudEvent e)
		{
			// This does not return. The next check then drops the event, because the HUD is
			// missing.
			if (BattleHudController == null && e.EventType == BattleHudEvent.EventTypes.MANA_UPDATE)
				_manaBeforeHud.Add(e);
			// The HUD is closed when the match ends; the end's results come after that.
			if (BattleHudController == null && e.EventType != BattleHudEvent.EventTypes.BATTLE_END)
				return;
			switch (e.EventType)
			{
				case BattleHudEvent.EventTypes.MANA_UPDATE:
					BattleHudController.UpdateMana(e.Config as BattleHudManaBarController.UpdateConfig);
					if (_manaBar != null)
						_manaBar.UpdateManaBar(e.Config as BattleHudManaBarController.UpdateConfig);
					break;
				case BattleHudEvent.EventTypes.QUEUE_NEXT_CARD:
					// Every side's next card goes to the HUD queue; only the local player's card
					// also goes to the tray.
					HailGame.CardCooldownConfig next = (HailGame.CardCooldownConfig)e.Config;
					CardData nextCard = HailGame.Instance.Player.Loadout.GetCardById(next.CardId);
					BattleHudController.AddNextCardToLoadoutQueue(next.Owner, nextCard, next.Cooldown);
					if (_loadout != null && next.Owner == HailGame.PlayerTags.PLAYER)
					{
						_loadout.OnLoadoutUpdate();
						_loadout.AddNextCardToQueue(nextCard, next.Cooldown);
					}
					break;
				case BattleHudEvent.EventTypes.UPDATE_SPECIAL:
					HailGame.AbilityCooldownDecreaseConfig special = (HailGame.AbilityCooldownDecreaseConfig)e.Config;
					BattleHudController.DecreaseAbilityTimer(special.Player, special.TicksDecreased);
					break;
				case BattleHudEvent.EventTypes.BATTLE_END:
					// Runs even with the HUD closed, so the results still open after
					// CloseBattleHud.
					BattleEnded = true;
					CloseEmoteLayer();
					if (BattleHudController != null)
						BattleHudController.PlayHudAnimation(BattleHudController.HUDAnimation.OutroSequence);
					// A config that is not a PVPMatchCompleteResponse gives null, and the results
					// then show zero trophies and no drops.
					OpenPostBattleScreen(e.Config as PVPMatchCompleteResponse);
					break;
			}
		}

		/// <summary>A side took a tower (the event's source is its player): its crowns on the HUD, under its name without the code.</summary>
		void OnHailGameEvent(HailGameEvent e)
		{
			HailPlayer player = e.Source as HailPlayer;
			if (BattleHudController == null || e.EventType != HailGameEvent.EventTypes.SCORE || player == null)
				return;
			// Any owner other than PLAYER reads the opponent's info.
			HailPlayerInfo info = player.Owner == HailGame.PlayerTags.PLAYER ? HailGame.Instance.GameData.Player : HailGame.Instance.GameData.Opponent;
			BattleHudController.OnPlayerScored(player.Owner, (int)player.Score, info != null ? BELNEZA.Client.Model.User.GetDisplayName(info.Nickname) : null);
		}

		/// <summary>The results of the ended match, with the server's trophies and drops when it answered.</summary>
		void OpenPostBattleScreen(PVPMatchCompleteResponse response)
		{
			HailGame game = HailGame.Instance;
			// Nothing is shown when no game is running or the window fails to open.
			PostBattleScreenController screen = game != null ? WindowsManager.Open<PostBattleScreenController>(Constants.POST_BATTLE_SCREEN_PREFAB, UILayer.SCREEN) : null;
			if (screen == null)
				return;
			// Missing player info is replaced by an empty HailPlayerInfo, so names and guilds read
			// as its defaults.
			HailPlayerInfo player = game.GameData.Player ?? new HailPlayerInfo(), opponent = game.GameData.Opponent ?? new HailPlayerInfo();
			screen.Init(new PostBattleScreenController.BattleResults {
				PlayerName = player.Nickname, PlayerGuildName = player.GuildName, PlayerGuildIcon = player.GuildIcon, PlayerScore = (int)game.Player.Score,
				OpponentName = opponent.Nickname, OpponentGuildName = opponent.GuildName, OpponentGuildIcon = opponent.GuildIcon, OpponentScore = game.Opponent != null ? (int)game.Opponent.Score : 0,
				TrophyDelta = response != null ? response.TrophyDelta : 0,
				Drops = response != null && response.Drops != null ? response.Drops : new System.Collections.Generic.List<IConsumable>(),
				GameResult = game.GameResult,
				asyncMatch = game.GameData.IsAsync,
				oneTimeMatch = game.GameData.OneTimeMatch,
			}, game.GameType, OnClickContinue);
		}

		public HealthBarBaseController AddHealthBar(HailActor actor, int maxHp, int maxShield, HailGame.PlayerTags owner)
		{
			// Null while no HUD is open, so callers must allow for having no health bar.
			return BattleHudController != null ? BattleHudController.AddHealthBar(actor, maxHp, maxShield, owner) : null;
		}

		public void IncreaseDropZone(bool left)
		{
			if (BattleHudController != null)
				BattleHudController.IncreaseDropZone(left);
		}

		public void UpdateSpectators(int count)
		{
			if (BattleHudController != null)
				BattleHudController.UpdateSpectators(count);
		}

		public void CloseEmoteLayer()
		{
			if (_emoteLayer != null)
				Destroy(_emoteLayer);
			// Reset even when already null, so repeated calls are harmless.
			_emoteLayer = null;
		}

		public void CloseBattleHud()
		{
			CloseEmoteLayer();
			if (BattleHudController != null)
			{
				BattleHudController.CleanUp();
				BattleHudController.Close();
			}
			// After this, HUD events other than BATTLE_END are dropped and mana events are
			// buffered again.
			BattleHudController = null;
			IntroFinished = false;
		}

		/// <summary>The player leaves the finished battle for the menu.</summary>
		public void OnClickContinue()
		{
			if (HailGame.Instance != null)
				HailGame.Instance.ChangeGameMode();
		}
	}
}
