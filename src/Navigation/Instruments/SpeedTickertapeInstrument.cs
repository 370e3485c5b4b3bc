/*
 * Draws a vertical speed tape: a stretched background strip, a scale with a labelled tick every 10
 * units that scrolls so the current speed sits at the centre, a pointed readout box whose last
 * digit rolls, and the units label at the bottom left. Speed is read in display units when the
 * instrument is built and on each speed-monitor change, and the Speed setter asks for a redraw.
 * DrawBackground must run before DrawForeground, because it records the bounds that
 * ClientRectangle returns. A NaN speed draws the no-data flag instead.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// Speed instrument
	/// </summary>
	internal class SpeedTickertapeInstrument : InstrumentBase
	{
		/// <summary>
		/// Shared by every instance and rebuilt only when a draw asks for a different width; its
		/// 5-pixel height is stretched to the height of the bounds.
		/// </summary>
		private static Bitmap InstrumentBackgroundBitmap;
		
		private NavigationData navigationData;
		private InstrumentOptions options;
		
		Rectangle controlBounds;
		
		/// <summary>
		/// The speed field starts as NaN, and NaN equals nothing, so this first assignment always
		/// requests a redraw.
		/// </summary>
		public SpeedTickertapeInstrument(NavigationData navigationData, InstrumentOptions options)
		{
			this.navigationData = navigationData;
			this.options = options;
			
			// Initialise to defaults
			this.Speed = (float)FormattingOptions.Default.ConvertSpeed((double)navigationData.Speed);
			
			// Attach event handlers
			navigationData.GetSpeedMonitor(0.5F).ValueChanged += new EventHandler(OnSpeedChanged);
		}
		
		/// <summary>
		/// The new EventHandler compares equal to the one added in the constructor because it wraps
		/// the same method on the same instance.
		/// </summary>
		public override void Dispose()
		{
			// Detach event handlers
			navigationData.GetSpeedMonitor(0.5F).ValueChanged -= new EventHandler(OnSpeedChanged);
			base.Dispose();
		}
		
		private void OnSpeedChanged(object sender, System.EventArgs e)
		{
			this.Speed = (float)FormattingOptions.Default.ConvertSpeed((double)navigationData.Speed);
		}
		
		/// <summary>
		/// Records the bounds for ClientRectangle, then draws the cached strip and a 1-pixel grey
		/// line at the left edge and at Right - 1, the last column inside the bounds.
		/// </summary>
		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			this.controlBounds = bounds;
			
			if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Width != bounds.Width)
			{
				if (InstrumentBackgroundBitmap != null)
					InstrumentBackgroundBitmap.Dispose();
				InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Width);
			}
			context.Graphics.DrawImage(InstrumentBackgroundBitmap, bounds, new Rectangle(0, 0, InstrumentBackgroundBitmap.Width, InstrumentBackgroundBitmap.Height), GraphicsUnit.Pixel);
			
			using (Pen borderPen = new Pen(Color.FromArgb(75, 75, 75), 1F))
				context.Graphics.DrawLine(borderPen, bounds.X, bounds.Y, bounds.X, bounds.Bottom);
			
			using (Pen borderPen = new Pen(Color.FromArgb(75, 75, 75), 1F))
				context.Graphics.DrawLine(borderPen, bounds.Right - 1, bounds.Y, bounds.Right - 1, bounds.Bottom);
		}
		
		/// <summary>
		/// Stretches the embedded instrument bitmap, read from its row 9, into a strip of the given
		/// width and 5 pixels high. If loading or drawing the resource throws, the strip is plain
		/// black instead.
		/// </summary>
		private static Bitmap CreateInstrumentBackgroundBitmap(int width)
		{
			Bitmap output = new Bitmap(width, 5);
			using (Graphics graphics = Graphics.FromImage(output))
			{
				try
				{
					using (Bitmap pattern = new Bitmap(typeof(InstrumentBase).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.instrument.bmp")))
					    graphics.DrawImage(pattern, new Rectangle(0, 0, output.Width, output.Height), new Rectangle(0, 9, pattern.Width, pattern.Height), GraphicsUnit.Pixel);
				}
				catch
				{
					graphics.Clear(Color.Black);
				}
			}
			return output;
		}
		
		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			if (float.IsNaN(this.Speed))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, bounds);
			}
			else
			{
				RectangleF scrollerBounds = bounds;
				
				// draw scale
				Region region = context.Graphics.Clip;
				context.Graphics.Clip = new Region(new Rectangle(this.ClientRectangle.X, (int)scrollerBounds.Y, this.ClientRectangle.Width, (int)scrollerBounds.Height));

				// Dividing the height by this value times tapeScale cancels the height, leaving
				// pixelsPerTenUnits = DotsPerInch / 2: at 96 dpi ten units span 48 pixels,
				// whatever the instrument's height.
				double pixelsPerInch = (double)ClientRectangle.Height / ScaledRendering.DotsPerInch;
				double pixelsPerTenUnits;
				
				double tapeScale = 2.0;
				pixelsPerTenUnits = pixelsPerInch * tapeScale;
				pixelsPerTenUnits = (float)ClientRectangle.Height / (float)pixelsPerTenUnits;
				
				DrawScale(context.Graphics, Rectangle.Round(scrollerBounds), (float)pixelsPerTenUnits);
				
				context.Graphics.Clip = region;
				DrawSpeed(context.Graphics, Rectangle.Round(scrollerBounds));

				// Units text
				string speedText = FormattingOptions.Default.GetSpeedUnits();
				
				using (Font unitsFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
				{
					Size size = IndependentText.MeasureText(context.Graphics, speedText, unitsFont, TextFormattingInformation.LeftCentreTextFormat);
					// Pads the measured units text by 2 pixels at each side and 1 above and below,
					// before it is placed at the bottom-left corner.
					size.Width += 4;
					size.Height += 2;
					
					Rectangle textBounds = new Rectangle(bounds.X, (int)scrollerBounds.Bottom - size.Height, size.Width, size.Height);
					using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true))
						IndependentText.DrawText(context.Graphics, speedText, unitsFont, textBounds, format, Color.White);
				}
			}
		}
		
		private void DrawSpeed(Graphics graphics, Rectangle scrollerBounds)
		{
			// A stroke unit of 3% of the width with a 2-pixel floor, e.g. 3 for a 100-pixel width;
			// the box outline is laid out in multiples of it.
			float itemSize = Math.Max((float)scrollerBounds.Width * 0.03F, 2F);
			float textSize;
			using (Font textFont = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, (float)scrollerBounds.Width * 0.9F, "9999"))
			{
				if (textFont == null)
					return;
				textSize = textFont.Size;
			}
			
			using (Font textFont = new Font(FontSizing.ReadingFontFamily, textSize, FontStyle.Bold))
			{
				// Rounds half up by hand: 123.6 gives 123 + 1 = 124. The "000" format pads to
				// three digits, so 7 becomes "007".
				int speed = (int)this.Speed;
				if (this.Speed % 1 >= 0.5)
					speed += 1;
				
				string textMarker = speed.ToString("000");
				
				Size size = IndependentText.MeasureText(graphics, textMarker, textFont, TextFormattingInformation.LeftCentreTextFormat);
				int markerPos = (int)(scrollerBounds.Y + scrollerBounds.Height / 2);
				int markerHeight = (int)Math.Round((float)size.Height * 1.8);

				// The vertices start at the tip on the centre line, go up to a cut corner at the
				// top right, left along the top past the text width, down the cut-cornered left
				// side, and back along the bottom to the tip.
				PointF[] points = new PointF[11];
				points[0] = new PointF(scrollerBounds.Right - 1 - (itemSize * 3.0F), (float)markerPos);
				points[1] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F), markerPos - itemSize * 2.0F);
				points[2] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F), markerPos + itemSize * 2.0F - markerHeight / 2);
				points[3] = new PointF(scrollerBounds.Right - 1 - (itemSize * 7.0F), (float)(markerPos - markerHeight / 2));
				points[4] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F) - size.Width, (float)(markerPos - markerHeight / 2));
				points[5] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F) - size.Width - itemSize * 2.0F, markerPos + itemSize * 2.0F - markerHeight / 2);
				points[6] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F) - size.Width - itemSize * 2.0F, markerPos + markerHeight / 2 - itemSize * 2.0F);
				points[7] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F) - size.Width, (float)(markerPos + markerHeight / 2));
				points[8] = new PointF(scrollerBounds.Right - 1 - (itemSize * 7.0F), (float)(markerPos + markerHeight / 2));
				points[9] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F), markerPos + markerHeight / 2 - itemSize * 2.0F);
				points[10] = new PointF(scrollerBounds.Right - 1 - (itemSize * 5.0F), markerPos + itemSize * 2.0F);

				using (var brush = new SolidBrush(Color.Black))
					graphics.FillPolygon(brush, points);
				
				using (var pen = new Pen(Color.Orange, itemSize))
                    graphics.DrawPolygon(pen, points);

				Rectangle markerRect = Rectangle.Round(new RectangleF(scrollerBounds.Right - size.Width - (itemSize * 6.0F), markerPos - markerHeight / 2 + itemSize, size.Width + 7, markerHeight - itemSize * 2.0F));

				// Only the first two digits stay fixed, e.g. "12" for 124; the last digit comes
				// from DrawScrollingTens, clipped to the box so its neighbours roll out of view.
				textMarker = speed.ToString("000");
       			textMarker = textMarker.Substring(0, 2);
				IndependentText.DrawText(graphics, textMarker, textFont, markerRect, TextFormattingInformation.LeftCentreTextFormat, Color.White);

				Region region = graphics.Clip;
				graphics.Clip = new Region(markerRect);
				DrawScrollingTens(graphics, markerRect, textFont, TextFormattingInformation.LeftCentreTextFormat, Color.White, size.Height * 0.75F);
				graphics.Clip = region;
			}
		}
		
		/// <summary>
		/// Draws the ones digits of the truncated speed from minus 1 to plus 2, each row above the
		/// last, after the width of two fixed digits, shifted down by the fraction. E.g. 123.4 with
		/// 15-pixel rows: the start is 15 + round(0.4 × 15) = 21 pixels down, so 2, 3, 4, 5 land at
		/// +21, +6, -9, -24. Negatives are skipped; i % 10 turns 130 into 0.
		/// </summary>
		private void DrawScrollingTens(Graphics graphics, Rectangle textBounds, Font font, TextFormattingInformation format, Color color, float textSize)
		{
			int speed = (int)this.Speed;
			
			textBounds.Offset(IndependentText.MeasureText(graphics, "77", font, format).Width, (int)textSize);
			textBounds.Offset(0, (int)Math.Round((float)(this.Speed - speed) * textSize));
			for (int i = speed - 1; i <= speed + 2; i++)
			{
				if (i >= 0)
				{
					string text = (i % 10).ToString("0");

					IndependentText.DrawText(graphics, text, font, textBounds, format, color);
				}
				textBounds.Offset(0, -(int)textSize);
			}
		}
		
		/// <summary>
		/// E.g. speed 120, height 200 and 48 pixels per ten units: unitsPerPixel is about 0.208,
		/// the visible range 99.2 to 140.8, so ticks run from 90 to 150 and 130 sits 48 pixels
		/// above the centre.
		/// </summary>
		private void DrawScale(Graphics graphics, Rectangle scrollerBounds, float pixelsPerTenUnits)
		{
			float itemSize = Math.Max((float)scrollerBounds.Width * 0.02F, 1F);
			float textAndNeedleGapSize = Math.Max((float)scrollerBounds.Width * 0.03F, 2F);
			float needleSize = Math.Max((float)scrollerBounds.Width * 0.04F, 3F);
			
			float centreY = (float)(this.ClientRectangle.Y + this.ClientRectangle.Height / 2);
			float unitsPerPixel = 1F / (pixelsPerTenUnits / 10);
			
			float startingSpeed = this.Speed - scrollerBounds.Height / 2 * unitsPerPixel;
			float endingSpeed = this.Speed + scrollerBounds.Height / 2 * unitsPerPixel;
			using (Font textFont = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, (float)scrollerBounds.Width * 0.65F, "9999"))
			{
				if (textFont == null)
					return;
				
				// Takes the smaller of the size fitting "9999" into 65% of the width and the size
				// fitting one ten-unit step, so labels neither overflow nor overlap.
				float actualPointSize = textFont.Size;
				using (Font textFont2 = IndependentText.CreateFontToFitHeight(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, pixelsPerTenUnits, "9999"))
				{
					if (textFont2 != null)
						actualPointSize = Math.Min(actualPointSize, textFont2.Size);
				}
				
				int startTens = (int)Math.Floor((double)(startingSpeed / 10)) * 10;
				int endTens = (int)Math.Ceiling((double)(endingSpeed / 10)) * 10;
				
				using (Pen linePen = new Pen(Color.White, (float)itemSize))
				using (Pen lineGapPen = new Pen(Color.Gray, (float)textAndNeedleGapSize))
				using (Pen mainLinePen = new Pen(Color.White, (float)needleSize))
				{
					for (int i = startTens; i <= endTens; i+=10)
					{
						if (i >= 0)
						{
							float linePos = centreY + (Speed - i) / 10F * pixelsPerTenUnits;

							graphics.DrawLine(linePen, (float)(scrollerBounds.Right - 1), (float)(int)(linePos), scrollerBounds.Right - 1 - needleSize * 2F, (float)(int)(linePos));

							// Always true here, since i starts at a multiple of 10 and steps by
							// 10, so every tick is labelled.
							if (i % 10 == 0)
							{
								string textMarker = i.ToString();
								
								using (Font textFont3 = new Font(FontSizing.ReadingFontFamily, actualPointSize, FontStyle.Regular))
								{
									Size size = IndependentText.MeasureText(graphics, textMarker, textFont3, TextFormattingInformation.LeftCentreTextFormat);
									Rectangle markerRect = Rectangle.Round(new RectangleF(scrollerBounds.Right - 1 - needleSize * 5F - size.Width, (float)((int)linePos - size.Height / 2), (float)size.Width, (float)size.Height));

									IndependentText.DrawText(graphics, textMarker, textFont3, markerRect, TextFormattingInformation.LeftCentreTextFormat, Color.White);
								} // using textFont3
							} // if (i % 10 == 0)
						}
					}
				} // using linePen, lineGapPen, mainLinePen
			} // using : textFont
		}
		
		private Rectangle ClientRectangle
		{
			get { return this.controlBounds; }
		}
		
		/// <summary>
		/// NaN compares unequal to everything, so setting NaN always requests a redraw.
		/// </summary>
		public float Speed
		{
			get { return this.speed; }
			set
			{
				if (value != this.speed)
				{
					this.speed = value;
					this.RequestRedraw();
				}
			}
		}
		
		// Needed for CF workaround (http://social.msdn.microsoft.com/Forums/en-US/netfxcompact/thread/917fdfe1-f6f2-4238-9144-05bce4577987)
		private float speed = Single.NaN;
	}
}
