/*
 * A popup offering a free chest upgrade. It shows the upgrade product's icon and forwards the
 * accept and deny taps to callbacks set through Init.
 */
using System;
using BELNEZA.Keystone.Services;
using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Keystone.UI;

namespace Hail.UI
{
	public class FreeChestUpgradePopupController : WindowController
	{
		[SerializeField] private Image _Image;

		[SerializeField] private ButtonBaseController _DenyBtn;
		[SerializeField] private ButtonBaseController _AcceptBtn;

		private Action _onClickWatch;
		private Action _onClickDeny;

		protected override void Start() {
			base.Start();

			var myLeagueTier = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.League;
			var itemId = GamedataProvider.Gamedata.Constants.GetStringConstant("fyber_upgrade_product");
			string type = "bronze";
			// The icon name is the product id up to its last underscore. An id with no underscore
			// keeps bronze.
			var lastIndex = itemId.LastIndexOf('_');
			if (lastIndex >= 0) {
				type = itemId.Substring(0, lastIndex);
			}
			
			if (_Image != null) {
				_Image.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/PVP/pf_icon_" + type);
			}
		}

		public void Init(Action onClickWatch, Action onClickDeny) {
			_onClickWatch = onClickWatch;
			_onClickDeny = onClickDeny;
		}

		public void OnClickDeny() {
			if (_onClickDeny != null) {
				_onClickDeny();
			}
			Close();
		}

		/// <summary>
		/// Both buttons are disabled to block repeat taps while the caller's request runs. The
		/// popup does not close itself here, so the accept callback must close it.
		/// </summary>
		public void OnClickWatch() {

			if (_DenyBtn != null) {
				_DenyBtn.Interactable = false;
			}
			if (_AcceptBtn != null) {
				_AcceptBtn.Interactable = false;
			}
			
			if (_onClickWatch != null) {
				_onClickWatch();
			}
		}
	}
}
