/*
 * Fills one stat widget's name, value and gain texts from a config and sets whether it starts
 * hidden.
 */
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// One stat: its name, value and the gain of the next level when upgradable.
	/// </summary>
	public class StatWidgetController : StatWidgetBaseController
	{
		public class Config
		{
			public string IconPath;
			public string StatName;
			public int Value;
			public int Delta;
			public int SecondaryValue;
			public int SecondaryDelta;
			public string ValueStr;
			public bool Upgradable;
			public bool StartHidden;
			public string ParsedName;
			public string ParsedValue;
			public string ParsedDeltaValue;
		}

		[SerializeField] private TextMeshProUGUI _NameText;
		[SerializeField] private TextMeshProUGUI _ValueText;
		[SerializeField] private TextMeshProUGUI _DeltaText;

		public void Set(Config config)
		{
			_NameText.text = config.StatName;
			_ValueText.text = config.ValueStr;
			// The gain text needs both the upgradable flag and a nonzero delta. A delta of 15
			// shows ParsedDeltaValue, such as "+15"; a delta of 0 shows nothing.
			_DeltaText.text = config.Upgradable && config.Delta != 0 ? config.ParsedDeltaValue : string.Empty;
			SetHidden(config.StartHidden);
		}
	}
}
