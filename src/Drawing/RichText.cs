/*
 * Lays out key/value table cells as a left-to-right flow of pairs that wraps into rows, either
 * drawing them or only measuring the height they need. Paragraph holds text with a colour, a style
 * and an optional image with its size and spacing.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Navigation;
using System.Windows.Forms;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Drawing
{
	static class RichTextOutput
	{
		public static Size MeasureKeyValuePairs(Graphics graphics, IEnumerable<KeyValuePair<TableCell, TableCell>> kvps, string fontName, float normalFontSize, int availableWidth)
		{
			// Runs the real drawing layout at an origin of 10000,10000 and takes the height from
			// how far Y advanced; for example, rows 18 and 20 high leave Y at 10038, giving 38.
			Rectangle rectangle = new Rectangle(10000, 10000, availableWidth, 10000);
			DrawKeyValuePairs(graphics, kvps, fontName, normalFontSize, ref rectangle);

			int totalHeight = rectangle.Y - 10000;

			return new Size(availableWidth, totalHeight);
		}

		public static void DrawKeyValuePairs(Graphics graphics, IEnumerable<KeyValuePair<TableCell, TableCell>> kvps, string fontName, float normalFontSize, ref Rectangle rectangle)
		{
			// Uses five-pixel margins on each side and ten pixels between each key and value and
			// between pairs; each row is as tall as its tallest cell plus 4.
			int x = rectangle.X + 5;
			int y = rectangle.Y + 2;
			int width = rectangle.Width - 10;
			int maxHeight = 0;
			int totalHeight = 0;

			foreach (KeyValuePair<TableCell, TableCell> kvp in kvps)
			{
				FontStyle keyStyle = kvp.Key.GetFontStyle(FontStyle.Regular);
				FontStyle valueStyle = kvp.Value.GetFontStyle(FontStyle.Regular);

				using (Font keyFont = new Font(fontName, normalFontSize, keyStyle))
				using (Font valueFont = new Font(fontName, normalFontSize, valueStyle))
				using (TextFormattingInformation valueFormat = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, true))
				{
					Size keySize = IndependentText.MeasureText(graphics, kvp.Key.Text, keyFont, TextFormattingInformation.LeftCentreTextFormat);
					Size valueSize = IndependentText.MeasureText(graphics, kvp.Value.Text, valueFont, valueFormat);

					// Handles a pair too wide for the space left on the row. Mid-row, the value
					// may be re-measured wrapped into the remaining width and kept on the row if
					// it then fits; otherwise the row is closed and the pair starts a new one,
					// wrapping its value if still too wide. At the start of a row, the value is
					// simply wrapped.
					if (keySize.Width + 10 + valueSize.Width > width)
					{
						if (x > rectangle.X + 5)
						{
							bool fitsOnLine = false;
							if (x < rectangle.X + rectangle.Width * 0.5)	// Only start from new line if we are more than half way across
											// to ensure at least some layout flow for small printers
							{
								valueSize = IndependentText.MeasureText(graphics, kvp.Value.Text, valueFont, width - keySize.Width - 10, valueFormat);

								fitsOnLine = keySize.Width + 10 + valueSize.Width <= width;
							}

							if (!fitsOnLine)
							{
								x = rectangle.X + 5;
								width = rectangle.Width - 10;
								totalHeight += maxHeight;
								y += maxHeight;
								maxHeight = 0;
								if (keySize.Width + 10 + valueSize.Width > width)
									valueSize = IndependentText.MeasureText(graphics, kvp.Value.Text, valueFont, width - keySize.Width - 10, valueFormat);
							}
						}
						else
							valueSize = IndependentText.MeasureText(graphics, kvp.Value.Text, valueFont, width - keySize.Width - 10, valueFormat);
					}
					
					// Key and value are drawn at the current position, and x and the remaining
					// width advance past each with a ten-pixel gap.
					IndependentText.DrawText(graphics, kvp.Key.Text, keyFont, new Rectangle(x, y, keySize.Width, keySize.Height), TextFormattingInformation.LeftCentreTextFormat, kvp.Key.ForeColor);
					x += keySize.Width + 10;
					width -= keySize.Width + 10;

					IndependentText.DrawText(graphics, kvp.Value.Text, valueFont, new Rectangle(x, y, valueSize.Width, valueSize.Height), valueFormat, kvp.Value.ForeColor);

					x += valueSize.Width + 10;
					width -= valueSize.Width + 10;

					maxHeight = System.Math.Max(maxHeight,
						System.Math.Max(keySize.Height, valueSize.Height) + 4);
				}
			}

			// Adds the last row, since a row's height is added to the total only when the next row
			// starts.
			if (maxHeight != 0)
				totalHeight += maxHeight;

			// The caller's rectangle moves down and shrinks by the height used, so later content
			// follows on.
			rectangle.Y += totalHeight;
			rectangle.Height -= totalHeight;
		}
	}

	class Paragraph
	{
		private string text;
		private Color foreColor = Color.Black;
		private FontStyle fontStyle;
		private Image image;
		private Size imageSize;
		private float imageTextSpacing = 10.0f;

		public Paragraph(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}

		public float ImageTextSpacing
		{
			get { return imageTextSpacing; }
			set { imageTextSpacing = value; }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		public FontStyle FontStyle
		{
			get { return fontStyle; }
			set { fontStyle = value; }
		}

		public Image Image
		{
			get { return image; }
			set { image = value; }
		}

		public Size ImageSize
		{
			get { return imageSize; }
			set { imageSize = value; }
		}
	}
}
