/*
 * Puts the XP amount beside a currency sprite in the tooltip text, then runs the base chest setup.
 */
using UI;

using BELNEZA.Client;

namespace Hail.UI
{
	public class GuildChestTooltipController : ChestContentsTooltipController
	{
		public void Init(string chestId, ChestData chestData, int xpAmount)
		{
			SetText("<sprite=\"currency\" index=13>"+xpAmount);
			base.Init (chestId, chestData);
		}
	}
}
