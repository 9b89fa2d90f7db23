namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A page of a TabView. The view calls these around a change of the selected page: first the
	/// Will calls, then the switch, then the Did calls.
	/// </summary>
	public class TabViewCell : UIMonoBehaviour
	{
		public virtual void OnTabWillBecomeActive()
		{
		}

		public virtual void OnTabWillBecomeInactive()
		{
		}

		public virtual void OnTabDidBecomeActive()
		{
		}

		public virtual void OnTabDidBecomeInactive()
		{
		}
	}
}
