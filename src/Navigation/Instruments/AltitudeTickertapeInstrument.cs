/*
 * Draws a vertical altitude tape with three parts: a scale that scrolls past a fixed centre line,
 * a vertical-accuracy bar at its left edge, and a pointer box showing the current altitude, whose
 * last two digits roll like an odometer. The constructor subscribes to the altitude and
 * vertical-accuracy monitors of a NavigationData, and Dispose removes the same handlers. Altitude
 * changes go through the Altitude property, which requests a redraw only when the value differs.
 * DrawBackground stores the bounds it is given, and the foreground code reads them back through
 * ClientRectangle, so the background pass must already have run for the current bounds. The scale,
 * the accuracy bar and the readout all share one pixels-per-100-feet factor, which DrawForeground
 * computes.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	using System;
	using System.Drawing;

	using Garvelix.Aviation;
	using Garvelix.PelroZo.Drawing;

	// Altitude instrument that mimics the true altitude "ruler".
	internal class AltitudeTickertapeInstrument : InstrumentBase
	{		
		public AltitudeTickertapeInstrument(NavigationData navigationData, InstrumentOptions options)
		{
			this.navigationData = navigationData;
			this.options = options;

			// Seeds the value before any change event arrives, so the first paint can show a
			// reading rather than the no-data flag.
			Altitude = navigationData.Altitude;
			// The monitors are requested with the same thresholds in Dispose, so the handlers
			// removed there match these.
			navigationData.GetAltitudeMonitor(1f).ValueChanged += new EventHandler(OnAltitudeChanged);
			navigationData.GetVerticalAccuracyMonitor(5f).ValueChanged += new EventHandler(OnVerticalAccuracyChanged);
		}

		public override void Dispose()
		{
			navigationData.GetAltitudeMonitor(1f).ValueChanged -= new EventHandler(OnAltitudeChanged);
			navigationData.GetVerticalAccuracyMonitor(5f).ValueChanged -= new EventHandler(OnVerticalAccuracyChanged);
			base.Dispose();
		}

		private void OnVerticalAccuracyChanged(object sender, EventArgs e)
		{
			// Accuracy has no cached field here; DrawAccuracy reads it from navigationData on each
			// paint, so a repaint is enough.
			RequestRedraw();
		}

		private void OnAltitudeChanged(object sender, EventArgs e)
		{
			// Goes through the setter, which redraws only if the value changed. Because NaN !=
			// NaN, assigning NaN again still triggers a redraw.
			Altitude = navigationData.Altitude;
		}

		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			// ClientRectangle returns this value, so DrawForeground and DrawScale use whatever
			// bounds the last background pass received.
			controlBounds = bounds;

			// The bitmap is static, so every instance shares it. It is rebuilt whenever the width
			// differs from the one last built, and height is ignored because the strip is
			// stretched vertically.
			if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Width != bounds.Width)
			{
				// Resize background bitmap.
				if (InstrumentBackgroundBitmap != null)
					InstrumentBackgroundBitmap.Dispose();

				InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Width);
			}

			// Stretches the 5-pixel-tall strip over the full bounds.
			context.Graphics.DrawImage(
				InstrumentBackgroundBitmap, 
				bounds, 
				new Rectangle(0, 0, InstrumentBackgroundBitmap.Width, InstrumentBackgroundBitmap.Height), 
				GraphicsUnit.Pixel);

			// Draw the outer borders.
			using (Pen pen = new Pen(Color.FromArgb(75, 75, 75), 1))
				context.Graphics.DrawLine(pen, bounds.X, bounds.Y, bounds.X, bounds.Bottom);
			// The right edge uses Right - 1 so that the line falls inside the bounds.
			using (Pen pen = new Pen(Color.FromArgb(75, 75, 75), 1))
				context.Graphics.DrawLine(pen, bounds.Right - 1, bounds.Y, bounds.Right - 1, bounds.Bottom);
		}

		/// <summary>
		/// Builds a strip that is width pixels wide and 5 pixels tall, scaled from the embedded
		/// instrument image starting at source row 9.
		/// </summary>
		private static Bitmap CreateInstrumentBackgroundBitmap(int width)
		{
			// 5 pixels tall
			Bitmap bitmap = new Bitmap(width, 5);

			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				try
				{
					// Load background image from resource.
					using (Bitmap sourceBitmap = new Bitmap(
						typeof(InstrumentBase).Assembly.GetManifestResourceStream(
						"Garvelix.PelroZo.Resources.instrument.bmp")))
					{
						graphics.DrawImage(
							sourceBitmap,
							new Rectangle(0, 0, bitmap.Width, bitmap.Height),
							new Rectangle(0, 9, sourceBitmap.Width, sourceBitmap.Height),
							GraphicsUnit.Pixel);
					}
				}
				catch
				{
					// Any exception while loading or drawing the resource leaves a plain black
					// strip instead.
					graphics.Clear(Color.Black);
				}
			}

			return bitmap;
		}

		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			// With no altitude, only the no-data flag is drawn: no scale, no readout and no units
			// label.
			if (float.IsNaN(Altitude))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, bounds);
				return;
			}

			RectangleF layoutRectangle = (RectangleF)bounds;
			Region oldClipRegion = context.Graphics.Clip;
			// Clips horizontally to the stored client bounds and vertically to this paint's
			// bounds, so scale lines and labels beyond the tape are cut off.
			context.Graphics.Clip = new Region(new Rectangle(ClientRectangle.X, (int)layoutRectangle.Y, ClientRectangle.Width, (int)layoutRectangle.Height));

			double scrollerHeightInches = (double)ClientRectangle.Height / (double)ScaledRendering.DotsPerInch;
			double scrollerWidthInches = scrollerHeightInches * 4d;
			// The height cancels out, leaving DotsPerInch / 4. For example, at 96 DPI this is 24
			// pixels per 100 feet at any control height.
			float altitudePixelsPerHundredFeet = ClientRectangle.Height / (float)scrollerWidthInches;
			DrawScale(context.Graphics, Rectangle.Round(layoutRectangle), altitudePixelsPerHundredFeet);
			DrawAccuracy(context.Graphics, Rectangle.Round(layoutRectangle), altitudePixelsPerHundredFeet);

			// The clip is restored before DrawAltitude, so the pointer box is not limited by the
			// tape clip.
			context.Graphics.Clip = oldClipRegion;

			DrawAltitude(context.Graphics, Rectangle.Round(layoutRectangle));

			string lblText = FormattingOptions.Default.GetVerticalDistanceUnits();
			using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
			{
				Size lblSize = IndependentText.MeasureText(context.Graphics, lblText, font, TextFormattingInformation.LeftCentreTextFormat);
				// Adds padding around the measured units text before the label is anchored to the
				// bottom-right corner of the bounds.
				lblSize.Width += 4;
				lblSize.Height += 2;
				Rectangle lblBounds = new Rectangle(
					(int)layoutRectangle.Right - lblSize.Width,
					(int)layoutRectangle.Bottom - lblSize.Height,
					lblSize.Width,
					lblSize.Height);
				using (TextFormattingInformation formatting = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true))
					IndependentText.DrawText(context.Graphics, lblText, font, lblBounds, formatting, Color.White);
			}
		}

		private void DrawAccuracy(Graphics graphics, Rectangle bounds, float pixelsPerHundredFeet)
		{
			// With no accuracy value the bar is omitted, but the rest of the tape still draws.
			if (float.IsNaN(navigationData.VerticalAccuracyFeet))
				return;

			float width = Math.Max(bounds.Width * 0.01f, 2);

			// Converts accuracy in feet to pixels on the tape's scale. For example, at 24 px per
			// 100 ft, 50 ft of accuracy gives a 12-pixel bar, centred vertically from centre - 6
			// to centre + 6.
			float indicatorSize = pixelsPerHundredFeet * (navigationData.VerticalAccuracyFeet) / 100;
			PointF topPoint = new PointF(bounds.X + width / 2, bounds.Y + bounds.Height / 2 - indicatorSize / 2);
			PointF bottomPoint = new PointF(bounds.X + width / 2, bounds.Y + bounds.Height / 2 + indicatorSize / 2);

			using (Pen pen = new Pen(AltitudeInstrument.GetVerticalAccuracyColor(navigationData.VerticalAccuracyFeet), width))
			{
				graphics.DrawLine(pen, topPoint, bottomPoint);
				// End caps, each two pen widths long, are added only when the bar is longer than
				// three pen widths.
				if ((bottomPoint.Y - topPoint.Y) > width * 3)
				{
					graphics.DrawLine(pen, topPoint.X, topPoint.Y, topPoint.X + width * 2, topPoint.Y);
					graphics.DrawLine(pen, bottomPoint.X, bottomPoint.Y, bottomPoint.X + width * 2, bottomPoint.Y);
				}
			}
		}

		private void DrawAltitude(Graphics graphics, Rectangle scrollerBounds)
		{
			// tempSize is the basic unit for the pointer box geometry and is never less than 2
			// pixels.
			float tempSize = Math.Max(scrollerBounds.Width * 0.03f, 2);

			// Create a font to fit a test string in that width.
			// Allow for the fact that we will need to draw the digits in two fonts.
			float fontHeight;
			// The test string gets a fifth digit at 10,000 ft and above, so wider values still fit
			// in 90% of the width. If no font fits, no readout is drawn.
			using (Font positionFont = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, scrollerBounds.Width * 0.9f, Altitude >= 10000 ? "99999" : "9999"))
			{
				if (positionFont == null)
					return;
				fontHeight = positionFont.Size;
			}

			using (Font boldFont = new Font(FontSizing.ReadingFontFamily, fontHeight, FontStyle.Bold))
			using (Font regularFont = new Font(FontSizing.ReadingFontFamily, fontHeight * 0.8f, FontStyle.Bold))
			{
				int ones = (int)Altitude % 1000;
				// In the last 10 feet before each hundred, the hundreds digit moves on early to
				// match the rolling tens. For example, at 1295 ft, ones becomes 305 and the digit
				// shown is 3.
				if ((int)Altitude % 100 >= 90)
					ones = (ones + 10) % 1000;

				string strOnes = ones.ToString("000");
				Size onesSize = IndependentText.MeasureText(graphics, strOnes, regularFont, TextFormattingInformation.LeftCentreTextFormat);

				int thou = (int)Altitude / 1000;
				// The thousands digit carries in the same window. For example, at 1995 ft, ones
				// wraps to 005 and thou becomes 2, so the readout reads 2 0.
				if ((int)Altitude % 100 >= 90 && (int)Altitude % 1000 >= 900)
					thou++;
				string strThou = thou.ToString("0");
				Size thouSize = IndependentText.MeasureText(graphics, strThou, boldFont, TextFormattingInformation.LeftCentreTextFormat);

				int centreY = scrollerBounds.Y + scrollerBounds.Height / 2;
				// Makes the box 1.8 times the text height so that rolling digits above and below
				// the centre stay partly visible.
				int blockHeight = (int)Math.Round(onesSize.Height * 1.8);

				// These eleven points trace a box that has a left-pointing tip at X + 3·tempSize
				// on the centre line and chamfered corners. Its width is the thousands text plus
				// the ones text.
				PointF[] blockPoints = new PointF[] 
					{
						new PointF(scrollerBounds.X + tempSize * 3, centreY),
						new PointF(scrollerBounds.X + tempSize * 5, centreY - tempSize * 2),
						new PointF(scrollerBounds.X + tempSize * 5, centreY + tempSize * 2 - blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 7, centreY - blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 5 + thouSize.Width + onesSize.Width, centreY - blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 5 + thouSize.Width + onesSize.Width + tempSize * 2, centreY + tempSize * 2 - blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 5 + thouSize.Width + onesSize.Width + tempSize * 2, centreY + blockHeight / 2 - tempSize * 2),
						new PointF(scrollerBounds.X + tempSize * 5 + thouSize.Width + onesSize.Width, centreY + blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 7, centreY + blockHeight / 2),
						new PointF(scrollerBounds.X + tempSize * 5, centreY + blockHeight / 2 - tempSize * 2),
						new PointF(scrollerBounds.X + tempSize * 5, centreY + tempSize * 2)
					};

				using (SolidBrush blockBrush = new SolidBrush(Color.Black))
					graphics.FillPolygon(blockBrush, blockPoints);
				using (Pen blockPen = new Pen(Color.Orange, tempSize))
					graphics.DrawPolygon(blockPen, blockPoints);

				Rectangle bounds = Rectangle.Round(new RectangleF(
					scrollerBounds.X + tempSize * 5.5f,
					centreY - blockHeight / 2 + tempSize,
					thouSize.Width + onesSize.Width + tempSize,
					blockHeight - tempSize * 2));
				IndependentText.DrawText(graphics, strThou, boldFont, bounds, TextFormattingInformation.LeftCentreTextFormat, Color.White);
				// Moves past the thousands text. Only the first character of strOnes, the hundreds
				// digit, is drawn here; DrawScrollingTens draws the last two digits.
				bounds.X += thouSize.Width + 1;
				bounds.Width -= thouSize.Width + 1;
				IndependentText.DrawText(graphics, strOnes.Substring(0, 1), regularFont, bounds, TextFormattingInformation.LeftCentreTextFormat, Color.White);
				Region oldClipRegion = graphics.Clip;
				// Clips to the rest of the box so that the rolling rows above and below are cut
				// off at its edges.
				graphics.Clip = new Region(bounds);
				DrawScrollingTens(graphics, bounds, regularFont, TextFormattingInformation.LeftCentreTextFormat, Color.White, onesSize.Height * 0.75f);
				graphics.Clip = oldClipRegion;
			}
		}

		private void DrawScrollingTens(Graphics graphics, Rectangle textBounds, Font font, TextFormattingInformation format, Color color, float textSize)
		{
			// Integer division rounds down to a multiple of 20. For example, 1295 rounds to 1295,
			// giving 1295 / 20 * 20 = 1280.
			int tens = (int)Math.Round((double)Altitude) / 20 * 20;

			// Skips one digit width past the hundreds digit, then starts one row below the centre.
			textBounds.Offset(IndependentText.MeasureText(graphics, "7", font, format).Width, (int)textSize);
			// Shifts the rows down by the fraction of the 20-foot step already climbed. For
			// example, at 1295 ft that is 15/20 of a row, so 80 sits 0.75 rows below the centre
			// and 00 sits 0.25 rows above it.
			textBounds.Offset(0, (int)Math.Round((Altitude - tens) / (20d) * textSize));

			// Draws four rows, tens - 20 up to tens + 40, with each row one textSize higher than
			// the last. At 1295 ft these read 60, 80, 00 and 20.
			for (int i = tens - 20; i <= tens + 40; i += 20)
			{
				if (i >= 0)
				{
					string strTens = (i % 100).ToString("00");
					IndependentText.DrawText(graphics, strTens, font, textBounds, format, color);
				}
				textBounds.Offset(0, -(int)textSize);
			}
		}

		private void DrawScale(Graphics graphics, Rectangle scrollerBounds, float pixelsPerHundredFeet)
		{
			// The pen widths grow with the tape width, each with a minimum pixel size.
			float lineSize = Math.Max(scrollerBounds.Width * 0.02f, 1);
			float bigLineSize = Math.Max(scrollerBounds.Width * 0.03f, 2);
			float largeLineSize = Math.Max(scrollerBounds.Width * 0.04f, 3);

			float y = ClientRectangle.Y + ClientRectangle.Height / 2;
			// Despite its name, this is feet per pixel. For example, 24 px per 100 ft gives about
			// 4.17 ft per pixel, so a 240-pixel tape spans about ±500 ft.
			float hundredsPerPixel = 1 / (pixelsPerHundredFeet / 100);
			float minimumAltitude = Altitude - (scrollerBounds.Height / 2) * hundredsPerPixel;
			float maximumAltitude = Altitude + (scrollerBounds.Height / 2) * hundredsPerPixel;

			float fontSize;
			using (Font positionFont = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, scrollerBounds.Width * 0.65f, "9999"))
			{
				if (positionFont == null)
					return;
				fontSize = positionFont.Size;
			}

			// The label font is also capped to twice the 100-foot spacing, which matches the
			// 200-foot label interval, so labels cannot overlap.
			using (Font positionFont = IndependentText.CreateFontToFitHeight(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, pixelsPerHundredFeet * 2, "9999"))
				if (positionFont != null)
					fontSize = Math.Min(fontSize, positionFont.Size);

			// Rounds the visible range outward to whole hundreds so that partly visible ticks at
			// both ends are drawn.
			int bottomScaleValue = (int)Math.Floor(minimumAltitude / (100)) * 100;
			int topScaleValue = (int)Math.Ceiling(maximumAltitude / (100)) * 100;

			using (Pen linePen = new Pen(Color.White, lineSize))
			using (Pen bigLinePen = new Pen(Color.Gray, bigLineSize))
			using (Pen largeLinePen = new Pen(Color.Yellow, largeLineSize))
				for (int i = bottomScaleValue; i <= topScaleValue; i += 100)
				{
					// Negative altitudes get no ticks or labels.
					if (i >= 0)
					{
						// Values above the current altitude land above the centre line, because
						// screen Y grows downward.
						float thousandsY = y + (Altitude - i) / 100 * pixelsPerHundredFeet;

						// Thousands ticks are yellow and twice as long as the white 100-foot
						// ticks.
						if (i % 1000 == 0)
							graphics.DrawLine(largeLinePen, scrollerBounds.X, (int)thousandsY, scrollerBounds.X + largeLineSize * 4, (int)thousandsY);
						else
							graphics.DrawLine(linePen, scrollerBounds.X, (int)thousandsY, scrollerBounds.X + largeLineSize * 2, (int)thousandsY);

						if (i % 200 == 0)
						{
							// A label is split into thousands and a three-digit remainder placed
							// right after it. For example, 1200 gives "1" and "200", and 800 gives
							// "0" and "800".
							string strThousands = (i / 1000).ToString("0");
							Rectangle textBounds;
							using (Font positionFont = new Font(FontSizing.ReadingFontFamily, fontSize, FontStyle.Regular))
							{
								Size thousandsTextSize = IndependentText.MeasureText(graphics, strThousands, positionFont, TextFormattingInformation.LeftCentreTextFormat);
								textBounds = Rectangle.Round(new RectangleF(
									scrollerBounds.X + largeLineSize * 5,
									(int)thousandsY - thousandsTextSize.Height / 2,
									scrollerBounds.Width - largeLineSize * 5,
									thousandsTextSize.Height));

								IndependentText.DrawText(graphics, strThousands, positionFont, textBounds, TextFormattingInformation.LeftCentreTextFormat, 
									i % 1000 == 0 ? Color.Yellow : Color.White);
								textBounds.X += thousandsTextSize.Width;
								textBounds.Width -= thousandsTextSize.Width;
							}

							string strHundreds = (i % 1000).ToString("000");
							using (Font positionFont = new Font(FontSizing.ReadingFontFamily, fontSize, FontStyle.Regular))
								IndependentText.DrawText(graphics, strHundreds, positionFont, textBounds, TextFormattingInformation.LeftCentreTextFormat, 
									i % 1000 == 0 ? Color.Yellow : Color.White);
						}
					}
				}
		}

		/// <summary>
		/// Returns the bounds stored by the latest DrawBackground call, not the bounds passed to
		/// the current method.
		/// </summary>
		Rectangle ClientRectangle
		{
			get { return controlBounds; }
		}

		public float Altitude
		{
			get
			{
				return altitude;
			}
			set
			{
				// Skipping equal values avoids redundant repaints when the monitor fires with an
				// unchanged altitude.
				if (value != altitude)
				{
					altitude = value;
					RequestRedraw();
				}
			}
		}

		NavigationData navigationData;
		Rectangle controlBounds;
		InstrumentOptions options;

		/// <summary>
		/// Starts as NaN, which DrawForeground treats as no data.
		/// </summary>
		float altitude = float.NaN;
		/// <summary>
		/// Shared by all instances and rebuilt by DrawBackground whenever the width changes.
		/// </summary>
		private static Bitmap InstrumentBackgroundBitmap;
	}
}
