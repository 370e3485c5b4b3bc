/*
 * Static helpers that draw instrument pieces: a black background bitmap, shaded arrow glyphs,
 * compass-rose text and bug, a red-and-white no-data cross, and text with a one-pixel halo. Each
 * arrow method builds a four-point polygon inside its bounds and hands it to DrawArrowCore, which
 * relies on a fixed point order to shade one half. DrawCompassRoseMarker reuses DrawDownArrow. No
 * state is kept between calls.
 */
using System;
using Garvelix.PelroZo.Drawing;
using System.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal static class InstrumentDrawingUtilities
	{
		/// <summary>
		/// The caller owns the returned bitmap and must dispose it. The Graphics used to clear it
		/// is disposed before returning.
		/// </summary>
		public static Bitmap CreateInstrumentBackgroundImage(Size size)
		{
			Bitmap bitmap = new Bitmap(size.Width, size.Height);

			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(ColorUtility.Black);
			}

			return bitmap;
		}

		public static void DrawUpArrow(Graphics context, RectangleF bounds)
		{
			// Point order is base corner, inner notch, other base corner, tip. DrawArrowCore
			// depends on this order. For bounds (0,0,10,20) the points are (0,20), (5,15),
			// (10,20), (5,0).
			DrawArrowCore(context, new PointF[] { new PointF(bounds.X, bounds.Bottom),
													  new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height * 0.75F),
													  new PointF(bounds.Right, bounds.Bottom),
													  new PointF(bounds.X + bounds.Width / 2, bounds.Y)});
		}

		public static void DrawDownArrow(Graphics context, RectangleF bounds)
		{
			// This is the up arrow mirrored vertically: the notch sits at 25% of the height and
			// the tip at the bottom centre.
			DrawArrowCore(context, new PointF[] { new PointF(bounds.X, bounds.Y),
													  new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height * 0.25F),
													  new PointF(bounds.Right, bounds.Y),
													  new PointF(bounds.X + bounds.Width / 2, bounds.Bottom)});
		}

		public static void DrawLeftArrow(Graphics context, RectangleF bounds)
		{
			// The tip is at the left middle, the notch at 75% of the width, and the base along the
			// right edge.
			DrawArrowCore(context, new PointF[] { new PointF(bounds.Right, bounds.Y),
													  new PointF(bounds.X + bounds.Width * 0.75F, bounds.Y + bounds.Height / 2),
													  new PointF(bounds.Right, bounds.Bottom),
													  new PointF(bounds.X, bounds.Y + bounds.Height / 2)});
		}

		public static void DrawRightArrow(Graphics context, RectangleF bounds)
		{
			// Expects at least four points in base, notch, base, tip order. Points 0, 1 and 3 form
			// one half of the arrowhead, which gets the light colour. The passes run dark fill,
			// then light half, then a 1-unit border, so the outline is drawn last and stays on top
			// of both fills.
			DrawArrowCore(context, new PointF[] { new PointF(bounds.X, bounds.Y),
													  new PointF(bounds.X + bounds.Width * 0.25F, bounds.Y + bounds.Height / 2),
													  new PointF(bounds.X, bounds.Bottom),
													  new PointF(bounds.Right, bounds.Y + bounds.Height / 2)});
		}

		private static void DrawArrowCore(Graphics context, PointF[] polygon)
		{
			PelroZoBrush brush = new PelroZoSolidBrush(PelroZoColorTable.ArrowDarkColor);
			SystemDrawingGraphicsExtensions.DrawPolygon(context, polygon, brush, (PelroZoPen)null);

			brush = new PelroZoSolidBrush(PelroZoColorTable.ArrowLightColor);
			SystemDrawingGraphicsExtensions.DrawPolygon(context, new PointF[] { polygon[0], polygon[1], polygon[3] }, brush, (PelroZoPen)null);

			PelroZoPen pen = new PelroZoPen(PelroZoColorTable.ArrowBorderColor, 1.0F);
			SystemDrawingGraphicsExtensions.DrawPolygon(context, polygon, (PelroZoBrush)null, pen);
		}

		/// <summary>
		/// Exactly 0, 90, 180 and 270 become N, E, S and W. Other values are zero-padded to three
		/// digits and the last digit is dropped, so 120 gives "12", 45 gives "04" and 360 gives
		/// "36".
		/// </summary>
		public static string GetDegreesText(int degreesDisplay)
		{
			if (degreesDisplay == 0)
			{
				return "N";
			}
			else if (degreesDisplay == 90)
			{
				return "E";
			}
			else if (degreesDisplay == 180)
			{
				return "S";
			}
			else if (degreesDisplay == 270)
			{
				return "W";
			}
			else
			{
				return degreesDisplay.ToString("000").Substring(0, 2);
			}
		}

		/// <summary>
		/// Builds a seven-point outline symmetric about bugPosition, with angle offsets in the same
		/// unit as bugPosition. Points 0, 3 and 6 lie 3 chunks in from the rim. Points 1 and 5
		/// reach out to 1.5 chunks at ±6, and points 2 and 4 dip back to 2 chunks at ±2.5, leaving
		/// a notch. With radius 100 and chunk 5 the radii are 85, 92.5 and 90.
		/// </summary>
		private static PointF[] GetCompassRoseBugPolygon(PointF origin, float radiusX, float radiusY, float chunkSize, float bugPosition)
		{
			return new PointF[] { PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 3, radiusY - chunkSize * 3, bugPosition - 5),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 1.5F, radiusY - chunkSize * 1.5F, bugPosition - 6.0F),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 2, radiusY - chunkSize * 2, bugPosition - 2.5F),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 3, radiusY - chunkSize * 3, bugPosition),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 2, radiusY - chunkSize * 2, bugPosition + 2.5F),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 1.5F, radiusY - chunkSize * 1.5F, bugPosition + 6.0F),
										  PolygonUtilities.GetCirclePoint(origin, radiusX - chunkSize * 3, radiusY - chunkSize * 3, bugPosition + 5)};
		}

		/// <summary>
		/// Only the outline is stroked, twice: a black pen 1.8×tickWidth wide, then a magenta pen
		/// 1.2× wide over it. With tickWidth 2 that gives 3.6 black under 2.4 magenta, leaving a
		/// 0.6 black edge on each side.
		/// </summary>
		public static void DrawCompassRoseBug(DrawingContext context, PointF origin, float radiusX, float radiusY, float chunkSize, float bugPosition, float tickWidth)
		{
			PointF[] bugPolygon = GetCompassRoseBugPolygon(origin, radiusX, radiusY, chunkSize, bugPosition);

			PelroZoPen borderPen = new PelroZoPen(ColorUtility.Black, tickWidth * 1.8F);
			context.DrawPolygon(bugPolygon, null, borderPen);

			borderPen = new PelroZoPen(PelroZoColorTable.InstrumentMagentaLineColor, tickWidth * 1.2F);
			context.DrawPolygon(bugPolygon, null, borderPen);
		}

		public static void DrawCompassRoseMarker(DrawingContext context, PointF origin, RectangleF bounds, float chunkSize)
		{
			// The arrow is 2 chunks wide and 3 chunks tall, centred on origin.X and hanging from
			// the top of bounds.
			RectangleF thingBounds = new RectangleF(origin.X - chunkSize, bounds.Y, chunkSize * 2, chunkSize * 3);
			DrawDownArrow(context.Graphics, thingBounds);
		}

		/// <summary>
		/// The cross fills a centred square whose side is half the smaller bounds dimension.
		/// Math.Min returns an int, so the halving is integer division: bounds 100×61 give side 30,
		/// with the square at X+35, Y+15.
		/// </summary>
		public static void DrawNoDataFlag(Graphics graphics, Rectangle bounds)
		{
			float size = Math.Min(bounds.Width, bounds.Height) / 2;
			RectangleF flagBounds = new RectangleF(bounds.X + bounds.Width / 2 - size / 2,
				bounds.Y + bounds.Height / 2 - size / 2, size, size);

			// Pen widths scale with DPI: 0.025 inch for red and 0.01 inch for white, so at 96 DPI
			// they round to 2 and 1. White is drawn second so the red shows as a border around it.
			int redPenWidth = (int)Math.Round(ScaledRendering.DotsPerInch * 0.025);
			using (Pen redPen = new Pen(Color.Red, redPenWidth))
			{
				graphics.DrawLine(redPen, flagBounds.X, flagBounds.Y, flagBounds.Right, flagBounds.Bottom);
				graphics.DrawLine(redPen, flagBounds.Right, flagBounds.Y, flagBounds.X, flagBounds.Bottom);
			}

			int whitePenWidth = (int)Math.Round(ScaledRendering.DotsPerInch * 0.01);
			using (Pen whitePen = new Pen(Color.White, whitePenWidth))
			{
				graphics.DrawLine(whitePen, flagBounds.X, flagBounds.Y, flagBounds.Right, flagBounds.Bottom);
				graphics.DrawLine(whitePen, flagBounds.Right, flagBounds.Y, flagBounds.X, flagBounds.Bottom);
			}
		}

		/// <summary>
		/// Uses a white halo by default.
		/// </summary>
		public static void DrawGlowingText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color)
		{
			DrawGlowingText(graphics, text, font, bounds, textFormat, color, Color.White);
		}
		
		/// <summary>
		/// Rectangle is a struct, so these offsets change only the local copy. The cumulative
		/// offsets place halo copies at (-1,0), (0,1), (1,0) and (0,-1). The last Offset returns to
		/// (0,0) for the foreground text.
		/// </summary>
		public static void DrawGlowingText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color, Color shadowColor)
		{
			using (SolidBrush brush = new SolidBrush(shadowColor))
			{
				bounds.Offset(-1, 0);
				graphics.DrawString(text, font, brush, bounds, textFormat.StringFormat);
				bounds.Offset(1, 1);
				graphics.DrawString(text, font, brush, bounds, textFormat.StringFormat);
				bounds.Offset(1, -1);
				graphics.DrawString(text, font, brush, bounds, textFormat.StringFormat);
				bounds.Offset(-1, -1);
				graphics.DrawString(text, font, brush, bounds, textFormat.StringFormat);
				bounds.Offset(0, 1);
			}

			using (Brush brush = new SolidBrush(color))
			{
				graphics.DrawString(text, font, brush, bounds, textFormat.StringFormat);
			}
		}
	}
}
