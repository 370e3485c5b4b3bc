using System;
using System.Drawing;
using Garvelix.PelroZo;


namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Static class containing extensions methods for <see cref="System.Drawing.Graphics"/>.
	/// </summary>
	internal static class SystemDrawingGraphicsExtensions
	{
		/// <summary>
		/// Inflates a rectangle and returns the result.
		/// </summary>
		/// <param name="r">The rectangle to inflate.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns>The inflated rectangle.</returns>
		public static Rectangle InflateI(this Rectangle r, int width, int height)
		{
			// Rectangle is a value type, so Inflate changes only this copy and the caller must use
			// the returned value.
			r.Inflate(width, height);
			return r;
		}

		/// <summary>
		/// Converts a point into integer values.
		/// </summary>
		public static System.Drawing.Point Round(this PointF point)
		{
			// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
			return new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
		}

		/// <summary>
		/// Rounds a size up.
		/// </summary>
		/// <param name="size">The size to round.</param>
		public static Size Ceiling(this SizeF size)
		{
			// Any fraction rounds up, so 10.1 x 3.0 gives 11 x 3.
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		/// <summary>
		/// Converts a rectangle into an integer-lite rectangle
		/// </summary>
		public static Rectangle Round(this RectangleF bounds)
		{
			// Each field is rounded on its own, so the right edge can differ from a rounded Right.
			// X 0.5 and width 2.5 give 0 and 2, ending at 2 instead of 3.
			return new Rectangle((int)Math.Round(bounds.X), (int)Math.Round(bounds.Y), (int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
		}

		/// <summary>
		/// Draws the line.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="p1">The start point.</param>
		/// <param name="p2">The end point.</param>
		public static void DrawLine(this Graphics graphics, PelroZoPen pen, PointF p1, PointF p2)
		{
			DrawLines(graphics, pen, new PointF[]{p1, p2});
		}

		/// <summary>
		/// Draws the lines.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="points">The points.</param>
		public static void DrawLines(this Graphics graphics, PelroZoPen pen, PointF[] points)
		{
			// Coordinates are rounded because the Graphics calls here take integer points.
			System.Drawing.Point[] pps = RoundPoints(points);

			// The outline pen draws first so the main pen paints over it.
			if (pen.ShouldDrawOutline)
			{
				// Pens are created on each call and disposed after use.
				using (System.Drawing.Pen outlinePen = pen.CreateSdpOutline())
				{
					graphics.DrawLines(outlinePen, pps);
				}
			}
			using (System.Drawing.Pen drawingPen = pen.CreateSdp())
			{
				graphics.DrawLines(drawingPen, pps);
			}
		}

		/// <summary>
		/// Draws the polygon.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="points">The points that define the polygon.</param>
		/// <param name="brush">The brush to fill the polygon with.</param>
		/// <param name="pen">The pen to draw the outline with.</param>
		public static void DrawPolygon(this Graphics graphics, PointF[] points, PelroZoBrush brush, PelroZoPen pen)
		{
			// The fill comes before the outline so the outline stays on top. A null brush or pen
			// skips that step.
			if (brush != null)
				FillPolygon(graphics, brush, points);
			if (pen != null)
				DrawPolygon(graphics, pen, points);
		}

		/// <summary>
		/// Draws the polygon.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="points">The points that define the polygon.</param>
		/// <param name="pen">The pen to draw the outline with.</param>
		public static void DrawPolygon(this Graphics graphics, PelroZoPen pen, PointF[] points)
		{
			System.Drawing.Point[] pps = RoundPoints(points);

			if (pen.ShouldDrawOutline)
			{
				using (System.Drawing.Pen outlinePen = pen.CreateSdpOutline())
				{
					graphics.DrawPolygon(outlinePen, pps);
				}
			}
			using (System.Drawing.Pen drawingPen = pen.CreateSdp())
			{
				graphics.DrawPolygon(drawingPen, pps);
			}
		}

		private static System.Drawing.Point[] RoundPoints(PointF[] points)
		{
			System.Drawing.Point[] result = new System.Drawing.Point[points.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = points[i].Round();
			}
			return result;
		}

		/// <summary>
		/// Fills the polygon.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="points">The points that define the polygon.</param>
		public static void FillPolygon(this Graphics graphics, PelroZoBrush brush, PointF[] points)
		{
			System.Drawing.Point[] pps = RoundPoints(points);

			using (System.Drawing.Brush fillBrush = brush.CreateSdb())
			{
				graphics.FillPolygon(fillBrush, pps);
			}
		}

		/// <summary>
		/// Draws a rectangle.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="pen">The pen to draw the outline with.</param>
		public static void DrawRectangle(this Graphics graphics, Rectangle rectangle, PelroZoBrush brush, PelroZoPen pen)
		{
			if (brush != null)
			{
				using (System.Drawing.Brush fillBrush = brush.CreateSdb())
				{
					graphics.FillRectangle(fillBrush, rectangle);
				}
			}
			if (pen != null)
			{
				if (pen.ShouldDrawOutline)
				{
					using (System.Drawing.Pen outlinePen = pen.CreateSdpOutline())
					{
						graphics.DrawRectangle(outlinePen, rectangle);
					}
				}

				using (System.Drawing.Pen drawingPen = pen.CreateSdp())
				{
					graphics.DrawRectangle(drawingPen, rectangle);
				}
			}
		}

		/// <summary>
		/// Draws a rectangle.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="pen">The pen to draw the outline with.</param>
		public static void DrawRectangle(this Graphics graphics, RectangleF rectangle, PelroZoBrush brush, PelroZoPen pen)
		{
			if (brush != null)
			{
				using (System.Drawing.Brush fillBrush = brush.CreateSdb())
				{
					GraphicsExtensions.FillRectangle(graphics, fillBrush, rectangle);
				}
			}
			if (pen != null)
			{
				if (pen.ShouldDrawOutline)
				{
					using (System.Drawing.Pen outlinePen = pen.CreateSdpOutline())
					{
						GraphicsExtensions.DrawRectangle(graphics, outlinePen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
					}
				}

				using (System.Drawing.Pen drawingPen = pen.CreateSdp())
				{
					GraphicsExtensions.DrawRectangle(graphics, drawingPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
				}
			}
		}

		/// <summary>
		/// Draws an ellipse.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="rectangle">The rectangle defining the ellipse.</param>
		/// <param name="brush">The brush to fill with.</param>
		/// <param name="pen">The pen to draw the outline with.</param>
		public static void DrawEllipse(this Graphics graphics, RectangleF rectangle, PelroZoBrush brush, PelroZoPen pen)
		{
			if (brush != null)
			{
				using (System.Drawing.Brush fillBrush = brush.CreateSdb())
				{
					// The fill uses the rounded rectangle, while the outline uses the float one.
					graphics.FillEllipse(fillBrush, rectangle.Round());
				}
			}
			if (pen != null)
			{
				if (pen.ShouldDrawOutline)
				{
					using (System.Drawing.Pen outlinePen = pen.CreateSdpOutline())
					{
						GraphicsExtensions.DrawEllipse(graphics, outlinePen, rectangle);
					}
				}

				using (System.Drawing.Pen drawingPen = pen.CreateSdp())
				{
					GraphicsExtensions.DrawEllipse(graphics, drawingPen, rectangle);
				}
			}
		}

		/// <summary>
		/// Draws the specified image.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="bounds">The bounds to draw the image in.</param>
		public static void DrawImage(this Graphics graphics, Image image, RectangleF bounds)
		{
			System.Drawing.Rectangle roundedBounds = bounds.Round();
			// The whole source image, in pixels, is scaled into the rounded bounds.
			graphics.DrawImage(image, roundedBounds, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Draws the specified image.
		/// </summary>
		/// <param name="graphics">The graphics object to draw in.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="bounds">The bounds to draw the image in.</param>
		public static void DrawImage(this Graphics graphics, Image image, Rectangle bounds)
		{
			graphics.DrawImage(image, bounds, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
		}
	}
}
