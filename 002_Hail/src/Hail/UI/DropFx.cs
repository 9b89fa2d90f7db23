/*
 * Turns reward consumables into DropFXConfig entries and plays them one at a time near a screen
 * position. Currency entries carry no callout text and fly to the top bar; every other type
 * becomes a text callout. Each routine sets a shared wait flag before an effect and lets the
 * effect's completion callback clear it. It polls once per frame until the flag clears, and calls
 * the caller's callback after the last entry. One ShowFXForDrops pair works with a given
 * PopupTopBarContainer; the other finds the overlay HUD's GlobalTopBarController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class DropFx
    {
        /// <summary>
        /// calloutText decides the display path: empty means a currency fly sequence using Amount
        /// and FxType, non-empty means a text callout.
        /// </summary>
        public class DropFXConfig
        {
            public string calloutText = string.Empty;
            public int Amount;
            public GlobalTopBarController.FXStatType FxType;
        }

        public static DropFXConfig CreateFxConfigForConsumable(IConsumable consumable)
        {
            // Example for a non-currency item: a quantity of 5 with localized name N gives "+ 5
            // N"; cards and tournament tokens prefix that with a currency sprite tag.
            var type = consumable.ConsumableType();
            var amount = consumable.GetQuantity();

            switch (type)
            {
                case Consumables.Types.HardCurrency:
                    // FxType is read only for entries without callout text, so the other cases
                    // leave it at its default.
                    return new DropFXConfig() {Amount = amount, FxType = GlobalTopBarController.FXStatType.HardCurrency};
                case Consumables.Types.SoftCurrency:
                    return new DropFXConfig() {Amount = amount, FxType = GlobalTopBarController.FXStatType.SoftCurrency};
                case Consumables.Types.Card:
                    return new DropFXConfig() {Amount = amount, calloutText = "<sprite=\"currency\" index=15> + " + amount + " " + consumable.GetLocalizedName()};
                case Consumables.Types.Recipe:
                {
                    var consumableId = consumable.GetID();
                    // Recipes are told apart by ID: any ID containing "tournament_token" gets the
                    // sprite prefix, while a null or empty ID falls through to plain text.
                    if (!string.IsNullOrEmpty(consumableId) && consumableId.Contains("tournament_token"))
                    {
                        return new DropFXConfig() {Amount = amount, calloutText = "<sprite=\"currency\" index=4> + " + amount + " " + consumable.GetLocalizedName()};
                    }

                    return new DropFXConfig() {Amount = amount, calloutText = "+ " + amount + " " + consumable.GetLocalizedName()};
                }
                default:
                    return new DropFXConfig() {Amount = amount, calloutText = "+ " + amount + " " + consumable.GetLocalizedName()};
            }
        }

        /// <summary>
        /// Three overloads exist because List&lt;T&gt; is not covariant; each maps items one-to-one
        /// in order, with GiftItem and ProductDrop accepted as IConsumable.
        /// </summary>
        public static List<DropFXConfig> CreateFxConfigsForDrops(List<IConsumable> drops)
        {
            var configs = new List<DropFXConfig>();
            for (var i = 0; i < drops.Count; i++)
            {
                configs.Add(CreateFxConfigForConsumable(drops[i]));
            }

            return configs;
        }

        public static List<DropFXConfig> CreateFxConfigsForDrops(List<GiftItem> drops)
        {
            var configs = new List<DropFXConfig>();
            for (var i = 0; i < drops.Count; i++)
            {
                configs.Add(CreateFxConfigForConsumable(drops[i]));
            }

            return configs;
        }

        public static List<DropFXConfig> CreateFxConfigsForDrops(List<ProductDrop> drops)
        {
            var configs = new List<DropFXConfig>();
            for (var i = 0; i < drops.Count; i++)
            {
                configs.Add(CreateFxConfigForConsumable(drops[i]));
            }

            return configs;
        }

        public static void ShowFXForDrops(PopupTopBarContainer topBar, List<DropFXConfig> configs, Vector3 pos, Action callback)
        {
            // Without a top bar no effect plays, but the callback still runs at once so callers
            // are not left waiting.
            if (topBar == null)
            {
                if (callback != null)
                {
                    callback();
                }

                return;
            }

            // The routine runs on topBar, so it lasts only while that object stays active.
            topBar.StartCoroutine(ShowFXForDropsRoutine(topBar, configs, pos, callback));
        }

        private static IEnumerator ShowFXForDropsRoutine(PopupTopBarContainer topBar, List<DropFXConfig> configs, Vector3 pos, Action callback)
        {
            // The completion lambdas capture wait; setting it true before each effect and clearing
            // it in the callback makes the loop below hold until that effect ends, and a callback
            // that fires synchronously clears it first so the loop is skipped.
            var wait = false;

            for (var i = 0; i < configs.Count; i++)
            {
                wait = true;

                var fxType = configs[i].FxType;
                // Callouts keep white text; currency flights take their currency color, with white
                // as the fallback.
                var txtColor = Color.white;
                if (!string.IsNullOrEmpty(configs[i].calloutText))
                {
                    GlobalCalloutsController.ShowCallout(configs[i].calloutText, txtColor, pos, "Hail/0.0_Global/HudTextCallout", () =>
                    {
                        wait = false;
                    });
                }
                else
                {
                    if (fxType == GlobalTopBarController.FXStatType.SoftCurrency)
                    {
                        txtColor = UIColorsHelper.GetCurrencyColor(Consumables.Types.SoftCurrency, Color.white);
                    }
                    else if (fxType == GlobalTopBarController.FXStatType.HardCurrency)
                    {
                        txtColor = UIColorsHelper.GetCurrencyColor(Consumables.Types.HardCurrency, Color.white);
                    }

                    if (topBar != null)
                    {
                        topBar.PlayCurrencyFlySequence(configs[i].Amount, txtColor, pos, fxType, () =>
                        {
                            wait = false;
                        });
                    }
                    else
                    {
                        wait = false;
                    }
                }

                while (wait)
                {
                    yield return null;
                }
            }

            // With an empty list this runs before StartCoroutine returns, because a coroutine runs
            // synchronously up to its first yield.
            if (callback != null)
            {
                callback();
            }
        }

        public static void ShowFXForDrops(List<DropFXConfig> configs, Vector3 pos, Action callback)
        {
            // Uses the top bar of the GlobalHudController on the overlay layer; the matching
            // routine plays currency through the static GlobalTopBarController helper instead of a
            // container method.
            var topBar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
            if (topBar == null)
            {
                if (callback != null)
                {
                    callback();
                }

                return;
            }

            topBar.StartCoroutine(ShowFXForDropsRoutine(topBar, configs, pos, callback));
        }


        /// <summary>
        /// Same sequencing as the PopupTopBarContainer routine, differing only in which
        /// fly-sequence call it makes.
        /// </summary>
        private static IEnumerator ShowFXForDropsRoutine(GlobalTopBarController topBar, List<DropFXConfig> configs, Vector3 pos, Action callback)
        {
            var wait = false;

            for (var i = 0; i < configs.Count; i++)
            {
                wait = true;

                var fxType = configs[i].FxType;
                var txtColor = Color.white;
                if (!string.IsNullOrEmpty(configs[i].calloutText))
                {
                    GlobalCalloutsController.ShowCallout(configs[i].calloutText, txtColor, pos, "Hail/0.0_Global/HudTextCallout", () =>
                    {
                        wait = false;
                    });
                }
                else
                {
                    if (fxType == GlobalTopBarController.FXStatType.SoftCurrency)
                    {
                        txtColor = UIColorsHelper.GetCurrencyColor(Consumables.Types.SoftCurrency, Color.white);
                    }
                    else if (fxType == GlobalTopBarController.FXStatType.HardCurrency)
                    {
                        txtColor = UIColorsHelper.GetCurrencyColor(Consumables.Types.HardCurrency, Color.white);
                    }

                    if (topBar != null)
                    {
                        GlobalTopBarController.PlayCurrencyFlySequenceForTopBar(topBar, configs[i].Amount, txtColor, pos, fxType, () =>
                        {
                            wait = false;
                        });
                    }
                    else
                    {
                        wait = false;
                    }
                }

                while (wait)
                {
                    yield return null;
                }
            }

            if (callback != null)
            {
                callback();
            }
        }
    }
}
