/*
 * Displays one row of the arena list: a regular PvP league, or a season tier when tier data is
 * supplied. Init stores the data for the info button and starts a coroutine that waits one frame.
 * The coroutine then fills the icon, name, number, trophies, card unlocks and tier reward, and
 * finally picks an animation clip (current, locked or idle) by comparing the row with the player's
 * league or tier. Card unlock cells are created on demand, kept in _cells, and reused across Init
 * calls by switching them on or off. OnClickInfo opens ArenaInfoPopupController with the stored
 * data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	public class ArenaListCellController : BELNEZA.Keystone.UI.ScrollViewCell
	{
		[SerializeField] private Animation Animation;
		[SerializeField] private Transform LeagueIconContainer;
		[SerializeField] private TMPro.TextMeshProUGUI LeagueName;
		[SerializeField] private TMPro.TextMeshProUGUI LeagueNumber;
		[SerializeField] private TMPro.TextMeshProUGUI Trophies;
		[SerializeField] private RectTransform Unlocks;
		[SerializeField] private GameObject UnlocksGroup;
		[SerializeField] private GameObject InfoButtonGroup;
		[SerializeField] private GameObject SeasonTierGroup;
		[SerializeField] private ChestInfoButtonController SeasonRewardToaster;
		[SerializeField] private TMPro.TextMeshProUGUI SeasonResetValue;

		private const string ANIM_CLIP_IDLE = "ArenaCell_Idle";
		private const string ANIM_CLIP_CURRENT = "ArenaCell_Current";
		private const string ANIM_CLIP_LOCKED = "ArenaCell_Locked";

		/// <summary>
		/// Unlock cells owned by this row. The list only grows, and cells beyond the current unlock
		/// count are deactivated.
		/// </summary>
		private List<ArenaUnlocksCellController> _cells = new List<ArenaUnlocksCellController>();

		/// <summary>
		/// Kept so OnClickInfo passes the same data the row last displayed.
		/// </summary>
		private PvpLeagueData _leagueData;
		private SeasonTiersData _tierData;

		public void Init(PvpLeagueData leagueData, SeasonTiersData tierData, int playerLeague, string playerTierId)
		{
			_leagueData = leagueData;
			_tierData = tierData;
			// The view is filled inside a coroutine, so fields change only from the next frame.
			// Unity refuses to start a coroutine on an inactive GameObject, so the cell must be
			// active when Init is called.
			StartCoroutine(SetView(leagueData, tierData, playerLeague, playerTierId));
		}

		private IEnumerator SetView(PvpLeagueData leagueData, SeasonTiersData tierData, int playerLeague, string playerTierId)
		{
			yield return null;
			//Set league icon
			if (LeagueIconContainer != null)
			{
				string iconPath = string.Empty;
				if (tierData != null)
				{
					// Tier rows pick their icon prefab by tier id; league rows pick it by league
					// id.
					iconPath = "Hail/2.0_MainHub/Leagues/" + tierData.Id;
				}
				else
				{
					iconPath = "Hail/2.0_MainHub/Leagues/" + leagueData.Id;
				}

				GameObject icon = UIPrefabsManager.Load(iconPath, false, true, false, false);
				if (icon != null)
				{
					BELNEZA.Keystone.UI.UIUtility.ExpandToParent(LeagueIconContainer, icon.transform as RectTransform);
				}
			}

			//Set name
			if (LeagueName != null)
			{
				if(tierData != null)
				{
					LeagueName.text = LocalizationProvider.Localize(tierData.LocId);
				}
				else
				{
					LeagueName.text = LocalizationProvider.Localize(leagueData.LocId);
				}
			}

			//Set number
			if (LeagueNumber != null)
			{
				if (tierData != null)
				{
					LeagueNumber.gameObject.SetActive(false);
				}
				else
				{
					LeagueNumber.gameObject.SetActive(true);
					// For league 3 this shows the localized arena label followed by " 3".
					LeagueNumber.text = LocalizationProvider.Localize("ID_CARD_SLOT_ARENA") + " " + leagueData.Number;
				}
			}

			//Set trophies
			if (Trophies != null)
			{
				if(tierData != null)
				{
					Trophies.text = tierData.TrophiesForPromo.ToString();
				}
				else
				{
					Trophies.text = leagueData.TrophiesForPromo.ToString();
				}
			}

			//Set unlocks
			if (Unlocks != null)
			{
				// Only league rows build card unlock cells, and tier rows hide the unlock group.
				// Both branches run only when Unlocks is assigned.
				if(tierData != null)
				{
					if(UnlocksGroup != null)
					{
						UnlocksGroup.SetActive(false);
					}
				}
				else
				{
					CreateCardUnlocks(leagueData, playerLeague);
				}
			}

			if(SeasonTierGroup != null)
			{
				if (tierData != null)
				{
					SetTierReward(tierData, playerTierId);
				}
				else
				{
					SeasonTierGroup.SetActive(false);
				}
			}
			
			if(InfoButtonGroup != null)
			{
				// The info button is hidden for league number 0.
				InfoButtonGroup.SetActive(leagueData.Number != 0);
			}

			SetCellState(leagueData, tierData, playerLeague, playerTierId);
		}

		/// <summary>
		/// Picks the row's animation clip from how the row compares with the player's league or
		/// tier. Nothing changes when no Animation is assigned.
		/// </summary>
		private void SetCellState(PvpLeagueData leagueData, SeasonTiersData tierData, int playerLeague, string playerTierId)
		{
			if (Animation != null)
			{
				int currentLeague = leagueData.Number;

				if (tierData == null)
				{
					// League rows: a row is current only when it is the player's league and the
					// player has no tier. A player in league 2 with no tier sees row 2 current,
					// row 3 locked and row 1 idle. Once the player has a tier, their league row
					// plays idle.
					if (currentLeague == playerLeague && string.IsNullOrEmpty(playerTierId))
					{
						Animation.Play(ANIM_CLIP_CURRENT);
					}
					else if (currentLeague > playerLeague)
					{
						Animation.Play(ANIM_CLIP_LOCKED);
					}
					else
					{
						Animation.Play(ANIM_CLIP_IDLE);
					}
				}
				else
				{
					// Tier rows compare league indices looked up from tier ids. With no player
					// tier, every tier row is locked. The player's own tier is current, tiers with
					// a higher index are locked, and the rest are idle.
					int currentPlayerLeague = GamedataProvider.Gamedata.SeasonTiersData.GetLeagueIndexForTierId(playerTierId);
					int currentLeagueForTier = GamedataProvider.Gamedata.SeasonTiersData.GetLeagueIndexForTierId(tierData.Id);

					if (string.IsNullOrEmpty(playerTierId))
					{
						Animation.Play(ANIM_CLIP_LOCKED);
					}
					else if (tierData.Id.Equals(playerTierId))
					{
						Animation.Play(ANIM_CLIP_CURRENT);
					}
					else if (currentLeagueForTier > currentPlayerLeague)
					{
						Animation.Play(ANIM_CLIP_LOCKED);
					}
					else
					{
						Animation.Play(ANIM_CLIP_IDLE);
					}
				}
			}
		}

		/// <summary>
		/// Always shows the tier's trophy reset value. The reward toaster appears only on the
		/// player's current tier row and is hidden on other tier rows.
		/// </summary>
		void SetTierReward(SeasonTiersData tierData, string playerTierId)
		{
			SeasonTierGroup.SetActive(true);
			global::UI.TMProExtension.Text(SeasonResetValue, tierData.TrophiesResetValue.ToString());
			if (tierData.Id.Equals(playerTierId))
			{
				if (SeasonRewardToaster != null)
				{
					SeasonRewardToaster.gameObject.SetActive(true);
					IStoreProductViewsProvider storeProductViews = ServiceLocator.Get<IStoreProductViewsProvider>();

					Product product = ProductsManager.Instance.GetProductById(tierData.Reward);
					if (product != null)
					{
						ChestInfoButtonController.Config chest = new ChestInfoButtonController.Config();
						chest.League = 0;

						ChestData chestData = ChestData.GetChestDataForProduct(product);
						if (chestData != null)
						{
							chest.Contents = chestData;
						}

						StoreProductView view = null;

						if (storeProductViews != null)
						{
							view = storeProductViews.GetViewForStoreProduct(product.ID);
						}

						if (view == null)
						{
							view = new StoreProductView(product.ID);
						}

						if (view != null)
						{
							chest.Image = view.Image;
							chest.NameLoc = view.NameLoc;
						}

						SeasonRewardToaster.Init(chest);
					}
				}
			}
			else if (SeasonRewardToaster != null)
			{
				SeasonRewardToaster.gameObject.SetActive(false);
			}

		}

		private void CreateCardUnlocks(PvpLeagueData leagueData, int playerLeague)
		{
			// CardUnlocks must be non-null, and each id is resolved to a card model through
			// Cards.GetCardModelByID.
			List<string> unlockIDString = leagueData.CardUnlocks;
			List<CardModel> unlockID = new List<CardModel>();

			// Unlock cells are created when more are needed and kept in _cells.
			{
				for (int i = 0; i < unlockIDString.Count; i++)
				{
					unlockID.Add(GamedataProvider.Gamedata.Cards.GetCardModelByID(unlockIDString[i]));
				}

				if (unlockID.Count > 0)
				{
					// Order: SPECIAL and TOWER cards first, then ascending rarity, then cost, then
					// localized name. A TOWER card of any rarity comes before a non-special card.
					unlockID.Sort(delegate (CardModel a, CardModel b) {
						bool aFirst = a.CardType == GameplayCommon.CardTypes.SPECIAL || a.CardType == GameplayCommon.CardTypes.TOWER;
						bool bFirst = b.CardType == GameplayCommon.CardTypes.SPECIAL || b.CardType == GameplayCommon.CardTypes.TOWER;
						if (aFirst != bFirst)
						{
							return aFirst ? -1 : 1;
						}
						else
						{
							int val = a.Rarity.CompareTo(b.Rarity);
							if (val == 0)
							{
								val = a.Cost.CompareTo(b.Cost);
								if (val == 0)
								{
									val = a.GetLocalizedName().CompareTo(b.GetLocalizedName());
								}
							}
							return val;
						}
					});
				}

				// Only the shortfall is instantiated. With 3 cells kept and 5 unlocks, two new
				// cells are made; with 5 kept and 3 unlocks, none are.
				for (int i = _cells.Count; i < unlockID.Count; i++)
				{
					ArenaUnlocksCellController cell = UIPrefabsManager.Load<ArenaUnlocksCellController>("Hail/2.0_MainHub/ArenaUnlocksCell", false, false, false);
					cell.transform.SetParent(Unlocks, false);
					_cells.Add(cell);
				}
			}

			// Surplus cells are deactivated rather than destroyed so a later Init can reuse them.
			for (int i = 0; i < _cells.Count; i++)
			{
				ArenaUnlocksCellController cell = _cells[i];
				if (i < unlockID.Count)
				{
					cell.gameObject.SetActive(true);
					cell.Init(unlockID[i].ID, playerLeague);
				}
				else
				{
					cell.gameObject.SetActive(false);
				}
			}

			if(UnlocksGroup != null)
			{
				// The group is shown only when the league lists at least one unlock id.
				UnlocksGroup.SetActive(unlockIDString.Count > 0);
			}
		}

		public void OnClickInfo()
		{
			// Opens the info popup on the POPUP layer, passing the league and tier data stored by
			// the last Init.
			ArenaInfoPopupController popup = WindowsManager.Open<ArenaInfoPopupController>("Hail/2.0_MainHub/2.3.2_ArenaInfo", UILayer.POPUP, false);
			popup.Init(_leagueData, _tierData);
		}
	}
}
