/*
 * Two classes share this file. HailMatchTester runs headless AI battle simulations as Unity
 * coroutines: each Begin method sets a game data provider and starts one test, which for each
 * troop card builds a fresh AISystem, queues towers and agents, and steps Tick then LateTick until
 * an end condition, yielding now and then so frames keep rendering. It also registers as the AI
 * event listener to collect spawned agents' registers per team. HailMenuMode is the menu hub game
 * mode: it preloads UI assets, loads the main menu scene, opens the global HUD, refreshes season
 * data, handles fades, and switches into the match mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UI;
using BELNEZA.Client;
using BELNEZA.FTE;
using Hail.UI;
using BELNEZA;
using BELNEZA.Events;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using System.Linq;
using BELNEZA.Simulation;


/// <summary>
/// Runs simulated matches for every troop card; an instance must be started through one of the
/// Begin methods, because they set the data provider the tests pass to each new AISystem.
/// </summary>
public class HailMatchTester : IAIEventListener 
{
		/// <summary>
		/// Registers of team 0 agents, filled by OnAIEvent on spawn and kept sorted by AgentIndex
		/// so position i pairs with position i in team1Regs.
		/// </summary>
		List<AIRegisters> team0Regs = new List<AIRegisters>();
		List<AIRegisters> team1Regs = new List<AIRegisters>();
		IGameDataProvider				_GamedataProvider;
		/// <summary>
		/// The AISystem of the simulation in progress; it is replaced for every card or card pair,
		/// and CreateTowers queues its commands on it.
		/// </summary>
		AISystem						aiSys;

		public HailMatchTester()
		{
		}

		/// <summary>
		/// The caller's MonoBehaviour hosts the coroutine, so the test stops if that object is
		/// disabled or destroyed.
		/// </summary>
		public void BeginMatchTests(MonoBehaviour mono)
		{
				_GamedataProvider = new AISystemClientGameDataProvider();
				mono.StartCoroutine(TestMirroredSpawns());
		}
		public void BeginUndefendedTests(MonoBehaviour mono)
		{
				_GamedataProvider = new AISystemClientGameDataProvider();
				mono.StartCoroutine(TestUndefendedTowers());
		}

		public void BeginMatrixTests(MonoBehaviour mono)
		{
				_GamedataProvider = new AISystemClientGameDataProvider();
				mono.StartCoroutine(TestUnitMatrix());
		}

		/// <summary>
		/// Snaps the requested cell to the grid and converts team to slot before building the
		/// config, so origin and layout use the same corrected point. Tick is one past the current
		/// total, so the agents are created from the next tick on.
		/// </summary>
		void CreateAgent(int team, int x, int y, CardModel cardModel, CardData cardData)
		{
				IntVector2 uncorrected = new IntVector2(x, y);
				IntVector2 corrected = AIWorld.SnapToGrid(uncorrected);
				int slot = AISystem.TeamToSlot(team);

				AIAgentFactory.Config config = new AIAgentFactory.Config
				{
						Tick = AISystem.Instance.TotalTicks + 1,
						Slot = slot,
						AgentDatas = cardData.GetAgentDatas(),
						Origin = corrected,
						Layouts = AISystem.Instance.GetLayout(cardModel.Layout, corrected.X, corrected.Y, slot),
						ShowTimer = false,
						Spawned = false,
						SpawnInterval = (int) cardModel.SpawnInterval,
						ActInterval = (int) cardModel.ActInterval,
				};

				// Reads the layout and tick from AISystem.Instance rather than aiSys, so the new
				// system must be the one Instance refers to when this runs.
				AIAgentFactory.CreateAgentsAndCommand(config, AISystem.Instance);
		}

		/// <summary>
		/// Queues three towers for each of teams 0 and 1: one king tower and two arena towers,
		/// given the numbers 4, 2 and 1. Level defaults to 1; the unit tests pass 9.
		/// </summary>
		void CreateTowers(int level = 1)
		{
				List<string> towerIDs = new List<string>()
				{
						"card_tower_king",
						"card_tower_arena",
						"card_tower_arena"
				};

				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(0, towerIDs[0], level, 4, aiSys));
				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(0, towerIDs[1], level, 2, aiSys));
				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(0, towerIDs[2], level, 1, aiSys));

				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(1, towerIDs[0], level, 4, aiSys));
				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(1, towerIDs[1], level, 2, aiSys));
				aiSys.AddAISystemCommand(new CreateTowerAISystemCommand(1, towerIDs[2], level, 1, aiSys));
		}

		/// <summary>
		/// Spawns the same troop for both teams and checks that their first five registers stay
		/// equal; the first mismatch ends the whole coroutine, so any cards after it go untested.
		/// </summary>
		IEnumerator TestMirroredSpawns()
		{
				List<CardModel> cardModels = GamedataManager.Instance.Gamedata.Cards.Items;
				CardModel cardModel = null;
				CardData cardData = null;

				for (int cardIndex = 0; cardIndex < cardModels.Count; cardIndex++)
				{
						// Only troops with an AvailableDate of 0 are tested here;
						// TestUndefendedTowers takes every troop.
						if (cardModels[cardIndex].CardType == GameplayCommon.CardTypes.TROOP && cardModels[cardIndex].AvailableDate == 0)
						{
								cardModel = cardModels[cardIndex];
								cardData = new CardData(cardModel, 1);

								aiSys = new AISystem(_GamedataProvider, false, false, string.Empty, false);
								aiSys.LocalPriority = 0;
								AIEventManager.Instance.RegisterForAllEvents(this);
								// Both lists are emptied for each card, so the sync check only
								// compares agents spawned in this card's match.
								team0Regs.Clear();
								team1Regs.Clear();

								//Spawn Towers
								CreateTowers();

								int stage = 0;
								while(!aiSys.MatchOver)
								{
										// Runs only on every hundredth tick: at tick 100 the
										// agents are spawned. On later hundreds, the loop stops
										// once three seconds have passed and either team has three
										// or fewer registers, the count of towers each team starts
										// with.
										if (aiSys.TotalTicks > 0 && aiSys.TotalTicks % 100 == 0){
												if (stage == 0) {
														CreateAgent(0, 3, 12, cardModel, cardData);
														CreateAgent(1, 14, 19, cardModel, cardData);
														stage = 1;
												}
												else if(stage == 1
														&& aiSys.TotalTicks > AISystem.Instance.SecondsToTicks(3)
														&& (aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(0)).Count <= 3 || aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(1)).Count <= 3)) 
												{
														break;
												}
												// Yields one frame per hundred ticks, so a match
												// spreads over frames instead of blocking one.
												yield return null;
										}

										// Sync Check
										bool dsync = false;
										// Starts comparing once team 0 has at least five spawned
										// registers, pairing team0Regs[i] with team1Regs[i] for i
										// from 0 to 4.
										if (team0Regs.Count > 4)
										{
											  for (int i=0; i<5; ++i)
												{
														if (!CompareRegisters(team0Regs[i], team1Regs[i]))
														{
																dsync = true;
														}
												}
										}
										if (dsync)
										{
												yield break;
										}

										// Tick advances the simulation and LateTick follows it.
										// Both run once per loop pass, after the stop and sync
										// checks.
										aiSys.Tick();
										aiSys.LateTick();
								}

								foreach (KeyValuePair<string, AIAgent> agent in aiSys.Agents) {
										AIRegisters reg = agent.Value.Registers;
										if (reg.Objective > 0) {
										}

								}

								// Unregisters before the next card registers again, so one
								// listener entry exists per match.
								AIEventManager.Instance.UnRegisterForAllEvents(this);
						}
				}
		}

		/// <summary>
		/// Sends one team 0 troop at level-9 towers for each troop card and builds one CSV row per
		/// card: card ID, cost, the health of an arena tower and the health of the king tower, read
		/// from slot 1's objective agents after the match.
		/// </summary>
		IEnumerator TestUndefendedTowers()
		{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				BattleModesData BattleModeData = GamedataManager.Instance.Gamedata.BattleModes.FindByPK(DataBattleMode.TOURNAMENT);
				List<CardModel> cardModels = GamedataManager.Instance.Gamedata.Cards.Items;
				CardModel cardModel = null;
				CardData cardData = null;

				for (int cardIndex = 0; cardIndex < cardModels.Count; cardIndex++)
				{
						if (cardModels[cardIndex].CardType == GameplayCommon.CardTypes.TROOP)
						{
								cardModel = cardModels[cardIndex];
								// Uses the highest card level the tournament battle mode allows
								// for this card's rarity, indexed by the rarity's integer value.
								cardData = new CardData(cardModel, BattleModeData.CardLevelMax[(int)cardModel.Rarity]);

								aiSys = new AISystem(_GamedataProvider, false, false, string.Empty, false);
								aiSys.LocalPriority = 0;
								AIEventManager.Instance.RegisterForAllEvents(this);

								//Spawn Towers
								CreateTowers(9);

								//Spawn agent in first half
								CreateAgent(0, 3, 12, cardModel, cardData);

								while (!aiSys.MatchOver)
								{
										if (aiSys.TotalTicks > 0 && aiSys.TotalTicks % 100 == 0)
										{
												yield return null;
										}
										// Stops when three seconds have passed and both teams are
										// down to three or fewer registers. This check runs every
										// tick, not only on hundreds.
										if (aiSys.TotalTicks > AISystem.Instance.SecondsToTicks(3)
												&& aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(0)).Count <= 3 && aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(1)).Count <= 3) 
										{
												break;
										}
										aiSys.Tick();
										aiSys.LateTick();
								}

								int towerHealth = 0;
								int kingHealth = 0;
								foreach (KeyValuePair<string, AIAgent> agent in aiSys.Agents) {
										AIRegisters reg = agent.Value.Registers;
										// Only slot 1's objective agents are read: Objective 4
										// gives kingHealth and Objective 1 gives towerHealth. If
										// several agents match, the last one seen wins, and a
										// value stays 0 when none match.
										if (reg.Objective > 0 && reg.Slot == 1) {
												if(reg.Objective == 4)
												{
														kingHealth = reg.Health;
												}
												else if(reg.Objective == 1)
												{
														towerHealth = reg.Health;
												}
										}
								}

								// A row looks like ID,Cost,towerHealth,kingHealth; a cost of 3
								// with an arena tower left at 1200 and the king at 2400 gives
								// "ID,3,1200,2400".
								sb.Append(cardModels[cardIndex].ID).Append(",");
								sb.Append((int)cardModels[cardIndex].Cost).Append(",");
								sb.Append(towerHealth).Append(",");
								sb.Append(kingHealth);
								sb.AppendLine();

								AIEventManager.Instance.UnRegisterForAllEvents(this);
						}
				}

				yield return null;
		}

		/// <summary>
		/// Builds a CSV grid of every troop against every troop, itself included: rows are the slot
		/// 0 troop and columns the slot 1 troop, both at the tournament's maximum level for their
		/// rarity.
		/// </summary>
		IEnumerator TestUnitMatrix()
		{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				BattleModesData BattleModeData = GamedataManager.Instance.Gamedata.BattleModes.FindByPK(DataBattleMode.TOURNAMENT);
				// Sorts by rarity, then by cost, so the header row and every data row list troops
				// in the same order.
				List<CardModel> cardModels = GamedataManager.Instance.Gamedata.Cards.Items.OrderBy((CardModel c) => { return c.Rarity; }).ThenBy((CardModel c) => { return c.Cost; }).ToList();

				// "CHAOS," fills the top-left cell so the column names line up over the result
				// cells.
				sb.Append("CHAOS,");
				for (int indy = 0; indy < cardModels.Count; indy++)
				{
						if (cardModels[indy].CardType == GameplayCommon.CardTypes.TROOP)
						{
								sb.Append(cardModels[indy].GetLocalizedName()).Append(",");
						}
				}
				sb.AppendLine();

				for (int cardXIndex = 0; cardXIndex < cardModels.Count; cardXIndex++)
				{
						if (cardModels[cardXIndex].CardType == GameplayCommon.CardTypes.TROOP)
						{
								CardModel cardXModel = cardModels[cardXIndex];
								CardData cardXData = new CardData(cardXModel, BattleModeData.CardLevelMax[(int)cardXModel.Rarity]);

								sb.Append(cardModels[cardXIndex].GetLocalizedName()).Append(",");

								for (int cardYIndex = 0; cardYIndex < cardModels.Count; cardYIndex++)
								{
										if(cardModels[cardYIndex].CardType == GameplayCommon.CardTypes.TROOP)
										{
												CardModel cardYModel = cardModels[cardYIndex];
												CardData cardYData = new CardData(cardYModel, BattleModeData.CardLevelMax[(int)cardYModel.Rarity]);

												aiSys = new AISystem(_GamedataProvider, false, false, string.Empty, false);
												aiSys.LocalPriority = 0;
												AIEventManager.Instance.RegisterForAllEvents(this);

												//Spawn Towers
												CreateTowers(9);

												//Spawn agents
												CreateAgent(0, 3, 8, cardXModel, cardXData);
												// The two troops start at the same x on opposite
												// sides, y 8 and y 24, so they meet head-on.
												CreateAgent(1, 3, 24, cardYModel, cardYData);

												int breakCount = 0;
												int slot0HealthMax = 0;
												while (!aiSys.MatchOver)
												{
														// Yields one frame every 2500 ticks, far less often
														// than the other tests.
														if (aiSys.TotalTicks > 0)
														{
																if (aiSys.TotalTicks % 2500 == 0)
																{
																		yield return null;
																}

																foreach(string key in AISystem.Instance.Agents.Keys)
																{
																		if(AISystem.Instance.Agents[key].Registers.Objective > 0)
																		{
																		}
																}

																if (aiSys.TotalTicks > AISystem.Instance.SecondsToTicks(3)) {
																		// Sums the base Data.Health of slot 0's
																		// non-objective agents once, after the three-second
																		// mark, as the denominator for the survival
																		// percentage. If the sum is still 0, it is tried
																		// again on the next tick.
																		if (slot0HealthMax <= 0)
																		{
																				foreach(string key in AISystem.Instance.Agents.Keys)
																				{
																						if(AISystem.Instance.Agents[key].Registers.Slot == 0 && AISystem.Instance.Agents[key].Registers.Objective <= 0)
																						{
																								slot0HealthMax += AISystem.Instance.Agents[key].Registers.Data.Health;
																						}
																				}
																		}
																		// breakCount counts every tick on which either team
																		// has three or fewer registers and is never reset,
																		// so the match ends once such ticks add up to more
																		// than one second's worth, whether or not they are
																		// consecutive.
																		if (aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(0)).Count <= 3
																				|| aiSys.GetAllRegistersByTeam(AISystem.SlotToTeam(1)).Count <= 3)
																		{
																				breakCount++;
																				if (breakCount > AISystem.Instance.SecondsToTicks(1)) {
																						break;
																				}
																		}
																}
														}

														aiSys.Tick();
														aiSys.LateTick();
												}

												// Totals the remaining health of each slot's
												// non-objective agents; towers are left out.
												int slot0Health = 0;
												int slot1Health = 0;
												foreach (KeyValuePair<string, AIAgent> agent in aiSys.Agents) {
														AIRegisters reg = agent.Value.Registers;
														if (reg.Objective <= 0) {
																if (reg.Slot == 0) {
																		slot0Health += reg.Health;
																}
																else if (reg.Slot == 1) {
																		slot1Health += reg.Health;
																}
														}
												}

												// Slot 0 wins: it writes the share of its starting
												// health that remains, truncated, e.g. 450 of 600
												// gives "75%". A slot 1 win gives "X", both sides
												// alive gives "N/A", and neither alive gives "DRAW".
												if (slot0Health > 0 && slot1Health <= 0)
												{
													sb.Append((int)(((float)slot0Health / (float)slot0HealthMax) * 100f) + "%").Append(",");
												}
												else if (slot0Health <= 0 && slot1Health > 0)
												{
													sb.Append("X").Append(",");
												}
												else if (slot0Health > 0 && slot1Health > 0)
												{
													sb.Append("N/A").Append(",");
												}
												else
												{
													sb.Append("DRAW").Append(",");
												}

												AIEventManager.Instance.UnRegisterForAllEvents(this);
										}
								}
								sb.AppendLine();
						}
				}

				yield return null;
		}

		/// <summary>
		/// Flattens eleven register fields into strings in a fixed order; CompareRegisters relies
		/// on the two lists having the same order and length.
		/// </summary>
		List<string> GetRegStr(AIRegisters reg)
		{
				return new List<string>{
						reg.DataID,
						reg.NPosX.ToString(),
						reg.NPosY.ToString(),
						reg.NMoveX.ToString(),
						reg.NMoveY.ToString(),
						reg.NTargetPosX.ToString(),
						reg.NTargetPosY.ToString(),
						reg.TargetDataID,
						reg.Health.ToString(), 
						reg.RegisteredHealth.ToString(), 
						reg.CommandLog.ToString(), 
				};
		}

		/// <summary>
		/// Returns true only when all eleven fields match as strings, stopping at the first
		/// difference.
		/// </summary>
		bool CompareRegisters(AIRegisters sreg, AIRegisters treg)
		{
				List<string> slist = GetRegStr(sreg);
				List<string> tlist = GetRegStr(treg);

				bool fail = false;
				for (int i=0; i<slist.Count; ++i)
				{
						if (slist[i] != tlist[i])
						{
								fail = true;
								break;
						}
				}

				if (fail)
				{
					for (int i=0; i<slist.Count; ++i)
					{
					}
				}

				return !fail;
		}

		/// <summary>
		/// Null events are ignored. On SPAWN, the agent's registers go to the list for its team,
		/// and the list is sorted again by AgentIndex after every add. DEATH events are accepted
		/// but do nothing.
		/// </summary>
		public void OnAIEvent(AIEvent e)
		{
				if (e == null)
						return;
				
				switch (e.EventType)
				{
				case AIEvent.AIEventTypes.SPAWN:
						if(e.Agent.Registers.Objective == 0){
						}
						if (AISystem.SlotToTeam(e.Agent.Registers.Slot) == 0) {
								team0Regs.Add(e.Agent.Registers);
								// Sorting by AgentIndex lines up the two teams' agents in creation
								// order, whatever order the spawn events arrive in.
								team0Regs.Sort((AIRegisters x, AIRegisters y) => { return x.AgentIndex.CompareTo(y.AgentIndex); });
						}
						else {
								team1Regs.Add(e.Agent.Registers);
								team1Regs.Sort((AIRegisters x, AIRegisters y) => { return x.AgentIndex.CompareTo(y.AgentIndex); });
						}
						break;
				case AIEvent.AIEventTypes.DEATH:
						break;
				}
		}
}


/// <summary>
/// Our game mode for where the player stays when they aren't in battle. It holds all the various pages of UI.
/// Rather than use scenes for things like changing rounds, getting prizes, inspecting cards, we load stuff extra on top of HailMenuMode
/// </summary>
public class HailMenuMode : GameMode
{
    /// <summary>
    /// Data handed to this mode when it is entered: whether the player is logging in, the last
    /// match's response, result and drops, and which hub screen to show, Battle by default.
    /// </summary>
    public class Config
    {
        public bool LoggingIn = false;

        public HailMode.HailData HailData;

        public PVPMatchCompleteResponse MatchResponse = null;
        public HailGame.GameResults GameResults = HailGame.GameResults.NULL;
        public List<IConsumable> BattleDrops;

        public MainHubController.HubScreens HubScreen = MainHubController.HubScreens.Battle;
    }

    /// <summary>
    /// Starts loading hub assets ahead of use. The guild icon numbers are padded to two digits, so
    /// i = 7 gives "07" and i = 12 gives "12", for icons 01 to 25. The icons are kept PERMANENT,
    /// while the UI prefabs load asynchronously.
    /// </summary>
    public static void Preload()
    {
        for (int i = 1; i <= 25; ++i)
        {
            string str = i.ToString();
            if (i < 10)
                str = "0" + str;
            AssetManager.Instance.LoadAsset("ui_bundle/Hail/CommonIcons/GuildIcons/pf_guild_icon_" + str + ".prefab", AssetManager.AssetStorage.PERMANENT);
        }

        UIPrefabsManager.LoadAsync("Hail/Cards/CharacterCard");
        UIPrefabsManager.LoadAsync("Hail/Cards/AbilityCard");
        UIPrefabsManager.LoadAsync("Hail/Cards/TowerCard");
        UIPrefabsManager.LoadAsync("Hail/2.0_MainHub/ChestSlot");
        UIPrefabsManager.LoadAsync("Hail/Cards/CharacterCardSlot");
        UIPrefabsManager.LoadAsync("Hail/3.0_DeckManagement/CharacterCardMenu");
        UIPrefabsManager.LoadAsync("Hail/3.0_DeckManagement/Section_Decks_v2");
        UIPrefabsManager.LoadAsync("Hail/2.0_MainHub/MainHubTabs/MainHubTab_battle");
        UIPrefabsManager.LoadAsync("Hail/4.0_Store/SectionDisplays/pf_store_display_cards");
        UIPrefabsManager.LoadAsync("Hail/4.0_Store/SectionDisplays/pf_store_display_chests");
        UIPrefabsManager.LoadAsync("Hail/3.0_DeckManagement/Header_Collection");
        UIPrefabsManager.LoadAsync("Hail/3.0_DeckManagement/Header");
        UIPrefabsManager.LoadAsync("Hail/4.0_Store/StoreLargeCellWidget");
        UIPrefabsManager.LoadAsync("Hail/0.0_Global/GlobalHudController");
        UIPrefabsManager.LoadAsync("Hail/0.0_Global/GlobalTopBar");
        UIPrefabsManager.LoadAsync("Hail/0.0_Global/GlobalBottomBar");
        UIPrefabsManager.LoadAsync("Hail/CommonIcons/GuildIcons/guild_icon_default");
        UIPrefabsManager.LoadAsync("Hail/CommonIcons/Leaderboards/icon_leaderboard_place_1");
        UIPrefabsManager.LoadAsync("Hail/CommonIcons/Leaderboards/icon_leaderboard_place_2");
        UIPrefabsManager.LoadAsync("Hail/CommonIcons/Leaderboards/icon_leaderboard_place_3");
        UIPrefabsManager.LoadAsync("Hail/2.0_MainHub/Guilds/GuildCell");
        UIPrefabsManager.LoadAsync("Hail/Leaderboards/LeaderboardPlayerCell");
        UIPrefabsManager.LoadAsync("Hail/Leaderboards/LeaderboardGuildCell");
        UIPrefabsManager.LoadAsync("Hail/Leaderboards/9.1_Leaderboards");
        Hail.UI.GuildTabController.Preload();
    }

    private Config _data;

    public static float start = 0;

    /// <summary>
    /// Runs in order: load the main menu scene, start the hub tutorial, open the HUD, refresh stale
    /// season data, maybe flag the rate prompt, track the return event, then wait for the title
    /// screen to fade.
    /// </summary>
    public override IEnumerator OnLoad()
    {
        Application.targetFrameRate = 60;

        // An "as" cast, so _data is null when Data is not a Config.
        _data = Data as Config;

        //Here we load all the play prefabs we need, level select, store, inventory etc.
        LoadingScreenManager.Instance.Progress();
        bool loading = true;
        // The callback clears the flag, and the loop below yields each frame until the scene has
        // loaded.
        AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", () => { loading = false; });
        while (loading)
        {
            yield return null;
		}


        FtueManager.CheckAndStartSequence("fte_hub");

		LoadingScreenManager.Instance.Progress();

        var controller = WindowsManager.Open<Hail.UI.GlobalHudController>("Hail/0.0_Global/GlobalHudController", UILayer.OVERLAY);
        controller.Init(_data);
        
        if(ClientManager.Instance.GiftService.CurrentSeason != null) {
            // Refreshes when the user's PVP season differs from the current one or the season's
            // end time has passed. Gifts and news are fetched first and the user stat second; an
            // error in either ends the chain without a retry.
            if(ClientManager.Instance.UserStat.PVPSeason != ClientManager.Instance.GiftService.CurrentSeason.CurrentSeason || ClientManager.Instance.GetUTCTime() > ClientManager.Instance.GiftService.CurrentSeason.EndTime) {
                ClientManager.Instance.GiftService.GetGiftsAndNews(delegate (ResponseError err, GetGiftsResponse res) {
                    if(err != null) {
                        return;
                    }

                    //refresh userstat
                    ClientManager.Instance.UserService.GetUserStat(delegate (ResponseError getStatErr) {
                        if(getStatErr != null) {
                            return; 
                        }
				    } );
			    } );
            }
        }

        // Flags the rate-my-app prompt only after a won match outside the tutorial and outside
        // login, when the win streak has reached the "rma_min_win_streak" constant.
        if(FtueManager.InTutorial == false && _data.LoggingIn == false && _data.MatchResponse != null && _data.GameResults == HailGame.GameResults.PLAYER_WIN && 
            ClientManager.Instance.UserStat.WinStreak >= GamedataManager.Instance.Gamedata.Constants.GetIntConstant("rma_min_win_streak")) {
            UI.RateMyAppUtil.Flag();
        }

        yield return null;

        //Adjust Event
        //Once the user has logged in, made the first battle, close the app and re-open
        if (FtueManager.InTutorial == false)
        {
            //This is defined as Return Arena Person in the adjust dash
            string logged_out_adjust_event_token = "YOUR_ADJUST_EVENT_TOKEN";
            var adjustEvent = new com.adjust.sdk.AdjustEvent(logged_out_adjust_event_token);
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }

        //Wait for title screen fade out, if it hasn't yet
        bool fadedOut = false;
        // The callback sets the flag, and OnLoad does not finish until the title screen has faded
        // out.
        UI.TitleScreenController.FadeOut(() => { fadedOut = true; });
        while (fadedOut == false)
            yield return null;

	}

    /// <summary>
    /// Stops music and ambience when the hub unloads; it finishes at once.
    /// </summary>
    public override IEnumerator OnUnload()
    {
        AudioManager.Instance.StopMusic();
        AudioManager.Instance.StopAmbience();
        yield break;
    }
    
    public override void OnReady()
    {
        
    }

  

	/// <summary>
	/// True only when the current mode data is a Config whose LoggingIn is set; FadeOut clears it
	/// when the menu is left.
	/// </summary>
	public static bool LoginFlow()
	{
			Config conf = GameModeManager.Instance.CurrentModeData as Config;
		return (conf != null) && conf.LoggingIn;
}

    /// <summary>
    /// Needs _data from OnLoad. It stores the hub screen inside the new HailData, which is passed
    /// into the match mode, and switches modes only after the loading screen has faded in.
    /// </summary>
    public void LoadIntoHailGameMode(HailMatchFoundResponse matchResponse, MainHubController.HubScreens hubScreen)
    {
        _data.HailData = HailMode.BuildDataFromResponse(matchResponse);
        _data.HailData.HubScreen = hubScreen;
        LoadingScreenManager.Instance.FadeIn(12, () =>
        {
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, _data.HailData);
        });
    }

    /// <summary>
    /// Clears LoggingIn so later menu visits do not count as the login flow. When the windows have
    /// faded, it broadcasts completion, then closes the popup, overlay and screen layers in that
    /// order, and the coroutine waits for all of this.
    /// </summary>
    public override IEnumerator FadeOut()
    {
        if(_data != null) {
            _data.LoggingIn = false;
        }
        //fade out the menus
        bool fading = true;
        WindowsManager.FadeOut(() =>
        {
            GameEventsManager.Instance.BroadcastMessage("ON_HAIL_MENU_FADE_OUT_COMPLETE");

            WindowsManager.CloseAllOnLayer(UILayer.POPUP);
            WindowsManager.CloseAllOnLayer(UILayer.OVERLAY);
            WindowsManager.CloseAllOnLayer(UILayer.SCREEN);

            fading = false;
        });
        while (fading)
            yield return null;
    }

    /// <summary>
    /// Waits one frame, then starts the window fade-in; the loading screen fades out and the
    /// completion message is broadcast in callbacks that run after this coroutine has already
    /// ended.
    /// </summary>
    public override IEnumerator FadeIn()
    {
        yield return null;

        WindowsManager.FadeIn(() =>
        {
            LoadingScreenManager.Instance.FadeOut(() =>
            {
                GameEventsManager.Instance.BroadcastMessage("ON_HAIL_MENU_FADE_IN_COMPLETE");
            });
                
        });
        yield break;
    }
}
