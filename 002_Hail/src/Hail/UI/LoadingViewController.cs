/*
 * A loading window that blocks input by switching raycast targeting on its NonDrawingGraphic, and
 * carries the always-show flag that LoadingLayerController reads.
 */
namespace Hail.UI
{
	using UnityEngine;
	using BELNEZA.Keystone.UI;

	public class LoadingViewController : WindowController
	{
		[SerializeField]
		private NonDrawingGraphic InputBlocker;

		public bool AlwaysShow { get; private set; }

		public void ToggleInputBlock(bool on)
		{
            InputBlocker.raycastTarget = on;
		}

		public void SetAlwaysShow(bool show)
		{
			this.AlwaysShow = show;
		}
	}
}
