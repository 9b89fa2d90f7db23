/*
 * Converts between Unity colors and six-digit RGB hex strings, dropping alpha one way and forcing
 * it opaque the other.
 */
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	public class ColorUtil 
	{
		public static string ColorToHex(Color32 color)
		{
			// E.g. (255, 128, 0) gives FF8000, with no leading #.
			string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
			return hex;
		}

		/// <summary>
		/// Expects six hex digits at the start; a leading # fails parsing.
		/// </summary>
		public static Color HexToColor(string hex)
		{
			byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			return new Color32(r, g, b, 0xff);
		}
	}


}
