/*
 * Stand-in for Microsoft.WindowsAPICodePack.DirectX.DirectWrite (DirectWrite): DirectX can't run
 * here. Text layouts report metrics computed from the font size and the text: each character is
 * half the font size wide, each line one font size high, wrapped at the layout width.
 */
using System;
using System.Linq;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Microsoft.WindowsAPICodePack.DirectX.DirectWrite
{
	public enum DWriteFactoryType { Shared, Isolated }
	/// <summary>Values equal Ixrodor.Gfx.FontWeight, which casts to this type.</summary>
	public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Normal = 400, Medium = 500, SemiBold = 600, Bold = 700, ExtraBold = 800, Black = 900, ExtraBlack = 950 }
	public enum FontStyle { Normal, Oblique, Italic }
	public enum FontStretch { Undefined, UltraCondensed, ExtraCondensed, Condensed, SemiCondensed, Normal, Medium = Normal, SemiExpanded, Expanded, ExtraExpanded, UltraExpanded }
	public enum LineSpacingMethod { Default, Uniform }
	public enum MeasuringMode { Natural, GdiClassic, GdiNatural }

	public struct LineSpacing { public LineSpacingMethod LineSpacingMethod; public float Height, Baseline; }
	public struct TextMetrics { public float Width, Height; }

	public sealed class DWriteFactory : DirectObject
	{
		DWriteFactory() { }
		public static DWriteFactory CreateFactory(DWriteFactoryType type) { return new DWriteFactory(); }
		/// <summary>
		/// Weight, style and stretch are ignored; only family name and size are kept.
		/// </summary>
		public TextFormat CreateTextFormat(string familyName, float fontSize, FontWeight weight, FontStyle style, FontStretch stretch)
		{
			return new TextFormat(familyName, fontSize);
		}
		public TextLayout CreateTextLayout(string text, TextFormat format, float maxWidth, float maxHeight)
		{
			return new TextLayout(text, format, maxWidth);
		}
	}

	public sealed class TextFormat : DirectObject
	{
		internal TextFormat(string familyName, float fontSize) { FontFamilyName = familyName; FontSize = fontSize; }
		public string FontFamilyName { get; private set; }
		public float FontSize { get; private set; }
		public LineSpacing LineSpacing { get { return new LineSpacing { LineSpacingMethod = LineSpacingMethod.Default }; } }
	}

	public sealed class TextLayout : DirectObject
	{
		internal TextLayout(string text, TextFormat format, float maxWidth)
		{
			float charWidth = format.FontSize / 2f;
			int perLine = (int)Math.Max(1, Math.Min(maxWidth / charWidth, 1e9f));
			var lines = (text ?? "").Split('\n');
			int longest = lines.Max(l => l.Length);
			int count = lines.Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
			// Example: size 20 and width 100 give 10 per character and 10 per line, so "hello
			// world!" (12 chars) wraps to 2 lines, measuring 100 by 40.
			Metrics = new TextMetrics { Width = Math.Min(longest, perLine) * charWidth, Height = count * format.FontSize };
		}
		public TextMetrics Metrics { get; private set; }
	}
}
