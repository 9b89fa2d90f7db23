/*
 * Lists the rewards set for a live event. Init loads the reward list from gamedata by the event's
 * data id and marks the scroll view dirty, and the ScrollView then pulls CellCount and SetCell
 * from this delegate to fill one reward cell per entry.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using UnityEngine;
using BELNEZA.Client.Service;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using BELNEZA.Client.Gamedata;
using BELNEZA.Logging;
using BELNEZA.Client.Model;
using BELNEZA.DarkTonic.MasterAudio;
using BELNEZA.Keystone.UI;

namespace Hail.UI {
	public class LiveEventTabRewards : TabViewCell, IScrollViewDelegate {

		[SerializeField]
		private ScrollView _ScrollView = null;

		private LiveOpsEvent _liveEvent = null;
		private List<LiveOpsEventRewardData> _rewardsList = new List<LiveOpsEventRewardData>();

		[HideInInspector]
		public bool Initialized = false;

		private void Awake() {
			if(_ScrollView != null) {
				_ScrollView.Delegate = this;
			}
		}

		/// <summary>
		/// The view controller clears Initialized and calls Init only when it is false, so the list
		/// reloads once per controller Init.
		/// </summary>
		public void Init(LiveOpsEvent liveEvent) {
			_liveEvent = liveEvent;
			_rewardsList = GamedataProvider.Gamedata.LiveOpsEventsRewards.GetRewardsForEventId(liveEvent.GetEventData().Id);

			if(_ScrollView != null) {
				_ScrollView.SetDirty();
			}
			Initialized = true;
		}

		#region ScrollView
		public int CellCount() {
			return _rewardsList.Count;
		}

		public string GetCellPath(int index) {
			return "Hail/14.0_Events/EventRewardsCell";
		}

		public void SetCell(int index, ScrollViewCell cell) {
			// Cells that are not a LiveEventRewardsCell are left untouched.
			var rewardCell = cell as LiveEventRewardsCell;
			if(rewardCell != null) {
				rewardCell.Init(_rewardsList[index]);
			}
		}
		#endregion

	}
}
