/*
 * Helpers for drawing and measuring text on a GDI+ Graphics. Rotated labels use a font from
 * Win32.CreateRotatedFont and are positioned from the unrotated measured size. The font-fit
 * helpers scale linearly from a measurement taken at 100 points. The DrawText overloads build
 * bounds from a point, or a formatting object from alignment values, and all end in one method
 * that can draw a one-pixel shadow before the text.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Drawing
{
	internal static class IndependentText
	{
		public static Size DrawRotatedLabel(DrawingContext context, Font font, string text, PointF basePoint, double angle, TextVAlign verticalAlignment, Color color, bool makeReadable)
		{
			// With makeReadable, an angle strictly between 90 and 270 after normalizing is turned
			// by 180 so the text does not read upside down; for example, 120 becomes 300, while 90
			// and 270 stay as they are.
			if (makeReadable)
			{
				angle = BearingUtilities.Normalize(angle);
				if (angle > 90 && angle < 270)
					angle = angle + 180.0;
			}
			return DrawRotatedLabel(context, font, text, basePoint, angle, verticalAlignment, color);
		}

		public static Size DrawRotatedLabel(this DrawingContext context, Font font, string text, PointF basePoint, double angle, TextVAlign vAlign, Color color)
		{
			Font rotatedFont = Win32.CreateRotatedFont(font.Name, font.Size, font.Style, (float)BearingUtilities.Normalize(-angle));
			using (rotatedFont)
			{
				StringFormat format = new StringFormat(StringFormatFlags.NoClip | StringFormatFlags.NoWrap);
				using (format)
				{
					Brush brush = new SolidBrush(color);
					using (brush)
					{
						// Measured with the unrotated font, so the returned size is the label's
						// own width and height rounded up, not its rotated bounding box.
						SizeF textSize = context.Graphics.MeasureString(text, font);

						// Moves the base point half the text width at angle + 270 so the label
						// centres on the given point. For Bottom or Middle it then moves by the
						// full or half height at the angle itself; Top leaves the point where it
						// is.
						basePoint = PolygonUtilities.GetCirclePoint(basePoint, textSize.Width / 2, angle + 270.0);
						if (vAlign == TextVAlign.Bottom)
							basePoint = PolygonUtilities.GetCirclePoint(basePoint, textSize.Height, angle + 0.0);
						else if (vAlign == TextVAlign.Middle)
							basePoint = PolygonUtilities.GetCirclePoint(basePoint, textSize.Height / 2, angle + 0.0);

						context.Graphics.DrawString(text, rotatedFont, brush, basePoint.X, basePoint.Y, format);

						return new Size((int)Math.Ceiling(textSize.Width), (int)Math.Ceiling(textSize.Height));
					}
				}
			}
		}

		public static Font CreateFontToFitWidth(Graphics graphics, string fontName, FontStyle style, float width, string text)
		{
			int length;
			using (Font testFont = new Font(fontName, 100.0f, style))
			{
				length = MeasureText(graphics, text, testFont, TextFormattingInformation.LeftCentreTextFormat).Width;
			}

			// Scales linearly from the 100-point measurement: text 400 wide at 100 points with a
			// target width of 200 gives factor 2 and size 50. Empty text measures 0 and makes the
			// size infinite, which returns null, as does any size below 2.
			float factor = length / width;
			float fontSize = 100.0f / factor;
			if (fontSize < 2.0f || float.IsInfinity(fontSize))
				return null;
			else
			{
				return new Font(fontName, fontSize, style);
			}			
		}

		public static Font CreateFontToFitHeight(DrawingContext context, string fontName, float height, string text)
		{
			return CreateFontToFitHeight(context.Graphics, fontName, FontStyle.Regular, height, text);
		}

		public static Font CreateFontToFitHeight(this Graphics graphics, string fontName, FontStyle style, float height, string text)
		{
			int length;
			// Font creation failures are rethrown as NotSupportedException carrying the font name,
			// and for the final font also its size and style.
			try
			{
				using (Font testFont = new Font(fontName, 100.0f, style))
				{
					length = MeasureText(graphics, text, testFont, TextFormattingInformation.LeftCentreTextFormat).Height;
				}
			}
			catch (Exception ex)
			{
				throw new NotSupportedException(fontName, ex);
			}
			
			// Uses the same scaling as CreateFontToFitWidth but on height: text 150 high at 100
			// points with a target height of 30 gives size 20.
			float factor = length / height;
			float fontSize = 100.0f / factor;
			if (fontSize < 2.0f || float.IsInfinity(fontSize))
				return null;
			else
			{
				try
				{
					return new Font(fontName, fontSize, style);
				}
				catch (Exception ex)
				{
					throw new NotSupportedException(fontName + ", " + fontSize + ", " + style + ", height", ex);
				}
			}
		}

		public static Size MeasureTextSingleLine(Graphics graphics, string text, Font font)
		{
			return MeasureText(graphics, text, font);
		}

		public static Size MeasureText(Graphics graphics, string text, Font font)
		{
			return MeasureText(graphics, text, font, TextFormattingInformation.CentreCentreTextFormat);
		}

		public static Size MeasureText(this Graphics graphics, string text, Font font, TextFormattingInformation textFormat)
		{
			// Empty text returns Size.Empty without measuring; otherwise the GDI+ measurement is
			// rounded up to whole pixels.
			if (text.Length == 0)
				return Size.Empty;
			else
				return graphics.MeasureString(text, font).Ceiling();
		}

		public static Size MeasureText(Graphics graphics, string text, Font font, int width, TextFormattingInformation textFormat)
		{
			if (text.Length == 0)
				return Size.Empty;
			else
				return graphics.MeasureString(text, font, new Size(width, 99999)).Ceiling();
		}

		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, Color foreColor)
		{
			DrawText(graphics, text, font, bounds, hAlign, vAlign, false, foreColor, Color.Empty);
		}

		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, bool allowWrap, Color foreColor, Color shadowColor)
		{
			// The three middle-aligned, non-wrapping cases reuse the shared prebuilt formats
			// instead of building and disposing a new one.
			if (vAlign == TextVAlign.Middle && hAlign == TextHAlign.Center && !allowWrap)
			{
				DrawText(graphics, text, font, bounds, TextFormattingInformation.CentreCentreTextFormat, foreColor, shadowColor);
				return;
			}
			else if (vAlign == TextVAlign.Middle && hAlign == TextHAlign.Left && !allowWrap)
			{
				DrawText(graphics, text, font, bounds, TextFormattingInformation.LeftCentreTextFormat, foreColor, shadowColor);
				return;
			}
			else if (vAlign == TextVAlign.Middle && hAlign == TextHAlign.Right && !allowWrap)
			{
				DrawText(graphics, text, font, bounds, TextFormattingInformation.RightCentreTextFormat, foreColor, shadowColor);
				return;
			}
			// Wrapped text is always laid out from the top, whatever vAlign was passed.
			if (allowWrap)
				vAlign = TextVAlign.Top;

			// TextHAlign and TextVAlign list their values in StringAlignment's order: Near, Center, Far.
			using (TextFormattingInformation fi = TextFormattingInformation.CreateFormattingInformation(false, allowWrap, (StringAlignment)hAlign, (StringAlignment)vAlign, true))
			{
				DrawText(graphics, text, font, bounds, fi, foreColor, shadowColor);
			}
		}

		public static void DrawText(Graphics graphics, string text, Font font, Point position, TextFormattingInformation textFormat, Color foreColor)
		{
			DrawText(graphics, text, font, position, textFormat, foreColor, Color.Empty);
		}

		public static void DrawText(Graphics graphics, string text, Font font, Point position, TextFormattingInformation textFormat, Color foreColor, Color shadowColor)
		{
			// The measured size is placed around the point according to alignment; for example, a
			// 40 by 12 text at (100, 50), centred both ways, gets bounds (80, 44, 40, 12).
			Size size = MeasureText(graphics, text, font, textFormat);
			Rectangle bounds = new Rectangle(position.X, position.Y, size.Width, size.Height);
			if (textFormat.StringFormat.Alignment == StringAlignment.Center)
				bounds.X -= size.Width / 2;
			else if (textFormat.StringFormat.Alignment == StringAlignment.Far)
				bounds.X -= size.Width;
			if (textFormat.StringFormat.LineAlignment == StringAlignment.Center)
				bounds.Y -= size.Height / 2;
			else if (textFormat.StringFormat.LineAlignment == StringAlignment.Far)
				bounds.Y -= size.Height;
			DrawText(graphics, text, font, bounds, textFormat, foreColor, shadowColor);
		}

		public static void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color foreColor)
		{
			DrawText(graphics, text, font, bounds, textFormat, foreColor, Color.Empty);
		}

		public static void DrawText(this Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color foreColor, Color shadowColor)
		{
			// Color.Empty means no shadow. When the text is darker than the shadow, the shadow
			// sits one pixel right and down, otherwise one pixel up. The bounds are moved back
			// before the text itself is drawn over it.
			if (shadowColor != Color.Empty)
			{
				if (ColorUtility.GetColorBrightness(foreColor) < ColorUtility.GetColorBrightness(shadowColor))
					bounds.Offset(1, 1);
				else
					bounds.Offset(0, -1);
				
				using (SolidBrush shadowBrush = new SolidBrush(shadowColor))
					graphics.DrawString(text, font, shadowBrush, bounds, textFormat.StringFormat);

				if (ColorUtility.GetColorBrightness(foreColor) < ColorUtility.GetColorBrightness(shadowColor))
					bounds.Offset(-1, -1);
				else
					bounds.Offset(0, 1);
			}

			using (SolidBrush textBrush = new SolidBrush(foreColor))
				graphics.DrawString(text, font, textBrush, bounds, textFormat.StringFormat);
		}
	}
}
