// Stand-in for the Unity engine's text layout (Font, TextGenerator, Text.GetGenerationSettings):
// lines wrap at the box's width with a fixed glyph width of half the font size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object
	{
		/// <summary>
		/// Fixed here, where Unity reads a font's ascent from its data.
		/// </summary>
		public int ascent = 11;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
	}

	public class TextGenerator
	{
		public readonly List<UILineInfo> lines = new List<UILineInfo>();

		public int lineCount { get { return lines.Count; } }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			lines.Clear();
			int perLine = Math.Max(1, (int)(settings.generationExtents.x / Math.Max(1f, settings.fontSize * 0.5f)));
			int start = 0;
			foreach (string paragraph in (str ?? string.Empty).Split('\n'))
			{
				for (int i = 0; i == 0 || i < paragraph.Length; i += perLine)
				{
					lines.Add(new UILineInfo { startCharIdx = start + i, height = settings.fontSize });
				}
				start += paragraph.Length + 1;
			}
			return true;
		}
	}
}

namespace UnityEngine.UI
{
	public partial class Text
	{
		public Font font;
		public int fontSize = 14;

		private TextGenerator _generator;

		public TextGenerator cachedTextGenerator { get { return _generator ?? (_generator = new TextGenerator()); } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			// Unity also copies font, alignment and wrapping; this stub sets only extents and
			// size.
			return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize };
		}
	}
}
