/*
 * Drives a booted client, logged in on the ServerFixture server, through the store, chests, decks
 * and card levels. Service calls go through the Call helpers, which wait for the callback and
 * return its error and result. UI flows are scripted as HailHost.Program lines ("click", "wait",
 * "type") run by Play. xUnit builds a new instance for each test, so the constructor boots and
 * logs in again every time, and the balances a test reads at its start belong to that login.
 */
using System;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using Hail.UI;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>The store, chests, decks and cards: the started client of a new player against the stand-in server.</summary>
	[Collection("Engine")]
	public class StoreJobTests : IClassFixture<ServerFixture>
	{
		public StoreJobTests(ServerFixture server)
		{
			// Pump's second argument is its time limit. The asserts fail the test if the client
			// data or the hub's battle tab never appear.
			StartTests.Boot(server.Url, StartTests.DeviceWithVeteran(server.Url, "Buyer"));
			Assert.True(ServerFixture.Pump(() => ClientManager.Instance != null && ClientManager.Instance.HasClientDataDownloaded, 60), "not logged in");
			Assert.True(StartTests.Shows("tab: MainHubTab_battle", 60), "not at the hub");
			StartTests.CloseLoginPopups();
		}

		private static ResponseError Call(Action<Action<ResponseError>> send)
		{
			// Adapts a call whose callback reports only an error to the two-argument callback
			// Call<T> takes, with null as the result. Only the error is kept; null means the
			// server accepted.
			return Call<object>(cb => send(e => cb(e, null))).err;
		}

		private static ResponseError Buy(string productId)
		{
			// Buys through ProductsManager by product id. A null error means the purchase went
			// through.
			return Call<ProductDropWrapper>(cb => ProductsManager.Instance.BuyProduct(ProductsManager.Instance.GetProductById(productId), cb)).err;
		}

		private static UserStat Stat { get { return ClientManager.Instance.UserStat; } }

		private static UserCard Card(string id) { return CardManager.Instance.GetUserCardById(id); }

		[Fact]
		public void StoreTab_ShowsItsSections_AndTheStampEventsBarsOfTheLoginsStore()
		{
			Assert.True(ServerFixture.Pump(() => UnityEngine.Object.FindObjectsOfType<StoreDisplayController>().Length >= 5, 20), "store sections not shown");
			// The second assertion's message is the current screen, so a failure shows what was
			// displayed.
			Assert.True(ServerFixture.Pump(() => UnityEngine.Object.FindObjectsOfType<PurchaseProgression>().Length >= 2, 10), HailHost.Program.Show());
		}

		[Fact]
		public void BuyWithGoldAndGems_TheBalanceDropsAndTheItemsArrive_OncePerOneTimeOffer()
		{
			int soft = Stat.SoftCurrency, gems = Stat.TotalPremiumCurrency, giants = Card("card_giant").Accumulated;

			Assert.Null(Buy("offer_starter"));
			Assert.Null(Buy("gold_pack_small"));

			// The expected balances sum both purchases: 250 gold spent and 1000 gained, 20 gems
			// gained and 60 spent, and 4 giant copies received.
			Assert.Equal(soft - 250 + 1000, (int)Stat.SoftCurrency);
			Assert.Equal(gems + 20 - 60, Stat.TotalPremiumCurrency);
			Assert.Equal(giants + 4, Card("card_giant").Accumulated);
			// Buying the one-time starter offer a second time must be refused.
			Assert.NotNull(Buy("offer_starter"));
		}

		[Fact]
		public void RealMoneyProduct_IsRefusedUnpaid_TooLittleCurrencyToo()
		{
			int gems = Stat.TotalPremiumCurrency;

			// The real-money pack is refused without payment, and the gold chest is refused for
			// lack of gems. Neither changes the gem balance.
			Assert.NotNull(Buy("gem_pack_small"));
			Assert.NotNull(Buy("pvp_chest_gold_1"));

			Assert.Equal(gems, Stat.TotalPremiumCurrency);
		}

		[Fact]
		public void CardShop_BuysOneCopyThenAllLeft_ThePopupCountsDownToSoldOut()
		{
			PrismShopItem item = ProductsManager.Instance.PrismShop.Products[0];
			int left = item.MaxQuantity, copies = Card(item.Key).Accumulated, soft = Stat.SoftCurrency;

			// Opens the store, its first card cell and buys one copy. The checkout's count must
			// then drop by one.
			Play("click BtnGlobalMenu(Clone)[0]", "wait 1", "click StoreCellWidget(Clone)[0]", "wait 1", "click Buy");
			Assert.True(ServerFixture.Pump(() => BattleSocialTests.Text("4.2.2_CardCheckout/_CardsLeftAmount") == (left - 1).ToString()), HailHost.Program.Show());
			Play("click BuyMultiple");
			// BuyMultiple buys all the copies left, so the count reads "0". In total MaxQuantity
			// copies cost Price each, e.g. 5 copies at 20 gold take 100 gold.
			Assert.True(ServerFixture.Pump(() => BattleSocialTests.Text("4.2.2_CardCheckout/_CardsLeftAmount") == "0"), HailHost.Program.Show());

			Assert.Equal(copies + left, Card(item.Key).Accumulated);
			Assert.Equal(soft - item.Price * left, (int)Stat.SoftCurrency);
		}

		[Fact]
		public void Chests_TimerSpedUpWithGems_FreeChestTwice()
		{
			Product chest = ProductsManager.Instance.GetProductById("pvp_chest_silver_1");
			int gems = Stat.TotalPremiumCurrency;

			// Starts the silver chest's timer and then opens it with gems before the timer has run
			// out.
			Assert.Null(Call(cb => ProductsManager.Instance.StartPVPChestTimer(chest.RecipeName, chest.ID, cb)));
			var opened = Call<ProductDropWrapper>(cb => ProductsManager.Instance.BuyPVPChestWithTimer(chest, cb));
			Product free = ProductsManager.Instance.GetProductById("free_chest");
			// The free chest's count (the view's lit chests): its tokens, 2 at most, one fewer after each open.
			System.Collections.Generic.List<int> left = new System.Collections.Generic.List<int> { free.Tokens.Total };
			var first = Call<ProductDropWrapper>(cb => ProductsManager.Instance.CallBuyProduct(free, true, null, cb));
			left.Add(free.Tokens.Total);
			var second = Call<ProductDropWrapper>(cb => ProductsManager.Instance.CallBuyProduct(free, true, null, cb));
			left.Add(free.Tokens.Total);
			var third = Call<ProductDropWrapper>(cb => ProductsManager.Instance.CallBuyProduct(free, true, null, cb));

			Assert.NotEmpty(opened.res.Drops);
			// Opening early must cost at least 1 gem and no more than the chest's price.
			Assert.InRange(gems - Stat.TotalPremiumCurrency, 1, chest.Price);
			Assert.NotEmpty(first.res.Drops);
			Assert.Null(second.err);
			// The third free open is refused, and the token counts read before each open are 2, 1
			// and 0.
			Assert.NotNull(third.err);
			Assert.Equal(new[] { 2, 1, 0 }, left);
		}

		[Fact]
		public void Upsell_TooFewGemsGoesToTheStore_TooLittleGoldConvertsGems()
		{
			// Tries to buy a chest with too few gems and follows the upsell to the store. The
			// screen must then show neither the upsell popup nor a loading state.
			Play("click BtnGlobalMenu(Clone)[0]", "wait 1", "click pf_store_display_chests(Clone)/Cells/StoreLargeCellWidget(Clone)", "wait 1", "click Buy", "wait 1", "click GoToStore/Button", "wait 1");
			string shown = HailHost.Program.Show();
			Assert.DoesNotContain("4.3_Upsell", shown);
			Assert.DoesNotContain("[LOADING]", shown);

			// The offer's copies of the shop's rare card (when it is the same card) count before the purchase.
			Play("click pf_store_display_offer(Clone)/Cells/StoreLargeCellWidget(Clone)", "wait 1", "click Buy", "wait 2");
			PrismShopItem rare = ProductsManager.Instance.PrismShop.Products[2];
			int copies = Card(rare.Key).Accumulated, gems = Stat.TotalPremiumCurrency;
			// Buys one copy from the first card cell, closes the checkout, then buys every copy
			// left of the third cell. Convert pays the missing gold with gems.
			Play("click StoreCellWidget(Clone)[0]", "wait 1", "click Buy", "wait 2", "click 4.2.2_CardCheckout/Close", "wait 1",
				"click StoreCellWidget(Clone)[2]", "wait 1", "click BuyMultiple", "wait 1", "click Convert/Button");

			// Every copy of the rare card has arrived, gold is down to 0 and exactly one gem was
			// spent on the conversion.
			Assert.True(ServerFixture.Pump(() => Card(rare.Key).Accumulated == copies + rare.MaxQuantity), HailHost.Program.Show());
			Assert.Equal(0, (int)Stat.SoftCurrency);
			Assert.Equal(gems - 1, Stat.TotalPremiumCurrency);
		}

		[Fact]
		public void PurchaseProgression_ClaimedFromItsBar_TheTopBarShowsTheReward()
		{
			string gold = "pf_store_display_softcurrency(Clone)/Cells/StoreLargeCellWidget(Clone)";
			// Three purchases (the offer and the gold pack twice) come before the claim; the claim
			// needs this progress first.
			Play("click BtnGlobalMenu(Clone)[0]", "wait 1", "click pf_store_display_offer(Clone)/Cells/StoreLargeCellWidget(Clone)", "wait 1", "click Buy", "wait 2",
				"click " + gold, "wait 1", "click Buy", "wait 2", "click " + gold, "wait 1", "click Buy", "wait 2");
			Play("click pf_store_display_softcurrency(Clone)/Progression/PurchaseProgression(Clone)/Claim");

			// After the claim, the top bar's hard-currency value must read "10".
			Assert.True(ServerFixture.Pump(() => BattleSocialTests.Text("GlobalTopBar(Clone)/HardCurrency/Value") == "10"), HailHost.Program.Show());
		}

		/// <summary>Runs the host's lines as the player types them, letting the game run for each wait; each click must find its object.</summary>
		private static void Play(params string[] lines)
		{
			// Each line's output is checked: text beginning "no active object" or "nothing takes"
			// means the line found nothing to act on, and the assert prints it with the screen.
			foreach (string line in lines)
			{
				System.IO.StringWriter output = new System.IO.StringWriter();
				double wait = HailHost.Program.Run(line, output);
				Assert.False(output.ToString().StartsWith("no active object") || output.ToString().StartsWith("nothing takes"), output + HailHost.Program.Show());
				// A positive result is a wait. Pumping with a condition that is never true runs
				// the game for that whole time.
				if (wait > 0) ServerFixture.Pump(() => false, wait);
			}
		}

		[Fact]
		public void Decks_SwitchRenameAndSwapACardIn_TheServerKeepsThem()
		{
			// Precondition: the card to swap in is not equipped yet.
			Assert.False(CardManager.Instance.IsCardEquipped("card_spear_goblins"));

			Play("click BtnGlobalMenu_loadout(Clone)[0]");
			Assert.True(StartTests.Shows("Deck2"), "the decks are not shown");
			// Opens the second deck, renames it "Rush" and moves the first card of the card row
			// into the top slot. It then goes back to the hub so the changes are sent.
			Play("wait 1", "click Deck2[0]", "wait 1",
				"click DeckName[0]", "wait 1", "type _InputField Rush", "click Confirm", "wait 1",
				"click CardRow(Clone)/CharacterCardSlot(Clone)[0]", "click Use[0]", "wait 1",
				"click Top/Slot/CharacterCardSlot(Clone)[0]", "wait 1", "click BtnGlobalMenu(Clone)[0]", "wait 1");
			// The decks are read back from the server, not from the client's copy.
			Deck server = Call<Deck>(cb => ClientManager.Instance.CardService.GetUserDecks(cb)).res;

			Assert.Equal(1, server.SelectedDeck);
			Assert.Equal("Rush", server.Decks[1].Name);
			Assert.Equal("card_spear_goblins", server.Decks[1].Cards[0]);
			Assert.True(CardManager.Instance.IsCardEquipped("card_spear_goblins"));

			// Back on the decks, the switch back to the first deck is kept too.
			Play("click BtnGlobalMenu_loadout(Clone)[0]", "wait 1", "click Deck1[0]", "wait 1", "click BtnGlobalMenu(Clone)[0]", "wait 1");
			// Switching back to the first deck must also be kept by the server: SelectedDeck 0.
			Assert.Equal(0, Call<Deck>(cb => ClientManager.Instance.CardService.GetUserDecks(cb)).res.SelectedDeck);
		}

		[Fact]
		public void Decks_ACardTwiceOrANinthCard_Refused()
		{
			Deck deck = Call<Deck>(cb => ClientManager.Instance.CardService.GetUserDecks(cb)).res;
			// Edits the server's deck in place: the first card repeats the second, which must be
			// refused.
			deck.Decks[0].Cards[0] = deck.Decks[0].Cards[1];
			ResponseError twice = Call(cb => ClientManager.Instance.CardService.UpdateUserDecks(deck, cb));
			// The first card is then replaced with another card and a card is appended, making a
			// ninth, which must also be refused.
			deck.Decks[0].Cards[0] = "card_spear_goblins";
			deck.Decks[0].Cards.Add("card_knight");
			ResponseError nine = Call(cb => ClientManager.Instance.CardService.UpdateUserDecks(deck, cb));

			Assert.NotNull(twice);
			Assert.NotNull(nine);
		}

		[Fact]
		public void LevelUp_WithCopiesAndGold_RefusedWithout()
		{
			Play("click BtnGlobalMenu_loadout(Clone)[0]");
			Assert.True(StartTests.Shows("Deck2"), "the decks are not shown");
			// The top slot's first card is the knight at level 1, and its Upgrade shows "Not
			// enough cards." with the level unchanged.
			Play("wait 1", "click Top/Slot/CharacterCardSlot(Clone)[0]", "click Info[0]", "wait 1", "click Upgrade[0]", "wait 1");
			Assert.Contains("Not enough cards.", HailHost.Program.Show());
			Assert.Equal(1, (int)Card("card_knight").Level);
			Play("click 3.1_CardInfo/Close", "wait 1");

			// The starter offer brings giant copies. The card in the bottom slot, which the test
			// expects to be the giant, can then be upgraded.
			Assert.Null(Buy("offer_starter"));
			int soft = Stat.SoftCurrency;
			// The level-2 cost for a rare card is read before the upgrade, so the gold drop can be
			// checked against it.
			int cost = GamedataManager.Instance.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel(2, GameplayCommon.RarityTypes.Rare);
			Play("click Bottom/Slot/CharacterCardSlot(Clone)[0]", "click Info[0]", "wait 1");
			Assert.DoesNotContain("Not enough cards.", HailHost.Program.Show());
			Play("click Upgrade[0]");

			Assert.True(ServerFixture.Pump(() => Card("card_giant").Level == 2), "the giant did not level up");
			Assert.Equal(soft - cost, (int)Stat.SoftCurrency);
		}

		[Fact]
		public void TowerAndAbilityPickers_Close()
		{
			// Opens and closes the tower picker twice, through the first and the second Change
			// button. Neither popup may be left open.
			Play("click BtnGlobalMenu_loadout(Clone)[0]", "wait 1", "click Change[0]", "wait 1", "click 3.4_SelectTower/Close", "wait 1",
				"click Change[1]", "wait 1", "click 3.4_SelectTower/Close", "wait 1");

			Assert.DoesNotContain("3.4_SelectTower", HailHost.Program.Show());
		}

		[Fact]
		public void CardInfo_ShowsTheCardsStats()
		{
			Play("click BtnGlobalMenu_loadout(Clone)[0]");
			Assert.True(StartTests.Shows("Deck2"), "the decks are not shown");
			Play("wait 1", "click Top/Slot/CharacterCardSlot(Clone)[0]", "click Info[0]", "wait 1");
			CardInfoPopupController info = UnityEngine.Object.FindObjectOfType<CardInfoPopupController>();

			// Reads each stat widget's _ValueText. The top slot's first card must show exactly two
			// stats, "1400" and "160", in that order.
			string[] values = info.GetComponentsInChildren<StatWidgetController>().Select(w => w.transform.Find("_ValueText").GetComponent<TMPro.TMP_Text>().text).ToArray();
			Assert.Equal(new[] { "1400", "160" }, values);
		}
	}
}
