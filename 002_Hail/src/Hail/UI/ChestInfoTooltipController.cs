using BELNEZA.Client;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// The chest contents tooltip opened from chest info buttons; one is open at a time.
	/// </summary>
	public class ChestInfoTooltipController : ChestContentsTooltipController
	{
		private static ChestInfoTooltipController _current;

		public static void OpenChestInfoTooltip(string chestId, ChestData contents, Vector3 position, UILayer layer)
		{
			CloseCurrentTooltip();
			_current = UIPrefabsManager.Load<ChestInfoTooltipController>(Constants.CHEST_CONTENTS_TOOLTIP);
			if (_current == null) return;
			_current.Init(chestId, contents);
			ShowTooltip(_current, position, layer);
		}

		public static void CloseCurrentTooltip()
		{
			if (_current != null)
			{
				CloseTooltip(_current);
				_current = null;
			}
		}
	}
}
