/*
 * Supplies a tab view's list of tabs and the number of its default tab.
 */
using System.Collections.Generic;

namespace BELNEZA.Keystone.UI
{
	public interface ITabViewDelegate
	{
		// Methods
		List<TabViewCell> GetTabs();
		int GetDefaultTab();
	}
}
