/*
 * Checks the store's purchase and availability rules against game data downloaded from the
 * fixture's server. The constructor resets the engine, puts the gamedata, notifications, card and
 * products managers on one Core object, and blocks until the data is parsed, so every test starts
 * with loaded products and cards.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using Hail.UI;
using UnityEngine;
using Xunit;

namespace Hail.Tests
{
	/// <summary>The store's rules, with the game data the stand-in server hands out.</summary>
	[Collection("Engine")]
	public class StoreTests : IClassFixture<ServerFixture>
	{
		public StoreTests(ServerFixture server)
		{
			Fresh.Engine();
			GameObject core = new GameObject("Core");
			GamedataManager gamedata = core.AddComponent<GamedataManager>();
			// The gamedata manager is registered as IGamedataProvider, so code that looks the
			// provider up through ServiceLocator gets this instance.
			ServiceLocator.Register<IGamedataProvider>(gamedata);
			core.AddComponent<NotificationsManager>();
			core.AddComponent<CardManager>();
			core.AddComponent<ProductsManager>();
			bool loaded = false;
			gamedata.DownloadAndParse(server.Url + "/data/gamedata.json", "hash", "v1", () => loaded = true);
			// Only the completion callback sets the flag, so a test body cannot run before parsing
			// has finished.
			Assert.True(ServerFixture.Pump(() => loaded), "game data not loaded");
		}

		[Fact]
		public void RealMoneyPurchase_IsRefusedUnpaid_AndGrantsNothing()
		{
			InAppPurchaseManager.Initialize("key");
			Product gems = new Product { ID = "gem_pack_small", CurrencyType = (int)Consumables.Types.InAppPurchase, FeaturedItems = new List<ProductDrop>() };
			ResponseError error = null;
			// Drops starts non-null, so the null check below shows that the callback really passed
			// null rather than never running.
			ProductDropWrapper drops = new ProductDropWrapper();

			ProductsManager.Instance.BuyProduct(gems, (e, d) => { error = e; drops = d; });

			Assert.NotNull(error);
			Assert.Null(drops);
		}

		[Fact]
		public void CardShopItem_SoldOutBeforeMaxStack_ElseAvailable()
		{
			// The knight has no accumulated progress and the archers have a very large amount.
			// With three left, the knight is Available and the archers hit MaxStack. With none
			// left, both report SoldOut, so SoldOut is checked ahead of MaxStack.
			CardManager.Instance.UpdateCard(new Card { Cards = new List<UserCard> { new UserCard { ID = "card_knight", Level = 1, Accumulated = 0 }, new UserCard { ID = "card_archers", Level = 1, Accumulated = 100000 } } });
			PrismShopItem Item(string card, int left) => new PrismShopItem { Type = (int)Consumables.Types.Card, Key = card, Quantity = 1, MaxQuantity = left };

			Assert.Equal(StoreProductAvailability.Available, new StoreProduct(Item("card_knight", 3)).Active);
			Assert.Equal(StoreProductAvailability.SoldOut, new StoreProduct(Item("card_knight", 0)).Active);
			Assert.Equal(StoreProductAvailability.MaxStack, new StoreProduct(Item("card_archers", 3)).Active);
			Assert.Equal(StoreProductAvailability.SoldOut, new StoreProduct(Item("card_archers", 0)).Active);
		}
	}
}
