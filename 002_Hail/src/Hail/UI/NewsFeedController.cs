/*
 * Drives the scrollable news tab. Each messaging-update event rebuilds the list of readable items
 * and, from pinned items, a set of visual ad configs. It then marks the scroll view dirty so that
 * it pulls rows back through CellCount, GetCellPath and SetCell. When ads are shown, row 0 holds
 * the whole ad group and every news row moves down by one. Tapping an item either follows its cell
 * link or hides the list and opens the detail view, with previous/next callbacks that step through
 * the readable items. Scrolling stays disabled from Awake until the intro-complete event arrives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using System.Collections.Generic;

namespace Hail.UI
{
	public class NewsFeedController : TabViewCell, SimpleScrollView.ISimpleScrollViewDelegate
	{
		[SerializeField] private SimpleScrollView _NewsScrollView;
		[SerializeField] private NewsViewController _NewsView;
		[SerializeField] private GameObject _LoadingWidget;
		[SerializeField] private GameObject _EmptyMessage;

		private List<NewsData> _readableNews = new List<NewsData>();
		private VisualAdsTabsController _VisualAds;
		private ScrollRect _newsScrollRect;

		private bool _showVisualAds = false;
		private List<VisualAdsCellController.VisualAdConfig> _visualAdsList = new List<VisualAdsCellController.VisualAdConfig>();
		private bool _visualAdsInitialized = false;

		private Action<bool> _onOpenReadView;
		private int _currentOpenNews;

		/// <summary>
		/// Reads the gift service's list on every access and returns null when no client manager
		/// instance exists.
		/// </summary>
		private List<NewsData> News
		{
			get
			{
				if (ClientManager.Instance != null) {
					return ClientManager.Instance.GiftService.News;
				}
				return null;
			}
		}

		/// <summary>
		/// The stored callback receives true when the detail view opens in OnReadNews and false in
		/// OnClickBack.
		/// </summary>
		public void Init(PopupTopBarContainer topBar, Action<bool> readViewOpen)
		{
			_onOpenReadView = readViewOpen;
		}

		/// <summary>
		/// The intro-complete listener is registered here rather than in OnEnable and is removed in
		/// OnDestroy, so it stays active while the object is disabled. The ScrollRect is switched
		/// off until ResetScroll turns it back on.
		/// </summary>
		void Awake()
		{
			GameEventsManager.Instance.RegisterListener("ON_MESSAGING_POPUP_INTRO_COMPLETE", ResetScroll);
			_NewsScrollView.Delegate = this;

			Setup();

			_newsScrollRect = _NewsScrollView.GetComponent<ScrollRect>();
			if (_newsScrollRect != null) {
				_newsScrollRect.enabled = false;
			}
		}

		/// <summary>
		/// Turns scrolling back on for the list and, once SetCell has captured the ad group cell,
		/// for the ad group as well.
		/// </summary>
		private void ResetScroll()
		{
			if (_newsScrollRect != null) {
				_newsScrollRect.enabled = true;
			}

			if (_VisualAds != null) {
				_VisualAds.ToggleScroll(true);
			}
		}

		/// <summary>
		/// The update listener only exists while the object is enabled, so updates sent while it is
		/// disabled do not reach GetNews.
		/// </summary>
		void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_MESSAGING_UPDATE", GetNews);
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_MESSAGING_UPDATE", GetNews);
		}

		private void Setup()
		{
			if (_NewsView != null) {
				_NewsView.gameObject.SetActive(false);
			}

			if (_NewsScrollView != null) {
				_NewsScrollView.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The order of steps matters. CheckVisualAds sets _showVisualAds before SetDirty makes the
		/// scroll view query CellCount and SetCell. Clearing _visualAdsInitialized lets the ad
		/// group cell be initialised again during the rebuild.
		/// </summary>
		private void GetNews()
		{
			if (_LoadingWidget != null) {
				_LoadingWidget.SetActive(false);
			}

			if (_EmptyMessage != null) {
				_EmptyMessage.SetActive(News.Count <= 0);
			}

			CheckVisualAds();
			CheckForReadableNews(News);

			if (_NewsScrollView != null) {
				_visualAdsInitialized = false;
				_NewsScrollView.SetDirty();
			}
		}

		/// <summary>
		/// Readable items are those without a cell link, and only they can be paged through in the
		/// detail view. Example: A has a link and B and C do not, so _readableNews becomes [B, C].
		/// </summary>
		private void CheckForReadableNews(List<NewsData> allNews)
		{
			_readableNews.Clear();

			if (News == null) {
				return;
			}

			for (int i = 0; i < allNews.Count; i++)
			{
				if (string.IsNullOrEmpty(GetNewsCellLink(allNews[i])))
				{
					_readableNews.Add(allNews[i]);
				}
			}
		}

		/// <summary>
		/// Runs at most once in practice, because it returns early as soon as any ad configs exist,
		/// so later updates leave the ads unchanged. Pinned items are sorted by PinPriority in
		/// descending order, and a missing payload counts as 0. Example: priorities 2, 5 and no
		/// payload give the order 5, 2, 0.
		/// </summary>
		private void CreateVisualAds(List<NewsData> news)
		{
			if (_visualAdsList.Count > 0) {
				return;
			}

			List<NewsData> filteredNews = new List<NewsData>();
			for (int i = 0; i < news.Count; i++)
			{
				if (news[i].IsPinned) {
					filteredNews.Add(news[i]);
				}
			}

			if (filteredNews.Count > 0) {
				filteredNews.Sort((NewsData a, NewsData b) =>
				{
					int priorityA = 0;
					int priorityB = 0;
					if (a.Payload != null) {
						priorityA = a.Payload.PinPriority;
					}
					if (b.Payload != null) {
						priorityB = b.Payload.PinPriority;
					}

					return priorityB.CompareTo(priorityA);
				});

				for (int i = 0; i < filteredNews.Count; i++)
				{
					VisualAdsCellController.VisualAdConfig config = new VisualAdsCellController.VisualAdConfig();
					// "Generic" stays the layout unless the payload names a non-empty
					// VisualAdLayout.
					config.PrefabPath = "Generic";
					config.HeaderText = filteredNews[i].Title;
					config.SubHeaderText = filteredNews[i].Description;
					config.ImagePath = filteredNews[i].Image;
					config.News = filteredNews[i];
					// Ad taps go through the same OnReadNews path as list cells.
					config.OnClickRead = OnReadNews;
					if (filteredNews[i].Payload != null) {
						config.Buttons = VisualAdsCellController.CreateButtonConfigs(filteredNews[i].Payload.Buttons);
						config.ExpiresAt = filteredNews[i].Payload.Timer;
						if (!string.IsNullOrEmpty(filteredNews[i].Payload.VisualAdLayout)) {
							config.PrefabPath = filteredNews[i].Payload.VisualAdLayout;
						}
					}

					_visualAdsList.Add(config);
				}
			}
		}

		/// <summary>
		/// This is the only place that assigns _showVisualAds, and it only ever sets it to true, so
		/// once ads exist the extra row stays.
		/// </summary>
		private void CheckVisualAds() {
			if (News != null && News.Count > 0) {
				CreateVisualAds(News);
				if (_visualAdsList.Count > 0) {
					_showVisualAds = true;
				}
			}
		}

		/// <summary>
		/// Returns the payload's CellLink, or an empty string when the data, its payload or the
		/// link is missing.
		/// </summary>
		public static string GetNewsCellLink(NewsData data)
		{
			if (data != null && data.Payload != null && !string.IsNullOrEmpty(data.Payload.CellLink)) {
				return data.Payload.CellLink;
			}

			return string.Empty;
		}

		/// <summary>
		/// A non-empty link is followed as a deep link and the detail view is not opened. Otherwise
		/// the previous callback is passed only when the item is not first, and the next callback
		/// only when it is not last. Example: with 3 readable items, opening index 0 gives no
		/// previous callback, and opening index 2 gives no next callback.
		/// </summary>
		private void OnReadNews(NewsData data)
		{
			NotificationsManager.Instance.StoreNewNotification(NotificationType.NEWS, data._id, false);
			string cellLink = GetNewsCellLink(data);
			if (!string.IsNullOrEmpty(cellLink)) {
				DeepLinksManager.GoTo(cellLink);
			} else {
				_currentOpenNews = _readableNews.IndexOf(data);
				if (_NewsScrollView != null) {
					_NewsScrollView.gameObject.SetActive(false);
				}

				if (_NewsView != null) {
					_NewsView.gameObject.SetActive(true);
					Action onClickPrevious = null;
					if (_currentOpenNews > 0) {
						onClickPrevious = OnClickPreviousNews;
					}

					Action onClickNext = null;
					if (_currentOpenNews != _readableNews.Count - 1) {
						onClickNext = OnClickNextNews;
					}

					_NewsView.Init(data, onClickPrevious, onClickNext);
				}

				if (_onOpenReadView != null) {
					_onOpenReadView(true);
				}
			}
		}

		/// <summary>
		/// Steps back by one and wraps to the last item below zero. Example: index 0 with 3 items
		/// goes to index 2.
		/// </summary>
		private void OnClickPreviousNews()
		{
			int newIndex = _currentOpenNews - 1;
			if (newIndex < 0) {
				newIndex = _readableNews.Count - 1;
			}

			OnReadNews(_readableNews[newIndex]);
		}

		/// <summary>
		/// Steps forward by one and wraps to index 0 past the end. Example: index 2 with 3 items
		/// goes to index 0.
		/// </summary>
		private void OnClickNextNews()
		{
			int newIndex = _currentOpenNews + 1;
			if (newIndex >= _readableNews.Count) {
				newIndex = 0;
			}

			OnReadNews(_readableNews[newIndex]);
		}

		/// <summary>
		/// Public entry point for opening an item from outside the list; it goes through the same
		/// OnReadNews logic.
		/// </summary>
		public void ShowNewsView(NewsData data)
		{
			OnReadNews(data);
			NotificationsManager.Instance.StoreNewNotification(NotificationType.NEWS, data._id, false);
		}

		/// <summary>
		/// Restores the list and reports that the read view closed. Setting _currentOpenNews to -1
		/// marks that no item is open.
		/// </summary>
		public void OnClickBack()
		{
			if (_NewsView != null) {
				_NewsView.gameObject.SetActive(false);
			}

			if (_NewsScrollView != null) {
				_NewsScrollView.gameObject.SetActive(true);
			}

			if (_onOpenReadView != null) {
				_onOpenReadView(false);
			}

			_currentOpenNews = -1;
		}

		/// <summary>
		/// Adds one row for the ad group. Example: 4 news items with ads shown give 5 rows.
		/// </summary>
		public int CellCount()
		{
			int count = News.Count;
			if (_showVisualAds) {
				return count + 1;
			}

			return count;
		}

		/// <summary>
		/// Row 0 uses the ad group prefab only while ads are shown; every other row uses the news
		/// cell prefab.
		/// </summary>
		public string GetCellPath(int index)
		{
			if (_showVisualAds && index == 0) {
				return "Hail/5.0_Messaging/MOTD_VisualGroup";
			}
			return "Hail/5.0_Messaging/MOTDNewsCell";
		}

		/// <summary>
		/// With ads shown, row i displays News[i - 1]. Rows index the full News list, not
		/// _readableNews, so linked items appear in the list too. The ad cell reference is kept so
		/// that ResetScroll can re-enable its scrolling.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			if (_showVisualAds) {
				if (index == 0) {
					VisualAdsTabsController visualAdCell = cell as VisualAdsTabsController;
					if (visualAdCell != null && !_visualAdsInitialized) {
						visualAdCell.Init(_visualAdsList);
						_VisualAds = visualAdCell;
					}
				} else {
					NewsCellController newsCell = cell as NewsCellController;
					if (newsCell != null) {
						newsCell.Init(News[index - 1], OnReadNews);
					}
				}
			} else {
				NewsCellController newsCell = cell as NewsCellController;
				if (newsCell != null) {
					newsCell.Init(News[index], OnReadNews);
				}
			}
		}

		/// <summary>
		/// Returns Vector2.zero for every row.
		/// </summary>
		public UnityEngine.Vector2 GetCellSize(int index)
		{
			return UnityEngine.Vector2.zero;
		}

		/// <summary>
		/// Removes the listener that Awake registered and calls ClearDLC on the async image loader
		/// when one exists.
		/// </summary>
		void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener("ON_MESSAGING_POPUP_INTRO_COMPLETE", ResetScroll);

			if (AsyncImageLoaderManager.Instance != null) {
				AsyncImageLoaderManager.Instance.ClearDLC();
			}
		}
	}
}
