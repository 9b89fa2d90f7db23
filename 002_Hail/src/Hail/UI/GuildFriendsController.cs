/*
 * Lists the player's Facebook friends in a scroll view and serves as that view's data source. If
 * the player is not logged in to Facebook when the component is enabled, a connect prompt is shown
 * instead. Connecting through OnClickConnect hides the prompt and loads the list.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	public class GuildFriendsController : UIMonoBehaviour, BELNEZA.Keystone.UI.SimpleScrollView.ISimpleScrollViewDelegate
	{
		// Reference
		[SerializeField] private SimpleScrollView _FriendsScrollView;
		[SerializeField] private GameObject _ConnectGroup;
		[SerializeField] private TMPro.TextMeshProUGUI _FriendsOnline;

		private List<UserLeaderboardInfo> _friends = new List<UserLeaderboardInfo>();

		// Initialize Members when we’re ready to go
		private void Awake()
		{
			_FriendsScrollView.Delegate = this;
		}

		// Initialize members of the class that have OnEnable behavior
		private void OnEnable()
		{
			// Returns early after showing the prompt, so the list is only requested once a
			// Facebook session exists.
			if (!FB.IsLoggedIn)
			{
				if (!_ConnectGroup.activeSelf)
				{
					_ConnectGroup.SetActive(true);
				}
				return;
			}
			SetUpFriendsList();
		}

		public void OnClickConnect()
		{
			BELNEZA.Client.ClientManager.Instance.ConnectFacebookAccount(err =>
			{
				if (err != null)
				{
					return;
				}
				_ConnectGroup.SetActive(false);
				SetUpFriendsList();
			});
		}

		private void SetUpFriendsList()
		{
			// On error the previous list is kept. On success the list is replaced and the scroll
			// view is marked dirty, so it rebuilds its cells from CellCount and SetCell.
			BELNEZA.Client.ClientManager.Instance.GetFacebookFriendsLeaderboard((err, friends) =>
			{
				if (err != null)
				{
					return;
				}
				_friends = friends;
				_FriendsScrollView.SetDirty();
			}, 0);
		}

		// ScrollView Delegates
		public int CellCount()
		{
			return _friends.Count;
		}

		public string GetCellPath(int index)
		{
			return "Hail/2.0_MainHub/Guilds/FriendCell";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			// Cells without a FriendCellController are left as they are.
			FriendCellController friend = cell.GetComponent<FriendCellController>();
			if (friend != null)
			{
				friend.Init(_friends[index]);
			}
		}

		public Vector2 GetCellSize(int index)
		{
			//size is auto
			return Vector2.zero;
		}
	}
}
