using System;
using System.Collections.Generic;

namespace BELNEZA.Keystone
{
	/// <summary>A time span as its largest units, e.g. "1d 4h", "3m 20s".</summary>
	public static class TimeSpanExtension
	{
		public enum TimeCode { DAY, HOUR, MINUTE, SECOND }

		/// <summary>The first <paramref name="parts"/> units from the largest that is not zero.</summary>
		public static string GetFormattedTime(this TimeSpan t, int parts = 2)
		{
			return Format(t, parts, TimeCode.SECOND);
		}

		/// <summary>Every unit from the largest that is not zero down to <paramref name="smallest"/>.</summary>
		public static string GetFormattedTime(this TimeSpan t, TimeCode smallest)
		{
			return Format(t, 4, smallest);
		}

		static string Format(TimeSpan t, int parts, TimeCode smallest)
		{
			if (t < TimeSpan.Zero)
				t = TimeSpan.Zero;
			int[] values = { (int)t.TotalDays, t.Hours, t.Minutes, t.Seconds };
			string[] units = { "d", "h", "m", "s" };
			List<string> shown = new List<string>();
			for (int i = 0; i <= (int)smallest && shown.Count < parts; i++)
			{
				if (shown.Count == 0 && values[i] == 0 && i < (int)smallest)
					continue;
				shown.Add(values[i] + units[i]);
			}
			return string.Join(" ", shown);
		}
	}
}
