/*
 * Builds the bottom menu bar from a list of button configs and sends each selection to that
 * config's click action. Init loads one button prefab per config (with a separate prefab for the
 * loadout id) and applies per-id extras. It then hands all buttons to the toggle group, with this
 * controller as the delegate. Button indexes equal config indexes, which GetTextForIndex,
 * SetCurrent and OnButtonSelected depend on.
 */
namespace Hail.UI
{
	using System.Collections.Generic;
	using BELNEZA.Events;
	using BELNEZA.FTE;
	using BELNEZA.Keystone;
	using BELNEZA.Keystone.UI;
	using UnityEngine;

	public class GlobalBottomBarController : UIMonoBehaviour, IButtonBaseToggleGroupDelegate
	{
		public class BtnConfig
		{
			public string Id = string.Empty;
			public string SpritePath = string.Empty;
			public System.Action ButtonClickAction;
		}

		[SerializeField]
		private Transform _ButtonsContainer = null;
		[SerializeField]
		private ButtonBaseToggleGroup _ToggleGroup = null;

		private List<GlobalBottomBarButtonController> _buttonList = new List<GlobalBottomBarButtonController>();
		private List<BtnConfig> _buttonConfigs = new List<BtnConfig>();

		/// <summary>
		/// Falls back to a component on this object when the serialized field is unassigned, and
		/// caches the result.
		/// </summary>
		public ButtonBaseToggleGroup ToggleGroup
		{
			get
			{
				if (_ToggleGroup == null)
				{
					_ToggleGroup = GetComponent<ButtonBaseToggleGroup>();
				}
				return _ToggleGroup;
			}
		}

		public int count
		{
			get
			{
				return ToggleGroup.ButtonCount;
			}
		}

		public void Init(List<BtnConfig> btnConfigs)
		{
			// Stores the caller's list itself, not a copy, so later changes to it affect index
			// lookups.
			_buttonConfigs = btnConfigs;
			_buttonList.Clear();

			var buttonBaseControllerList = new List<ButtonBaseController>();
			for (var i = 0; i < _buttonConfigs.Count; ++i)
			{
				var prefabPath = "Hail/0.0_Global/BtnGlobalMenu";
				// Ids are compared in lower case, so "Loadout" also selects BtnGlobalMenu_loadout.
				if (_buttonConfigs[i].Id.ToLower().Equals("loadout"))
				{
					prefabPath += "_loadout";
				}

				var button = UIPrefabsManager.Load<GlobalBottomBarButtonController>(prefabPath);
				button.transform.SetParent(_ButtonsContainer, false);
				button.Init(i, null);

				// For the chat button, a guild icon component is added to its child named Icon,
				// and SpritePath is not applied.
				if(_buttonConfigs[i].Id.ToLower().Equals("chat"))
				{
					GameObject iconGo = BELNEZA.Keystone.Utils.FindGameObject("Icon", button.gameObject);
					if(iconGo != null)
					{
						iconGo.AddComponent<PlayerGuildIconController>();
					}
				}
				else
				{
					button.SetImage(_buttonConfigs[i].SpritePath);
				}

				buttonBaseControllerList.Add(button);
				_buttonList.Add(button);

				var ftueComponent = button.GetComponent<FtueComponent>();
				if (ftueComponent != null)
				{
					// Appends the upper-cased id to the prefab's FTUE id, for example the base id
					// plus "REWARDS", so each bar button gets its own id.
					ftueComponent.SetId(ftueComponent.Id + _buttonConfigs[i].Id.ToUpper());
				}

                var notificationsListenerController = button.GetComponent<NotificationsListenerController>();
                if (notificationsListenerController != null)
                {
                    if(_buttonConfigs[i].Id.ToLower().Equals("chat"))
                    {

						notificationsListenerController.NotificationType = NotificationType.CHAT;
                    }
					else if(_buttonConfigs[i].Id.ToLower().Equals("rewards"))
					{
						notificationsListenerController.NotificationType = NotificationType.STORE;
						// When Init runs with a NewSpecial store notification pending, the rewards
						// button is highlighted and shows a tooltip.
						if(NotificationsManager.Instance.GetNotificationsCountForID(NotificationType.STORE, "NewSpecial") > 0)
						{
							button.SetHighlight(true);
							button.ShowTooltip(true, LocalizationProvider.Localize("ID_STORE_TOOLTIP_SPECIAL_OFFER"));
						}
					}
                }

			}

			ToggleGroup.Init(buttonBaseControllerList, this);
		}

		public string GetTextForIndex(int index)
		{
			return _buttonConfigs[index].Id;
		}

		public void SetCurrent(int index)
		{
			ToggleGroup.SelectButton(index);
		}

		// IButtonBaseToggleGroupDelegate ---------------------------------------
		public bool ValidateSelection(int index, ButtonBaseController button)
		{
			return true;
		}

		public void OnButtonSelected(int index, ButtonBaseController button)
		{
			if (_buttonConfigs[index].ButtonClickAction != null)
			{
				_buttonConfigs[index].ButtonClickAction();
			}
		}
		// ----------------------------------------------------------------------
	}
}
