using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Drawing
{
	internal static partial class Printing
	{
		/// <summary>
		/// Draws the title band across the top of a printed page, or of its preview on screen,
		/// and takes the band off the top of bounds: the title in bold followed by the identifier
		/// in brackets, and on the right, when showVariation is set, today's magnetic variation at
		/// position (e.g. "Var 1.9°W"). The text is 3% of the longer side of the page high, and a
		/// line runs under it.
		/// </summary>
		public static void DrawTitle(DrawingContext context, DataManager dataManager, ref Rectangle bounds,
			string title, string identifier, bool showVariation, EarthPosition position)
		{
			Graphics graphics = context.Graphics;
			float textHeight = Math.Max(bounds.Width, bounds.Height) * 0.03f;
			string heading = identifier.Length > 0 ? title + " (" + identifier + ")" : title;

			string variation = null;
			if (showVariation)
			{
				MagneticDeclinationWarning warning;
				float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now,
					(float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, 0f, out warning);
				// West is negative, east positive, to one decimal place.
				variation = "Var " + Math.Abs(declination).ToString("f1") + "°" + (declination < 0 ? "W" : "E");
			}

			int bandHeight;
			using (Font titleFont = IndependentText.CreateFontToFitHeight(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, textHeight, heading))
			using (Font detailFont = new Font(titleFont.Name, titleFont.Size * 0.7f, FontStyle.Regular))
			{
				Size titleSize = IndependentText.MeasureText(graphics, heading, titleFont, TextFormattingInformation.LeftCentreTextFormat);
				bandHeight = titleSize.Height;
				Rectangle band = new Rectangle(bounds.X, bounds.Y, bounds.Width, bandHeight);

				if (variation != null)
				{
					Size variationSize = IndependentText.MeasureText(graphics, variation, detailFont, TextFormattingInformation.RightCentreTextFormat);
					IndependentText.DrawText(graphics, variation, detailFont, band, TextFormattingInformation.RightCentreTextFormat, Color.Black);
					// The title gives way to the variation where both would not fit.
					band.Width -= variationSize.Width;
				}
				IndependentText.DrawText(graphics, heading, titleFont, band, TextFormattingInformation.LeftCentreTextFormat, Color.Black);
			}

			// The rule under the band is a tenth of the text high, at least one pixel.
			int ruleWidth = Math.Max(1, (int)(textHeight * 0.1f));
			using (Brush brush = new SolidBrush(Color.Black))
				graphics.FillRectangle(brush, bounds.X, bounds.Y + bandHeight, bounds.Width, ruleWidth);

			int used = bandHeight + ruleWidth * 3;
			bounds.Y += used;
			bounds.Height -= used;
		}
	}
}
