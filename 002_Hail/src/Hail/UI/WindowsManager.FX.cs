using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	public partial class WindowsManager
	{
		/// <summary>The screen ratio nearest the screen's long side over its short side.</summary>
		public ScreenRatio GetScreenRatio()
		{
			float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
			float d169 = Mathf.Abs(ratio - 16f / 9f), d43 = Mathf.Abs(ratio - 4f / 3f), d32 = Mathf.Abs(ratio - 1.5f);
			if (d43 <= d169 && d43 <= d32)
			{
				return ScreenRatio.RATIO_4_3;
			}
			return d32 < d169 ? ScreenRatio.RATIO_3_2 : ScreenRatio.RATIO_16_9;
		}
	}
}
