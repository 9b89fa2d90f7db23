/*
 * Wraps TournamentService requests and keeps one cached Tournament that every successful reply is
 * merged into through UpdateTournament. Each request method passes errors to the caller with a
 * null result. On success it updates the cache and then calls back: GetTournament, JoinTournament
 * and DraftCard pass the cached object, QuitTournament passes the reply, and the claim methods
 * pass the response. Both claim methods first snapshot card ids in CardManager and then apply any
 * dropped consumables. Static helpers read product and inventory data to decide free entry,
 * entry-fee text, token counts and prize chests.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

public class TournamentManager : MonoBehaviour
{
	private static TournamentManager _instance;
	public static TournamentManager Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		// The last component to run Awake becomes Instance; before any Awake runs, Instance is
		// null.
		_instance = this;
	}
	
	private Tournament _tournament;
	public Tournament Tournament
	{
		get
		{
			return _tournament;
		}
	}

	public void GetTournament(System.Action<ResponseError, Tournament> callback)
	{
		ClientManager.Instance.TournamentService.GetTournament(
			delegate(ResponseError err, Tournament tournament)
			{
				// The callback is invoked without a null check, so callers must pass one here and
				// in every other request method.
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UpdateTournament(tournament);

				// Passes the cached object rather than the reply, so every caller shares the one
				// instance that later updates modify.
				callback(null, _tournament);
			}
		);
	}

	public void JoinTournament(string id, bool useFreeToken, System.Action<ResponseError, Tournament> callback)
	{
		ClientManager.Instance.TournamentService.JoinTournament(id, useFreeToken,
			delegate(ResponseError err, Tournament tournament)
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				// With a free token, the local inventory or token count is decremented before the
				// cache is updated.
				if (useFreeToken)
				{
					ForceRemoveToken(tournament.GetData());
				}

				UpdateTournament(tournament);

				callback(null, _tournament);
			}
		);
	}

	public void DraftCard(string cardId, System.Action<ResponseError, Tournament> callback)
	{
		ClientManager.Instance.TournamentService.DraftCard(cardId,
			delegate(ResponseError err, Tournament tournament)
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UpdateTournament(tournament);

				callback(null, _tournament);
			}
		);
	} 

	public void ClaimReward(System.Action<ResponseError, TournamentClaimRewardResponse> callback)
	{
		// Card ids are snapshotted before the request is sent, even if the request later fails.
		CardManager.Instance.StorePreviousCardIds();

		ClientManager.Instance.TournamentService.ClaimReward(
			delegate(ResponseError err, TournamentClaimRewardResponse response)
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				// A null response without an error skips the cache and drop updates but is still
				// reported as success.
				if (response != null)
				{
					UpdateTournament(response.Tournament);
					
					if (response.DropWrapper != null && response.DropWrapper.Drops != null)
					{
						// Drops are copied into an IConsumable list for UpdateClientWithDrops and
						// tagged with the tournament_claim source.
						var consumables = new List<BELNEZA.Client.Gamedata.IConsumable>();
						for (int i = 0; i < response.DropWrapper.Drops.Count; i++)
						{
							consumables.Add(response.DropWrapper.Drops[i]);
						}
						Consumables.UpdateClientWithDrops(consumables, "tournament_claim");
					}
				}

				callback(null, response);
			}
		);
	}

	public void QuitTournament(System.Action<ResponseError, Tournament> callback)
	{
		ClientManager.Instance.TournamentService.QuitTournament(
			delegate(ResponseError err, Tournament tournament)
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UpdateTournament(tournament);

				// Unlike GetTournament, JoinTournament and DraftCard, this passes the server reply
				// itself rather than the cached object.
				callback( null, tournament );
			}
		);
	}

	public void ClaimOneTimeReward(System.Action<ResponseError, TournamentClaimRewardResponse> callback)
	{
		// Same flow as ClaimReward, including the card id snapshot and the same tournament_claim
		// source tag on drops.
		CardManager.Instance.StorePreviousCardIds();

		ClientManager.Instance.TournamentService.ClaimOneTimeReward(
			delegate(ResponseError err, TournamentClaimRewardResponse response)
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				if (response != null)
				{
					UpdateTournament(response.Tournament);

					if (response.DropWrapper != null && response.DropWrapper.Drops != null)
					{
						var consumables = new List<BELNEZA.Client.Gamedata.IConsumable>();
						for (int i = 0; i < response.DropWrapper.Drops.Count; i++)
						{
							consumables.Add(response.DropWrapper.Drops[i]);
						}
						Consumables.UpdateClientWithDrops(consumables, "tournament_claim");
					}
				}

				callback(null, response);
			}
		);
	}

	public List<TournamentConfig> GetAvailableTournaments()
	{
		if (_tournament == null)
		{
			// Returns null until the first successful request fills the cache.
			return null;
		}

		return _tournament.AvailableTournaments;
	}

	private void UpdateTournament(Tournament tournament)
	{
		// The first reply becomes the cache, and later replies are passed to CopyTournament on
		// that object, so the cached reference does not change once set.
		if (_tournament == null)
		{
			_tournament = tournament;
		}
		else
		{
			_tournament.CopyTournament(tournament);
		}
	}

	public TournamentConfig GetTournamentConfigForCurrentInstance()
	{
		// Returns null when there is no cache, no available list or no instance id.
		if (Tournament == null || Tournament.AvailableTournaments == null || string.IsNullOrEmpty(Tournament.InstanceTournamentId))
		{
			return null;
		}

		for (int i = 0; i < Tournament.AvailableTournaments.Count; i++)
		{
			// Each config needs a non-null ID, since Equals is called on it; the first match wins.
			if (Tournament.AvailableTournaments[i].ID.Equals(Tournament.InstanceTournamentId))
			{
				return Tournament.AvailableTournaments[i];
			}
		}

		return null;
	}

	public static bool HasFreeEntry(TournamentData tournament)
	{
		if (tournament == null)
		{
			return false;
		}

		var product = ProductsManager.Instance.GetProductById(tournament.EntryProduct);

		if (product == null)
		{
			return false;
		}

		var inventoryFreebies = InventoryManager.Instance.GetQuantity(product.RecipeName);
		// Free entry exists if the inventory holds any of the product's recipe, or if its token
		// total is positive.
		return inventoryFreebies > 0 || product.Tokens.Total > 0;
	}

	public static void ForceRemoveToken(TournamentData tournament)
	{
		if (tournament == null)
		{
			return;
		}

		var product = ProductsManager.Instance.GetProductById(tournament.EntryProduct);

		if (product == null)
		{
			return;
		}

		// Adjusts the local inventory directly; no server call is made here.
		var items = InventoryManager.Instance.Inventory.Recipes;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].ID.Equals(product.RecipeName))
			{
				// Only the first matching recipe is decremented; for example, quantity 1 becomes 0
				// and the entry is removed. Returning here means tokens are used only when no
				// recipe matches.
				items[i].Quantity -= 1;
				if (items[i].Quantity <= 0)
				{
					items.RemoveAt(i);
				}
				return;
			}
		}

		if (product.Tokens.Total > 0)
		{
			product.Tokens.ForceRemoveToken();
		}
	}

	public static string GetEntryFeeText(TournamentData tournament)
	{
		if (tournament == null)
		{
			return string.Empty;
		}

		var product = ProductsManager.Instance.GetProductById(tournament.EntryProduct);

		if (product == null)
		{
			return string.Empty;
		}

		string feeText = string.Empty;
		// Free entries add recipe items and tokens; for example, 2 in inventory and 1 token give
		// "3" after the sprite at index 4.
		int freeTokens = InventoryManager.Instance.GetQuantity(product.RecipeName);
		if (product.Tokens != null)
		{
			freeTokens += product.Tokens.Count;
		}

		if (freeTokens > 0)
		{
			string spriteText = string.Format("<sprite=\"currency\" index={0}>", 4);
			spriteText += freeTokens;
			// Exactly one free entry uses the singular localization key, and any larger count uses
			// the plural key.
			feeText = freeTokens == 1 ? string.Format(LocalizationManager.Instance.Localize("ID_TOURNAMENT_1FREE_ENTRTY"), spriteText) : string.Format(LocalizationManager.Instance.Localize("ID_TOURNAMENT_FREE_ENTRIES"), spriteText);
		}
		else if (product.GenericProductCurrencyType == BELNEZA.Client.Consumables.Types.SoftCurrency)
		{
			// With no free entries, soft and hard currency prices use sprite indexes 0 and 2; any
			// other currency type leaves the text empty.
			var spriteText = string.Format("<sprite=\"currency\" index={0}>", 0);
			feeText = spriteText + product.Price;
		}
		else if (product.GenericProductCurrencyType == BELNEZA.Client.Consumables.Types.HardCurrency)
		{
			var spriteText = string.Format("<sprite=\"currency\" index={0}>", 2);
			feeText = spriteText + product.Price;
		}

		return feeText;
	}

	public static int GetDraftEntryTokensCount()
	{
		// The product comes from the gamedata constant rather than from a tournament's
		// EntryProduct, but the count is summed as in GetEntryFeeText.
		var productId = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("tournament_entry_product_id");
		var product = ProductsManager.Instance.GetProductById(productId);

		if (product == null)
		{
			return 0;
		}

		int freeTokens = InventoryManager.Instance.GetQuantity(product.RecipeName);
		if (product.Tokens != null)
		{
			freeTokens += product.Tokens.Count;
		}

		return freeTokens;
	}

	public static ChestData GetPrizeChestData(TournamentData tournament, int wins)
	{
		if (tournament == null)
		{
			return null;
		}

		// The prize product id joins ProductReward and the win count with an underscore; for
		// example, "chest" with 3 wins looks up "chest_3".
		var product = ProductsManager.Instance.GetProductById(tournament.ProductReward + '_' + wins);
		if (product == null)
		{
			return null;
		}

		var chestData = ChestData.GetChestDataForProduct(product);
		if (chestData == null)
		{
			return null;
		}

		return chestData;
	}

	public static int GetHighestWinsClaimed(string instanceId)
	{
		// Returns 0 when anything is missing, including when there is no entry for this instance
		// id.
		if (Instance == null || Instance.Tournament == null || Instance.Tournament.WinsClaimed == null || !Instance.Tournament.WinsClaimed.ContainsKey(instanceId))
		{
			return 0;
		}
		return Instance.Tournament.WinsClaimed[instanceId];
	}

}
