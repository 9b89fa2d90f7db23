/*
 * Connects a TabView to a toggle group of tab buttons. In Awake it registers itself as the
 * TabView's delegate and listener, then supplies the serialized tab cells and the default index.
 * Once the tabs are set up, it hands itself to the button group as its delegate. From then on,
 * button taps are checked against the tab count and switch the tab.
 */
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace UI
{
	public class UITabViewNavigationController : MonoBehaviour, ITabViewDelegate, ITabViewListener, IButtonBaseToggleGroupDelegate
	{
		[SerializeField]
		private TabView _TabView;
		[SerializeField]
		private List<TabViewCell> _TabConfigs;
		[SerializeField]
		private int _DefaultTab;
		[SerializeField]
		private ButtonBaseToggleGroup _TabButtons;

		//--------------------------------------------------------------
		private void Awake()
		{
			_TabView.TabViewDelegate = this;
			_TabView.AddListener(this);
		}

		//--------------------------------------------------------------

		public bool ValidateSelection(int index, ButtonBaseController button)
		{
			// Indices past the last tab are rejected.
			return index < _TabView.TabCount;
		}

		//--------------------------------------------------------------

		public void OnButtonSelected(int index, ButtonBaseController button)
		{
			if (index == _TabView.CurrentTab)
			{
				// Tab is already selected, do not switch
				return;
			}

			_TabView.SelectTab(index);
		}

		//--------------------------------------------------------------

		public List<TabViewCell> GetTabs()
		{
			// Returns a copy, so callers cannot change the serialized list.
			List<TabViewCell> tabs = new List<TabViewCell>();

			for (int i = 0; i < _TabConfigs.Count; i++)
			{
				tabs.Add(_TabConfigs[i]);
			}
			return tabs;
		}

		//--------------------------------------------------------------

		public int GetDefaultTab()
		{
			return _DefaultTab;
		}

		//--------------------------------------------------------------

		public void OnTabsSetup()
		{
			_TabButtons.Init(this, _DefaultTab);
		}

		//--------------------------------------------------------------

		public void OnTabChange(int previousTab, int currentTab)
		{
		}
	}
}
