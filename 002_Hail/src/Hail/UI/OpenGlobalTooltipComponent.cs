/*
 * Opens a localized tooltip when OpenGlobalTooltip is called, unless ToggleActive has disabled it.
 * The coroutine either hides the tooltip it opened before, or loads a new one by prefab name,
 * initializes it and shows it one frame later at _Origin's position on the dialogue layer.
 */
using UnityEngine;
using System.Collections;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class OpenGlobalTooltipComponent : UIMonoBehaviour
	{
		#region Inspector Fields
		[SerializeField] private string _TooltipPrefab = "GlobalTooltip";
		[SerializeField] private string _TextLocId;
		[SerializeField] private Transform _Origin;
		[SerializeField] private float _YOffset;
		#endregion


		private bool _active = true;
		private GlobalTooltipController _activeTooltip;

		private void Start()
		{
			_activeTooltip = null;
		}

		public void OpenGlobalTooltip()
		{
			if (!_active)
			{
				return;
			}

			StartCoroutine(OpenTooltipRoutine());
		}

		public void ToggleActive(bool active)
		{
			_active = active;
		}

		private IEnumerator OpenTooltipRoutine()
		{
			if (_activeTooltip != null)
			{
				GlobalTooltipController.HideStatsTooltip();
			}
			else
			{
				var tooltip = UIPrefabsManager.Load<GlobalTooltipController>("Hail/Tooltips/" + _TooltipPrefab);
				if (tooltip != null)
				{
					tooltip.YOffset = _YOffset;
					if (_Origin == null)
					{
						// Falls back to this object's own transform when no origin was assigned.
						_Origin = this.transform;
					}
					tooltip.Init(LocalizationProvider.Localize(_TextLocId));

					yield return null;

					GlobalTooltipController.ShowStatsTooltip(tooltip, _Origin.position, UILayer.DIALOGUE);
					// Remembered so the next call hides the tooltip instead of opening another.
					_activeTooltip = GlobalTooltipController.CURRENT_TOOLTIP;
				}
			}
		}
	}
}
