/*
 * Callbacks for tab setup and for a change from one tab to another.
 */
namespace BELNEZA.Keystone.UI
{
	public interface ITabViewListener
	{
		// Methods
		void OnTabsSetup();
		void OnTabChange(int previousTab, int currentTab);
	}
}
