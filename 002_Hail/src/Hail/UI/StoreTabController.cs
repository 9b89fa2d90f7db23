/*
 * Builds and drives the store tab. A StoreController created on Start supplies products and
 * per-section display info, and this component turns each section with products into a prefab
 * display stacked vertically inside Container. Each UpdateView call rebuilds the layout: it
 * destroys displays whose section has become empty, zeroes the container height, then re-stacks
 * the remaining displays with padding and spacing. Tab activation plays the section intros once,
 * later resets the scroll to the top, and may jump to a section named by a pending store
 * notification. Purchase reward effects are played one after another by a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA.Client.Services;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI;
using System.Linq;

namespace Hail.UI
{
	public class StoreTabController : TabViewCell
	{
		[SerializeField]
		private ScrollRect ScrollRect;
		[SerializeField]
		private float ScrollAnimTime = 0.8f;
		[SerializeField]
		private RectTransform Container;
		[SerializeField]
		private float SectionSpacing;
		[SerializeField]
		private Vector2 VerticalPadding;
		[SerializeField]
		private Transform CardFxTarget;

		[SerializeField]
		private LoginPromptController LoginPromptOverlay;

		/// <summary>
		/// Notification ID whose store payload, when it is an int, is read as a Section to scroll
		/// to once the tab is active.
		/// </summary>
		public const string NOTIF_NEW_SPECIAL_ID = "NewSpecial";

        /// <summary>
        /// Stays false until the first activation, which plays each display's intro instead of
        /// resetting the scroll and calling OnReturnToStore.
        /// </summary>
        private bool _introPlayed;
		private StoreController _storeController;
		/// <summary>
		/// Holds one display per section that had products, keyed by section, so RefreshStore
		/// reuses an existing display instead of loading a new prefab and GoToSection can find its
		/// position.
		/// </summary>
		private Dictionary<StoreController.Section, StoreDisplayController> _storeSections = new Dictionary<StoreController.Section, StoreDisplayController>();

		private void Start()
		{
			// While the Rewards hub screen is locked the controller is never created, so the
			// section map stays empty and later activations find nothing to show.
			if (MainHubTabLockedController.IsScreenLocked(MainHubController.HubScreens.Rewards)) return;

			Init();
		}

		public override void OnTabWillBecomeActive()
		{
			base.OnTabWillBecomeActive();

			if (MainHubTabLockedController.IsScreenLocked(MainHubController.HubScreens.Rewards)) return;

			if(!_introPlayed)
			{
                foreach (KeyValuePair<StoreController.Section, StoreDisplayController> pair in _storeSections)
                {
					if (pair.Value != null) pair.Value.OnIntroToStore();
				}
				_introPlayed = true;
				return;
			}

			// A normalized vertical position of 1 is the top of the scroll view, so every return
			// after the first starts at the top.
			if (ScrollRect != null) ScrollRect.verticalNormalizedPosition = 1;

			foreach (KeyValuePair<StoreController.Section, StoreDisplayController> pair in _storeSections)
			{
				if (pair.Value != null) pair.Value.OnReturnToStore();
			}
		}

		public override void OnTabDidBecomeActive()
		{
			base.OnTabDidBecomeActive();
			object defaultTabObj = NotificationsManager.Instance.GetNotificationForID(NotificationType.STORE, NOTIF_NEW_SPECIAL_ID);
			// The payload is boxed; the type test keeps a non-int payload from throwing on the
			// cast. For example, a payload of 3 becomes (Section)3.
			if (defaultTabObj != null && defaultTabObj is int)
			{
				int defaultTab = (int)defaultTabObj;
				StoreController.Section section = (StoreController.Section)defaultTab;
				GoToSection(section);
			}
			// Every store notification is cleared, not only this ID, so the jump happens once per
			// notification rather than on each activation.
			NotificationsManager.Instance.RemoveAllNotifications(NotificationType.STORE);
		}

		private void Init()
		{
			// The controller receives this tab so it can reach back into it; OnDestroy releases it
			// again through CleanReferences.
			_storeController = new StoreController(this);
			_storeController.GetStore();

			if (LoginPromptOverlay != null)
			{
				// The first callback only hides the overlay; the second asks the same controller
				// to fetch the store again, passing true.
				LoginPromptOverlay.Init(() =>
				{
					LoginPromptOverlay.gameObject.SetActive(false);
				},
				() =>
				{
					_storeController.GetStore(true);
				});
				// Initial visibility comes from LoginPromptController.ShouldShow rather than from
				// the scene state.
				LoginPromptOverlay.gameObject.SetActive(LoginPromptController.ShouldShow());
			}
		}

        private void RefreshStore()
		{
			// Every Section value, None included, in enum order; that order becomes the
			// top-to-bottom order of the stacked displays.
			List<StoreController.Section> sections = Enum.GetValues(typeof(StoreController.Section)).Cast<StoreController.Section>().ToList();
			// ClearStore must run first. It drops emptied sections from this list and zeroes the
			// container height that CreateSectionDisplays then grows.
			ClearStore(sections);
			CreateSectionDisplays(sections);
		}
		
		public void UpdateView()
		{
			RefreshStore();
		}

		private bool ValidList(List<StoreProduct> list)
		{
			return (list != null && list.Count > 0);
		}

		private void ClearStore(List<StoreController.Section> sections)
		{
			if (_storeController == null) return;

			// Walking backwards keeps the remaining indices valid when an entry is removed. A
			// section without products that also has no display stays in the list, and
			// CreateSectionDisplays skips it later.
			for (int i = sections.Count - 1; i >= 0; --i)
			{
				var activeProducts = _storeController.GetProductsForSection(sections[i]);
				if (ValidList(activeProducts)) continue;

				if (_storeSections.ContainsKey(sections[i]))
				{
					Destroy(_storeSections[sections[i]].gameObject);
					_storeSections.Remove(sections[i]);
					sections.Remove(sections[i]);
				}
			}

			// The height restarts at zero so re-stacking does not add onto the previous layout's
			// height.
			RectTransform containerRect = Container;
			if (containerRect != null)
			{
				Vector2 size = containerRect.sizeDelta;
				size.y = 0;
				containerRect.sizeDelta = size;
			}
		}

		private void CreateSectionDisplays(List<StoreController.Section> sections)
		{
			// The lowercased section name is appended, so Subscriptions loads
			// pf_store_display_subscriptions unless the section info supplies its own Prefab name.
			string path = "Hail/4.0_Store/SectionDisplays/pf_store_display_";
			RectTransform containerRect = Container;
			Vector2 size = containerRect.sizeDelta;
			// VerticalPadding.x is the top margin; VerticalPadding.y, added after the loop, is the
			// bottom margin.
			size.y += VerticalPadding.x;
			containerRect.sizeDelta = size;

            for (int i = 0; i < sections.Count; i++)
			{
				// None is skipped even when it has products.
				if (sections[i] == StoreController.Section.None) { continue; }
				StoreDisplayController.ViewConfig config = BuildViewConfigForSection(sections[i]);
				if (!ValidList(config.Products)) continue;
                // Displays already in the map are kept and only repositioned and re-initialised.
                if (!_storeSections.ContainsKey(sections[i]))
				{
					var name = sections[i].ToString().ToLower();
                    if (!String.IsNullOrEmpty(config.Prefab))
                    {
                        name = config.Prefab;
                    }
					var displayObject = UIPrefabsManager.Load<StoreDisplayController>(path + name);
					_storeSections.Add(sections[i], displayObject);
				}
				// Placement uses the height accumulated so far, so sections stack in list order.
				ParentDisplayGroup(_storeSections[sections[i]].RectTransform, containerRect);
				config.Section = sections[i];
				_storeSections[sections[i]].Init(config);
			}
			size = containerRect.sizeDelta;
			size.y += VerticalPadding.y;
			containerRect.sizeDelta = size;
		}

		/// <summary>
		/// Subscriptions gets the SubscriptionViewConfig subtype carrying the active subscription,
		/// days left and next claim time. Every section then gets its products and, when the
		/// controller has SectionInfo for it, the prefab override, texts, header image, expiry
		/// timestamp and expiry callback.
		/// </summary>
		private StoreDisplayController.ViewConfig BuildViewConfigForSection(StoreController.Section section)
		{
			StoreDisplayController.ViewConfig config = null;

			if (section == StoreController.Section.Subscriptions)
			{
				config = new StoreSubscriptionsDisplayController.SubscriptionViewConfig()
				{
					ActiveSubscription = _storeController.GetActiveSubscription(),
					SubscriptionDaysLeft = _storeController.GetSubscriptionDaysRemaining(),
					SubscriptionNextClaimAt = _storeController.GetActiveSubscriptionNextClaimTime()
				};
			}
			else{
				config = new StoreDisplayController.ViewConfig();
			}

			config.Products = _storeController.GetProductsForSection(section);

            StoreController.SectionInfo displayInfo = _storeController.GetDisplayInfoSection(section);
			if (displayInfo != null)
			{
				config.Prefab = displayInfo.Prefab;
				config.HeaderTxt = displayInfo.Title;
				config.DescriptionTxt = displayInfo.Message;
				config.HeaderImagePath = displayInfo.HeaderImage;
				config.ExpireTimestamp = displayInfo.ExpireTimestamp;
				config.OnTimerExpired = displayInfo.OnTimerExpire;
				config.InfoTxt = displayInfo.Info;
			}
			config.Section = section;
			return config;
		}

		/// <summary>
		/// Places a display at the current bottom of the container and grows the container by the
		/// display's height plus SectionSpacing. For example, with a top padding of 20, a 300-high
		/// first section and spacing 10, the first section sits at y = -20 and the second at y =
		/// -330.
		/// </summary>
		private void ParentDisplayGroup(RectTransform group, RectTransform containerRect)
		{
			// Passing false for worldPositionStays keeps the prefab's local layout instead of
			// preserving its world position.
			group.transform.SetParent(Container, false);
			group.anchoredPosition = new Vector2(0f, -containerRect.sizeDelta.y);
			Vector2 size = containerRect.sizeDelta;
			size.y += group.sizeDelta.y + SectionSpacing;
			containerRect.sizeDelta = size;
		}

		/// <summary>
		/// Describes one reward effect. A non-empty cardId takes precedence over calloutText; with
		/// neither set, Amount flies as currency of FxType.
		/// </summary>
		public class StoreDropFXConfig
		{
			public int Amount;
			public GlobalTopBarController.FXStatType FxType;
			public string cardId = string.Empty;
			public string calloutText = string.Empty;
		}

		public void ShowFXForDrops(List<StoreDropFXConfig> configs, Vector3 pos)
		{
			StartCoroutine(ShowFXForDropsRoutine(configs, pos));
		}

		/// <summary>
		/// Plays the configs strictly one after another. Each branch's completion callback clears
		/// wait, and the loop does not advance until it has. An empty list ends the routine at
		/// once.
		/// </summary>
		private IEnumerator ShowFXForDropsRoutine(List<StoreDropFXConfig> configs, Vector3 pos)
		{
			bool wait = false;
			for(int i = 0; i < configs.Count; i++)
			{
				wait = true;
				GlobalTopBarController.FXStatType fxType = configs[i].FxType;
				Color txtColor = Color.white;

				if (!String.IsNullOrEmpty(configs[i].cardId))
				{
					CardModel cardModel = GamedataProvider.Gamedata.Cards.GetCardModelByID(configs[i].cardId);
					FlyingIconSpawnerController spawner = UIPrefabsManager.Load<FlyingIconSpawnerController>("Hail/0.0_Global/FlyingObjectSpawner");
					WindowsManager.AddToCanvas(spawner.gameObject, UILayer.SCREEN);
					// Spawns Amount icons flying from pos to CardFxTarget next to the "+Amount
					// name" callout; only the callout's completion releases the wait.
					spawner.SpawnObjects(configs[i].Amount, pos, CardFxTarget.transform.position, "Hail/CommonIcons/PVP/pf_icon_pvp_star_chest", null, null, -1f, 0.1f, "_card");
					GlobalCalloutsController.ShowCallout("+" + configs[i].Amount + " " + cardModel.GetLocalizedName(), txtColor, pos, "Hail/0.0_Global/HudTextCallout", () =>
					{
						wait = false;
					});
				}
				else if (!String.IsNullOrEmpty(configs[i].calloutText))
				{
					GlobalCalloutsController.ShowCallout(configs[i].calloutText, txtColor, pos, "Hail/0.0_Global/HudTextCallout", () =>
					{
						wait = false;
					});
				}
				else
				{
					// Only soft and hard currency get a currency text colour; every other type
					// stays white.
					if (fxType == GlobalTopBarController.FXStatType.SoftCurrency)
					{
						txtColor = global::UI.UIColorsHelper.GetCurrencyColor(Types.SoftCurrency);
					}
					else if (fxType == GlobalTopBarController.FXStatType.HardCurrency)
					{
						txtColor = global::UI.UIColorsHelper.GetCurrencyColor(Types.HardCurrency);
					}

					GlobalTopBarController.PlayCurrencyFlySequence(configs[i].Amount, txtColor, pos, fxType, () =>
					{
						wait = false;
					});
				}

				while (wait)
				{
					yield return null;
				}
			}
		}

        /// <summary>
        /// Scrolls so the section's top lands just below the global top bar, clamped to the
        /// scrollable range. For example, a section at y = -900 with a 120-high top bar targets
        /// 780; with 2000 of content in a 1200 viewport the range is 0 to 800, so 780 stands.
        /// Sections without a display are ignored.
        /// </summary>
        public void GoToSection(StoreController.Section section)
		{
            if (_storeSections.ContainsKey(section))
			{
				var displayController = _storeSections[section];
				float scrollPos = Mathf.Abs(displayController.RectTransform.anchoredPosition.y) - GlobalTopBarController.GetSize().y;
				float maxScrollY = (ScrollRect.content.sizeDelta.y - ScrollRect.viewport.rect.size.y);
				scrollPos = Mathf.Clamp(scrollPos, 0, maxScrollY);
				// The ScrollRect is disabled for the length of the tween so its own dragging and
				// inertia do not act on the animated position.
				LeanTween.value(gameObject, UpdateScrollContentPos, ScrollRect.content.anchoredPosition.y, scrollPos, ScrollAnimTime).setEaseOutBack().setOnStart(()=>
				{
					ScrollRect.enabled = false;
				}).setOnComplete(()=>
				{
					ScrollRect.enabled = true;
				});

            }
        }

		private void UpdateScrollContentPos(float newPos)
		{
			var currentPos = ScrollRect.content.anchoredPosition;
			currentPos.y = newPos;
			ScrollRect.content.anchoredPosition = currentPos;
			// onValueChanged is raised here so listeners receive each tweened position.
			ScrollRect.onValueChanged.Invoke(ScrollRect.normalizedPosition);
		}

		private void OnDestroy()
		{
			if (_storeController != null)
			{
				// Releases the controller's references to this tab before the tab is destroyed.
				_storeController.CleanReferences();
				_storeController = null;
			}
		}
	}
}
