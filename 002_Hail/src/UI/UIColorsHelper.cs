/*
 * Holds fixed colour sets and single colours for interface elements and hands them out through
 * static fields and getters. Each set pairs an image colour with a text colour and a secondary
 * one.
 */
using BELNEZA.Client;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// The interface's colour sets: the two sides of a battle (player blue, opponent red), shields,
	/// card rarities, currencies and prices.
	/// </summary>
	public static class UIColorsHelper
	{
		public class ColorSet
		{
			public Color ImageColor;
			public Color TextColor;
			public Color SecondaryColor;

			public ColorSet(Color image, Color text, Color secondary)
			{
				ImageColor = image;
				TextColor = text;
				SecondaryColor = secondary;
			}
		}

		/// <summary>
		/// readonly fixes only the reference: a ColorSet's fields are public, so changing one
		/// through PlayerColors changes it for every reader.
		/// </summary>
		public static readonly ColorSet PlayerColors = new ColorSet(new Color(0.2f, 0.55f, 1f), new Color(0.85f, 0.93f, 1f), new Color(0.1f, 0.3f, 0.7f));
		public static readonly ColorSet OpponentColors = new ColorSet(new Color(1f, 0.25f, 0.25f), new Color(1f, 0.88f, 0.88f), new Color(0.7f, 0.1f, 0.1f));
		static readonly ColorSet ShieldColors = new ColorSet(new Color(0.75f, 0.75f, 0.8f), Color.white, new Color(0.45f, 0.45f, 0.5f));
		static readonly ColorSet[] RarityColors = {
			new ColorSet(new Color(0.8f, 0.8f, 0.8f), Color.white, new Color(0.55f, 0.55f, 0.55f)),
			new ColorSet(new Color(1f, 0.6f, 0.1f), new Color(1f, 0.85f, 0.6f), new Color(0.75f, 0.4f, 0.05f)),
			new ColorSet(new Color(0.7f, 0.3f, 1f), new Color(0.9f, 0.8f, 1f), new Color(0.45f, 0.15f, 0.7f)),
			new ColorSet(new Color(0.3f, 1f, 0.9f), new Color(0.85f, 1f, 0.97f), new Color(0.1f, 0.6f, 0.55f)),
		};

		public static ColorSet GetShieldColors()
		{
			return ShieldColors;
		}

		public static ColorSet GetRarityColor(GameplayCommon.RarityTypes rarity)
		{
			int i = (int)rarity;
			// The rarity's int value indexes the four sets, and a value outside 0 to 3 falls back
			// to the first set.
			return i >= 0 && i < RarityColors.Length ? RarityColors[i] : RarityColors[0];
		}

		/// <summary>The colour of a currency's numbers; other item types keep the given colour.</summary>
		public static Color GetCurrencyColor(Consumables.Types type, Color otherwise = default(Color))
		{
			// otherwise defaults to default(Color), which is all zeros with alpha 0, so a
			// non-currency type passed with no colour comes out fully transparent.
			switch (type)
			{
				case Consumables.Types.SoftCurrency: return new Color(1f, 0.84f, 0.2f);
				case Consumables.Types.HardCurrency: return new Color(0.4f, 1f, 0.45f);
				case Consumables.Types.PrismCurrency: return new Color(0.75f, 0.45f, 1f);
				case Consumables.Types.TeamXP: return new Color(0.35f, 0.75f, 1f);
				case Consumables.Types.GuildXP: return new Color(1f, 0.55f, 0.2f);
				default: return otherwise;
			}
		}

		public static Color GetDefaultPriceColor()
		{
			return Color.white;
		}

		public static Color GetLowCurrencyPriceColor()
		{
			return new Color(1f, 0.3f, 0.3f);
		}

		public static Color GetInactivePriceColor()
		{
			return new Color(0.6f, 0.6f, 0.6f);
		}
	}
}
