using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// Pages from a delegate, one selected at a time. On its first update with a delegate it takes
	/// the pages (a page without a parent goes under Container), shows only the default one and
	/// tells its listeners OnTabsSetup; nothing is selected until SelectTab, which tells the pages
	/// and then the listeners OnTabChange(previous, current).
	/// </summary>
	public class TabView : MonoBehaviour
	{
		private ITabViewDelegate _delegate;
		private readonly List<ITabViewListener> _listeners = new List<ITabViewListener>();
		private List<TabViewCell> _tabs = new List<TabViewCell>();
		private bool _setUp;

		public ITabViewDelegate TabViewDelegate
		{
			set
			{
				_delegate = value;
				_setUp = false;
			}
		}

		public int TabCount
		{
			get { return _tabs.Count; }
		}

		public int CurrentTab { get; private set; } = -1;

		protected virtual Transform Container
		{
			get { return transform; }
		}

		public void AddListener(ITabViewListener listener)
		{
			if (!_listeners.Contains(listener))
			{
				_listeners.Add(listener);
			}
		}

		public TabViewCell GetTab(int index)
		{
			return index >= 0 && index < _tabs.Count ? _tabs[index] : null;
		}

		protected virtual void Update()
		{
			if (_setUp || _delegate == null)
			{
				return;
			}

			_setUp = true;
			CurrentTab = -1;
			_tabs = _delegate.GetTabs() ?? new List<TabViewCell>();
			int defaultTab = _delegate.GetDefaultTab();
			for (int i = 0; i < _tabs.Count; i++)
			{
				if (_tabs[i].transform.parent == null)
				{
					_tabs[i].transform.SetParent(Container, false);
				}

				ShowTab(i, i == defaultTab);
			}

			OnTabsBuilt();
			foreach (ITabViewListener listener in _listeners.ToArray())
			{
				listener.OnTabsSetup();
			}
		}

		protected virtual void ShowTab(int index, bool show)
		{
			_tabs[index].gameObject.SetActive(show);
		}

		protected virtual void OnTabsBuilt()
		{
		}

		public virtual void SelectTab(int index, bool immediate = false)
		{
			if (index < 0 || index >= _tabs.Count)
			{
				return;
			}

			int previous = CurrentTab;
			TabViewCell from = previous != index ? GetTab(previous) : null;
			TabViewCell to = _tabs[index];

			if (from != null)
			{
				from.OnTabWillBecomeInactive();
			}
			to.OnTabWillBecomeActive();

			CurrentTab = index;
			if (from != null)
			{
				ShowTab(previous, false);
			}
			ShowTab(index, true);

			if (from != null)
			{
				from.OnTabDidBecomeInactive();
			}
			to.OnTabDidBecomeActive();

			foreach (ITabViewListener listener in _listeners.ToArray())
			{
				listener.OnTabChange(previous, index);
			}
		}
	}
}
