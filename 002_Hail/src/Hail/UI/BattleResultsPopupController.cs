/*
 * Fills the battle results popup with one match history cell, at index 0, built from the given
 * match. Nothing happens if no cell is assigned.
 */
using System;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class BattleResultsPopupController : WindowController
    {
        [SerializeField]
        private MatchHistoryCellController _HistoryCell;

        public void Init(MatchInfo matchInfo)
        {
            if (_HistoryCell != null) {
                MatchHistoryCellController.MatchCellInfo info = new MatchHistoryCellController.MatchCellInfo {
                    Index = 0,
                    matchInfo = matchInfo
                };
                _HistoryCell.Init(info);
            }
        }
    }
}
