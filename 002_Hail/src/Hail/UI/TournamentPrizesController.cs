/*
 * Popup that lists tournament prizes per win count through a delegated scroll view. Init looks up
 * one product per win count from 0 to MaxWins and turns each chest into a prize cell config. The
 * delegate methods then serve these configs to cells by index. Scrolling is disabled in Awake and
 * enabled once the window intro finishes.
 */
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class TournamentPrizesController : WindowController, IScrollViewDelegate
    {
        [UnityEngine.SerializeField]
        private BELNEZA.Keystone.UI.ScrollView  _ScrollView;

        private ScrollRect _scrollRect;
        /// <summary>
        /// Holds one entry per win count that has both a product and chest data. Init only appends
        /// to it.
        /// </summary>
        private System.Collections.Generic.List<TournamentPrizeCellController.Config> _prizeCellConfigs = new System.Collections.Generic.List<TournamentPrizeCellController.Config>();

        protected override void Awake()
        {
            // Makes the scroll view ask this controller for the cell count, cell path and cell
            // contents.
            _ScrollView.Delegate = this;
            _scrollRect = _ScrollView.GetComponent<ScrollRect>();
            // Turn scroll view off while we're entering
            if (_scrollRect != null)
            {
                _scrollRect.enabled = false;
            }
        }

        protected override void OnWindowIntroComplete()
        {
            if (_scrollRect != null)
            {
                _scrollRect.enabled = true;
            }
        }

        public void Init(TournamentData tournamentData)
        {
            if (tournamentData == null || string.IsNullOrEmpty(tournamentData.ProductReward))
            {
                return;
            }

            // The bound is inclusive, so MaxWins 7 checks eight ids, from ProductReward + "_0" to
            // ProductReward + "_7". Win counts with no product or no chest are skipped, so a list
            // index is not always the win count.
            for (int i = 0; i <= tournamentData.MaxWins; ++i)
            {
                Product p = ProductsManager.Instance.GetProductById(tournamentData.ProductReward + "_" + i);
                if (p == null)
                {
                    continue;
                }

                ChestData chestData = ChestData.GetChestDataForProduct(p);
                if (chestData == null)
                {
                    continue;
                }

                var config = new TournamentPrizeCellController.Config();
                // The wins text is the localized format filled with i, and the cards text is the
                // chest's total card count.
                config.Wins = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_PRIZES_WINS"), i);
                config.Currency = chestData.SoftCurrency;
                config.Cards    = chestData.TotalCards.ToString();
                if (chestData.GuaranteedCountForRarity != null)
                {
                    config.RarityConfigs = new System.Collections.Generic.List<TournamentPrizeCellController.Config.RarityConfig>();
                    // Array position r becomes RarityConfig.Rarity, so positions in
                    // GuaranteedCountForRarity must line up with the rarity enum values.
                    for (int r = 0; r < chestData.GuaranteedCountForRarity.Length; ++r)
                    {
                        var rarityConfig = new TournamentPrizeCellController.Config.RarityConfig();
                        rarityConfig.Rarity = r;
                        rarityConfig.Amount = chestData.GuaranteedCountForRarity[r];
                        config.RarityConfigs.Add(rarityConfig);
                    }
                }
                
                _prizeCellConfigs.Add(config);
            }
        }
        
        ///////////////////////////// SCROLL VIEW DELEGATE ///////////////////////////
        
        public int CellCount()
        {
            return _prizeCellConfigs.Count;
        }

        public string GetCellPath(int index)
        {
            // Every row uses the same cell prefab, whatever the index.
            return "Hail/10.0_Tournament/PrizeCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            var prizeCell = cell.GetComponent<TournamentPrizeCellController>();
            if (prizeCell != null)
            {
                // The index must be in the range 0 to CellCount() - 1, since it reads the config
                // list directly.
                prizeCell.Init(_prizeCellConfigs[index]);
            }
        }
    }
}
