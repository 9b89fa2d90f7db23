/*
 * Feeds the tournament list's ScrollView as its delegate. Init builds one cell config per
 * tournament reported as available, pairing each schedule with its gamedata row through
 * GamedataID. The ScrollView then asks for the count, the prefab path and the setup of each cell.
 * Until Init runs, the list reports zero cells.
 */
using System;
using System.Collections.Generic;
using Hail.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;
using BELNEZA.Client.Model;
using Hail.CMS.Assets;
using BELNEZA.Keystone;

namespace Hail.UI
{
    public class TournamentListController : UIMonoBehaviour, IScrollViewDelegate
    {
        [SerializeField] private ScrollView _ScrollView;

        private Action<TournamentJoinConfig> _onJoin;

        private List<TournamentListCellController.TournamentListCellConfig> _tournamentCellConfigs = new List<TournamentListCellController.TournamentListCellConfig>();

        private void Awake()
        {
            if (_ScrollView != null)
            {
                _ScrollView.Delegate = this;
            }
        }

        /// <summary>
        /// Rebuilds the configs from scratch on each call, so calling it again does not duplicate
        /// rows.
        /// </summary>
        public void Init(Action<TournamentJoinConfig> onJoin)
        {
            _onJoin = onJoin;
            _tournamentCellConfigs.Clear();
            
            List<TournamentConfig> tournamentConfigs = TournamentManager.Instance.GetAvailableTournaments();
            for (int i = 0; i < tournamentConfigs.Count; i++)
            {
                _tournamentCellConfigs.Add(new TournamentListCellController.TournamentListCellConfig
                {
                    Tournament = GamedataManager.Instance.Gamedata.TournamentData.FindByPK(tournamentConfigs[i].GamedataID),
                    TournamentConfig = tournamentConfigs[i],
                });
            }
        }

        public int CellCount()
        {
            return _tournamentCellConfigs.Count;
        }

        /// <summary>
        /// Every index uses the same cell prefab.
        /// </summary>
        public string GetCellPath(int index)
        {
            return "Hail/10.0_Tournament/TournamentCell_Timer";
        }

        /// <summary>
        /// Cells without a TournamentListCellController component are left as they are.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            TournamentListCellController tournamentCell = cell.GetComponent<TournamentListCellController>();
            if (tournamentCell != null)
            {
                tournamentCell.Init(_tournamentCellConfigs[index], _onJoin);
            }
        }
    }
}
