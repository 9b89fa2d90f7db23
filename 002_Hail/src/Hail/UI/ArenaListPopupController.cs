/*
 * Runs the scrollable arena list popup. Awake reads cell sizes from prefabs and builds one
 * LeagueConfig per PvP league, followed by one per season tier, each tier tied to the last league.
 * It then maps each row's key (tier id, or league number as text) to its row index. The scroll
 * view pulls rows through CellCount, GetCellPath, GetCellSize and SetCell. One Init overload jumps
 * straight to the player's row. The other starts at the previous row, scrolls to the current row
 * after the window intro, and may open a popup for a newly unlocked tower or ability card. Update
 * runs the queued first scroll once the scroll view reports Ready.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Game;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
	public class ArenaListPopupController : WindowController, SimpleScrollView.ISimpleScrollViewDelegate
	{
		[SerializeField] private BELNEZA.Keystone.UI.SimpleScrollView _ScrollView;
		[SerializeField] private BELNEZA.Keystone.UI.ButtonBaseController _CloseButton;

		/// <summary>
		/// The key is the tier id for tier rows and the league number as a string for league rows;
		/// the value is the row index. Dictionary.Add throws on a duplicate key, so tier ids must
		/// differ from each other and from every league number string.
		/// </summary>
		private Dictionary<string, int> _cellByLeagueId = new Dictionary<string, int>();
		private List<LeagueConfig> _leagueConfigs = new List<LeagueConfig>();
		[SerializeField] private float _CellBottomMargin = 20;
		/// <summary>
		/// This default and the next two are replaced in Awake by the prefab sizes whenever those
		/// prefabs load.
		/// </summary>
		private float _cellStartHeight = 410;
		private float _cellStartWidth = 450;
		private float _unlocksCellHeight = 77;
		[SerializeField] private float _UnlocksCellYSpacing = 5;
		/// <summary>
		/// Number of unlock cards per row, used only to work out how many unlock rows a league cell
		/// needs.
		/// </summary>
		private int _cellsPerRow = 4;

		private int _currentLeague;
		private string _currentTierId;
		private Action _onClose;
		/// <summary>
		/// Set only by the first-update action of the transition Init, and read in
		/// OnWindowIntroComplete.
		/// </summary>
		private bool _animateToCurrent;
		private bool _showUnlocks;
		[SerializeField] private float _UnlocksPopupYieldTime = 1.0f;

		/// <summary>
		/// Update runs _onFirstUpdate once the scroll view is ready. Both Init overloads re-arm
		/// this flag.
		/// </summary>
		private bool _runFirstUpdate = true;
		private Action _onFirstUpdate;

		protected override void Awake()
		{
			//Null prefab needed to get size
			var prefab = UIPrefabsManager.Load("Hail/2.0_MainHub/ArenaListCell");
			// The prefab is loaded only to read its RectTransform size; nothing is instantiated
			// here.
			if (prefab != null)
			{
				var size = prefab.GetComponent<RectTransform>();
				_cellStartWidth = size.sizeDelta.x;
				_cellStartHeight = size.sizeDelta.y;
			}

			var unlocksprefab = UIPrefabsManager.Load("Hail/2.0_MainHub/ArenaUnlocksCell");
			if(unlocksprefab != null)
			{
				var size = unlocksprefab.GetComponent<RectTransform>();
				_unlocksCellHeight = size.sizeDelta.y;
			}
			CreateLeagueConfigs();

			_ScrollView.Delegate = this;

			// GetComponent returns null when the scroll view has no UI_ScrollRectOcclusion, so
			// that component is required on the same object.
			_ScrollView.GetComponent<UI_ScrollRectOcclusion>().Init();
		}

        private void CreateLeagueConfigs()
        {
			List<PvpLeagueData> leagueItems = GamedataProvider.Gamedata.PvpLeaguesData.Items;

			PvpLeagueData lastLeagueItem = null;
			for (int i = 0; i < leagueItems.Count; i++)
			{
				_leagueConfigs.Add(new LeagueConfig(leagueItems[i], null));

				// True only on the last iteration, so lastLeagueItem ends up as the final league
				// in the list.
				if (i >= leagueItems.Count - 1)
				{
					lastLeagueItem = leagueItems[i];
				}
			}

			List<SeasonTiersData> seasonTiersItems = GamedataProvider.Gamedata.SeasonTiersData.Items;

			for (int i = 0; i < seasonTiersItems.Count; i++)
			{
				// Every tier row reuses the final league's data, so tier rows share its Number in
				// the cell's info button check and state logic.
				LeagueConfig config = new LeagueConfig(lastLeagueItem, seasonTiersItems[i]);
				_leagueConfigs.Add(config);
			}
			
			for (int i = 0; i < _leagueConfigs.Count; i++)
			{
				if (_leagueConfigs[i].TierData != null)
				{
					_cellByLeagueId.Add(_leagueConfigs[i].TierData.Id, i);
				}
				else
				{
					_cellByLeagueId.Add(_leagueConfigs[i].LeagueData.Number.ToString(), i);
				}
			}
        }

		void Update()
		{
			if(_runFirstUpdate && _ScrollView.Ready)
			{
				if(_onFirstUpdate != null)
				{
					_onFirstUpdate();
				}
				_runFirstUpdate = false;
			}
		}

		/// <summary>
		/// Scrolls to the row keyed by the player's tier, else by their league number; if neither
		/// key matches, the league number itself is used as the index. If currentTierId maps to row
		/// 12, the first update scrolls to row 12.
		/// </summary>
		public void Init(int currentLeague, string currentTierId, Action onClose = null)
		{
			_currentLeague = currentLeague;
			_currentTierId = currentTierId;
			_onClose = onClose;
			int position = _currentLeague;
			if (!String.IsNullOrEmpty(currentTierId) && _cellByLeagueId.ContainsKey(currentTierId))
			{
				position = _cellByLeagueId[currentTierId];
			}
			else if (_cellByLeagueId.ContainsKey(currentLeague.ToString()))
			{
				position = _cellByLeagueId[currentLeague.ToString()];
			}
			_runFirstUpdate = true;
			_onFirstUpdate = () =>
			{
				// The scroll offset is the negative of the target cell's y position.
				_ScrollView.ScrollToPosition(-_ScrollView.GetCellPosition(position).y, true, null);
			};
		}

		/// <summary>
		/// Used after a league or tier change. The list opens on the previous row, and when
		/// showUnlocks is set the close button stays disabled until the unlock step finishes.
		/// _animateToCurrent is set only when the first update runs, so the move to the current row
		/// happens only if the scroll view became ready before the intro completed.
		/// </summary>
		public void Init(int previousLeague, int currentLeague, string previousTierId, string currentTierId, bool showUnlocks, Action onClose = null)
		{
			_currentLeague = currentLeague;
			_currentTierId = currentTierId;
			_onClose = onClose;
			_runFirstUpdate = true;
			_showUnlocks = showUnlocks;
			if(_CloseButton != null && _showUnlocks) _CloseButton.SetState(BELNEZA.Keystone.UI.ButtonState.DISABLED);
			int position = 0;
			if (!String.IsNullOrEmpty(previousTierId) && _cellByLeagueId.ContainsKey(previousTierId))
			{
				position = _cellByLeagueId[previousTierId];
			}
			else if (_cellByLeagueId.ContainsKey(previousLeague.ToString()))
			{
				position = _cellByLeagueId[previousLeague.ToString()];
			}

			_onFirstUpdate = () =>
			{
				_ScrollView.ScrollToPosition(-_ScrollView.GetCellPosition(position).y, true, null);
				_animateToCurrent = true;
			};
		}

		protected override void OnWindowIntroComplete()
		{
			base.OnWindowIntroComplete();
			if (_animateToCurrent)
			{
				int position = 0;
				if (!String.IsNullOrEmpty(_currentTierId) && _cellByLeagueId.ContainsKey(_currentTierId))
				{
					position = _cellByLeagueId[_currentTierId];
				}
				else if (_cellByLeagueId.ContainsKey(_currentLeague.ToString()))
				{
					position = _cellByLeagueId[_currentLeague.ToString()];
				}
				
				float y = _ScrollView.GetCellPosition(position).y;
				 
				// Runs once this scroll finishes; every path through it re-enables the close
				// button.
				_ScrollView.ScrollToPosition(-y, false, () =>
				{
					if(_showUnlocks)
					{
						StartCoroutine(WaitToShowUnlocks(() =>
						{
							string towerId = string.Empty;
							string abilityId = string.Empty;

							List<PvpLeagueData> leagueItems = GamedataProvider.Gamedata.PvpLeaguesData.Items;

							// Unlock cards are looked up only for a plain league, with no tier,
							// using _currentLeague as the list index. If several abilities or
							// towers are listed, the last of each wins.
							if (_currentLeague >= 0 && _currentLeague < leagueItems.Count && string.IsNullOrEmpty(_currentTierId))
							{
								List<string> unlockIDString = leagueItems[_currentLeague].CardUnlocks;
								for (int i = 0; i < unlockIDString.Count; i++)
								{
									if (CardManager.IsAbility(unlockIDString[i]))
									{
										abilityId = unlockIDString[i];
									}
									else if (CardManager.IsTower(unlockIDString[i]))
									{
										towerId = unlockIDString[i];
									}
								}
							}

							// The unlock popup opens when a tower, an ability or both were found,
							// and receives the user's current level.
							if(!string.IsNullOrEmpty(towerId) || !string.IsNullOrEmpty(abilityId))
							{
								LeaguePromotionUnlocksPopupController popup = WindowsManager.Open<LeaguePromotionUnlocksPopupController>("Hail/2.0_MainHub/2.0.2.1_NewTower", UILayer.POPUP, false);
								popup.Init(towerId, abilityId, ServiceLocator.Get<IUserStatProvider>().UserStat.Level);
							}
							if(_CloseButton != null)
							{
								_CloseButton.SetState(BELNEZA.Keystone.UI.ButtonState.ACTIVE);
							}
						}));
					}
					else
					{
						if (_CloseButton != null)
						{
							_CloseButton.SetState(BELNEZA.Keystone.UI.ButtonState.ACTIVE);
						}
					}
				});
			}
		}

		IEnumerator WaitToShowUnlocks(Action action)
		{
			// WaitForSeconds uses scaled time, so the delay stretches if Time.timeScale is
			// lowered.
			yield return new WaitForSeconds(_UnlocksPopupYieldTime);
			if (action != null)
			{
				action();
			}
		}

		public void OnClickClose()
		{
			Close();
		}

		public override void Close()
		{
			// Passes the callback given to Init on to the base close.
			base.Close(_onClose);
		}

		void OnDestroy()
		{
			// Tells event listeners the arena list popup no longer exists.
			GameEventsManager.Instance.BroadcastMessage("ON_ARENA_LIST_POPUP_DESTROYED");
		}

		public int CellCount()
		{
			return _leagueConfigs.Count;
		}

		public string GetCellPath(int index)
		{
			return "Hail/2.0_MainHub/ArenaListCell";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			var c = cell.GetComponent<ArenaListCellController>();
			if (c != null)
			{
				c.Init(_leagueConfigs[index].LeagueData, _leagueConfigs[index].TierData, _currentLeague, _currentTierId);
			}
		}

		/// <summary>
		/// League rows grow with their unlock grid. With the default sizes, 6 unlocks need 2 rows:
		/// 2*77 + 1*5 = 159, so the height is 410 + 159 + 20 = 589. Tier rows use the base height.
		/// </summary>
		public Vector2 GetCellSize(int index)
		{
			if (_leagueConfigs[index].TierData == null)
			{
				int cardUnlockCount = _leagueConfigs[index].LeagueData.CardUnlocks.Count;
				int unlockRows = Mathf.CeilToInt((float)cardUnlockCount / (float)_cellsPerRow);
				float unlockSize = (unlockRows * _unlocksCellHeight) + ((unlockRows - 1) * _UnlocksCellYSpacing);
				return new Vector2(_cellStartWidth, _cellStartHeight + unlockSize + _CellBottomMargin);
			}
			else
			{
				// The player's current tier row is 135 units taller, which makes room for the
				// reward toaster that the cell shows only on that row.
				if (!String.IsNullOrEmpty(_currentTierId) && _leagueConfigs[index].TierData.Id.Equals(_currentTierId))
				{
					return new Vector2(_cellStartWidth, _cellStartHeight + 135);
				}
				return new Vector2(_cellStartWidth, _cellStartHeight);
			}
		}

		/// <summary>
		/// Loads the list, cell, unlocks cell and league icon prefabs in advance; nothing is
		/// instantiated or returned.
		/// </summary>
		public static void Preload()
		{
			//Preload
			UIPrefabsManager.Load("Hail/2.0_MainHub/2.3.1_SearchArenaList");
			UIPrefabsManager.Load("Hail/2.0_MainHub/ArenaListCell");
			UIPrefabsManager.Load("Hail/2.0_MainHub/ArenaUnlocksCell");

			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_0_training");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_1_pirate");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_2_egypt");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_3_gothic");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_4_feudal");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_5_wildwest");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_6_olympus");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_7_future");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_8_legendary");
			
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_elite_1");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_elite_2");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_elite_3");

			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_master_1");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_master_2");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_master_3");

			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_grandmaster_1");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_grandmaster_2");
			UIPrefabsManager.Load("Hail/CommonIcons/Leagues/league_grandmaster_3");
		}

		/// <summary>
		/// Pairs one league with optional tier data; a null TierData marks a plain league row.
		/// </summary>
		public class LeagueConfig
		{
			public PvpLeagueData LeagueData;
			public SeasonTiersData TierData;
			public LeagueConfig(PvpLeagueData leagueData, SeasonTiersData tierData)
			{
				LeagueData = leagueData;
				TierData = tierData;
			}

		}

	}
}
