/*
 * Rebuilds the stat widgets in a container from StatInfoUtility's list for a card and level, and
 * keeps the widgets it creates in _widgets for the animate calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Lists a card's stats as widgets and can show them one after another.
	/// </summary>
	public class StatsDisplayController : MonoBehaviour
	{
		[SerializeField] private Transform _Container;

		private readonly List<StatWidgetBaseController> _widgets = new List<StatWidgetBaseController>();

		/// <summary>
		/// popupStats picks the card's popup list of stats over its plain one.
		/// </summary>
		public void SetStats(CardModel model, int level, StatInfoUtility.StatsDisplayType displayType, bool startHidden, bool upgradable, bool levelUp, string prefabPath = "Hail/3.0_DeckManagement/StatWidget", bool popupStats = false)
		{
			// The old widgets are destroyed and the list is cleared first, so the animations only
			// see the widgets of the last SetStats call.
			for (int i = _Container.childCount - 1; i >= 0; i--)
			{
				Destroy(_Container.GetChild(i).gameObject);
			}
			_widgets.Clear();
			foreach (StatInfoUtility.IStatInfo info in StatInfoUtility.GetStatsForCard(model, level, popupStats))
			{
				StatWidgetController widget = UIPrefabsManager.Load<StatWidgetController>(prefabPath);
				// When Load gives null, that stat is skipped, so there can be fewer widgets than
				// stats.
				if (widget == null) continue;
				widget.transform.SetParent(_Container, false);
				// Delta is the next level's value minus the current one: 120 now and 135 next give
				// 15. With levelUp set, the value text shows the next level's number.
				widget.Set(new StatWidgetController.Config
				{
					IconPath = info.GetIconPath(),
					StatName = info.GetLocalizedName(),
					Value = info.GetIntValue(),
					Delta = info.GetIntNextValue() - info.GetIntValue(),
					ValueStr = levelUp ? info.GetIntNextValue().ToString() : info.GetStringValue(),
					Upgradable = upgradable,
					StartHidden = startHidden,
					ParsedName = info.GetParsedName(),
					ParsedValue = info.GetParsedValue(),
					ParsedDeltaValue = info.GetParsedDeltaValue()
				});
				_widgets.Add(widget);
			}
		}

		public void AnimatsStatsIn(Action onComplete, bool showDelta, bool sequential, bool skippable)
		{
			AnimateStatList(_widgets, sequential, onComplete);
		}

		public void AnimateStatList(List<StatWidgetBaseController> widgets, bool sequential, Action onComplete)
		{
			foreach (StatWidgetBaseController widget in widgets)
			{
				widget.AnimateIn(null);
			}
			// onComplete runs right after the AnimateIn calls return, without waiting on any
			// callback from them.
			if (onComplete != null) onComplete();
		}
	}
}
