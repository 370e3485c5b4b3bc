using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// A drawing context for use in OnPaint methods.  Wraps the various drawing functions.
	/// </summary>
	internal class DrawingContext
	{
		private Graphics graphics;
		public bool Printing;
		private Bitmap bitmap;

		/// <summary>
		/// Initializes a new instance of the <see cref="DrawingContext"/> class.
		/// </summary>
		/// <param name="graphics">The graphics object.</param>
		/// <param name="bitmap">The bitmap.</param>
		public DrawingContext(Graphics graphics, Bitmap bitmap)
		{
			this.graphics = graphics;
			this.bitmap = bitmap;
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="Garvelix.PelroZo.Drawing.DrawingContext"/> to <see cref="System.Drawing.Graphics"/>.
		/// </summary>
		/// <param name="dc">The DC.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator Graphics(DrawingContext dc)
		{
			// A null context throws here.
			return dc.Graphics;
		}

		/// <summary>
		/// Gets the graphics.
		/// </summary>
		public Graphics Graphics
		{
			get { return graphics; }
		}

		/// <summary>
		/// Gets the bitmap, which may be null.
		/// </summary>
		/// <value>The bitmap.</value>
		public Bitmap Bitmap
		{
			get { return bitmap; }
		}

		/// <summary>
		/// Draws the specified image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="bounds">The bounds.</param>
		public void DrawImage(Image image, RectangleF bounds)
		{
			SystemDrawingGraphicsExtensions.DrawImage(graphics, image, bounds);
		}


		/// <summary>
		/// Draws the an arrow between two points.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="basePoint">The base point.</param>
		/// <param name="tipPoint">The tip point.</param>
		/// <param name="shaftThickness">The shaft thickness.</param>
		/// <param name="capWidth">Width of the cap.</param>
		/// <param name="capLength">Length of the cap.</param>
		public void DrawArrow(Color color, PointF basePoint, PointF tipPoint, float shaftThickness, float capWidth, float capLength)
		{
			// Fill only; a null pen means no outline.
			DrawArrow(new PelroZoSolidBrush(color), basePoint, tipPoint, shaftThickness, capWidth, capLength, null);
		}

		/// <summary>
		/// Draws the an arrow between two points.
		/// </summary>
		/// <param name="fillBrush">The fill brush.</param>
		/// <param name="basePoint">The base point.</param>
		/// <param name="tipPoint">The tip point.</param>
		/// <param name="shaftThickness">The shaft thickness.</param>
		/// <param name="capWidth">Width of the cap.</param>
		/// <param name="capLength">Length of the cap.</param>
		/// <param name="pen">The drawing pen.</param>
		public void DrawArrow(PelroZoBrush fillBrush, PointF basePoint, PointF tipPoint, float shaftThickness, float capWidth, float capLength, PelroZoPen pen)
		{
			float angle = PolygonUtilities.GetAngleBetween(basePoint, tipPoint);
			float size = PolygonUtilities.CalculateDistance(basePoint, tipPoint);
			// For example, a base-to-tip distance of 20 with capLength 15 clamps the cap to 10.
			capLength = Math.Min(capLength, size * 0.5f);						// Don't let the cap length exceed half the size

			// The shaft ends capLength back from the tip, measured in the reverse direction.
			PointF arrowShaftEnd = PolygonUtilities.GetCirclePoint(tipPoint, capLength, angle + 180);

			// The seven points go round the outline in order: along one side of the shaft, out to
			// the cap, through the tip and back. Cap corners lie capWidth from the axis, so the
			// cap spans 2 x capWidth while the shaft spans shaftThickness.
			PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(basePoint, shaftThickness / 2, angle - 90),	// Bottom corner of base
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, shaftThickness / 2, angle - 90),		// Bottom corner of shaft
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, capWidth, angle - 90),					// Bottom corner of cap
					tipPoint,																													// Center of tip
				  PolygonUtilities.GetCirclePoint(arrowShaftEnd, capWidth, angle + 90),					// Top corner of cap
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, shaftThickness / 2, angle + 90),		// Top corner of shaft
					PolygonUtilities.GetCirclePoint(basePoint, shaftThickness / 2, angle + 90),		// Top corner of base
			  };

			graphics.DrawPolygon(points, fillBrush, pen);
		}

		/// <summary>
		/// Draws the an arrow between two points.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="basePoint">The base point.</param>
		/// <param name="tipPoint">The tip point.</param>
		/// <param name="thickness">The thickness.</param>
		public void DrawArrow(Color color, PointF basePoint, PointF tipPoint, float thickness)
		{
			float angle = PolygonUtilities.GetAngleBetween(basePoint, tipPoint);
			float size = PolygonUtilities.CalculateDistance(basePoint, tipPoint);

			// The cap is three thicknesses long but never more than half the arrow. With length 40
			// and thickness 4, the shaft is max(20, 28) = 28, the cap 12 long, and its corners 6
			// from the axis.
			float shaftEnd = Math.Max(size * 0.5f, size - thickness * 3);
			PointF arrowShaftEnd = PolygonUtilities.GetCirclePoint(basePoint, shaftEnd, angle);

			PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(basePoint, thickness / 2, angle - 90),	// Bottom corner of base
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, thickness / 2, angle - 90),		// Bottom corner of shaft
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, thickness * 1.5f, angle - 90),	// Bottom corner of cap
					tipPoint,																													// Center of tip
				  PolygonUtilities.GetCirclePoint(arrowShaftEnd, thickness * 1.5f, angle + 90),	// Top corner of cap
					PolygonUtilities.GetCirclePoint(arrowShaftEnd, thickness / 2, angle + 90),		// Top corner of shaft
					PolygonUtilities.GetCirclePoint(basePoint, thickness / 2, angle + 90),		// Top corner of base
			  };

			PelroZoSolidBrush brush = new PelroZoSolidBrush(color);
			graphics.DrawPolygon(points, brush, null);
		}

		/// <summary>
		/// Measures the height of the text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <returns>The size of the text rendered.</returns>
		public Size MeasureText(string text, Font font)
		{
			// Text containing a carriage return is measured with a shared multi-line format and no
			// width limit. Other text uses the plain overload.
			if (text.IndexOf('\r') != -1)
			{
				// The format is created on first use and shared by every context.
				if (wrappableTextFormat == null)
				{
					wrappableTextFormat = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Center, true);
				}
				return IndependentText.MeasureText(graphics, text, font, int.MaxValue, wrappableTextFormat);
			}
			else
				return IndependentText.MeasureText(graphics, text, font);
		}

		private static TextFormattingInformation wrappableTextFormat;
		/// <summary>
		/// Measures the height of the text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="constraints">The constraints.</param>
		/// <returns>The size of the text rendered.</returns>
		public Size MeasureText(string text, Font font, Size constraints)
		{
			// Only constraints.Width is used; the height is ignored.
			return IndependentText.MeasureText(graphics, text, font, constraints.Width, TextFormattingInformation.LeftCentreTextFormat);
		}

		/// <summary>
		/// Draws the text in the given bounds.
		/// </summary>
		public void DrawText(string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, bool allowWrap, Color foreColor, Color shadowColor)
		{
			IndependentText.DrawText(graphics, text, font, bounds, hAlign, vAlign, allowWrap, foreColor, shadowColor);
		}

		/// <summary>
		/// Draws a rectangle.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="pen">The drawing pen.</param>
		public void DrawRectangle(Rectangle bounds, PelroZoBrush brush, PelroZoPen pen)
		{
			// This integer overload fills through NativeSupport on the bitmap when there is one,
			// otherwise through Graphics.
			if (brush != null)
			{
				if (this.bitmap != null)
					NativeSupport.FillRectangle(bitmap, bounds, brush);
				else
					graphics.DrawRectangle(bounds, brush, null);
			}
			if (pen != null)
			{
				// Dashed pens of thickness 1.5 or more are drawn by NativeSupport on the bitmap as
				// a closed outline. Solid or thinner pens go through Graphics.
				if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5)
				{
					PointF[] points = new PointF[] {
						new PointF(bounds.X, bounds.Y), 
						new PointF(bounds.Right, bounds.Y), 
						new PointF(bounds.Right, bounds.Bottom), 
						new PointF(bounds.X, bounds.Bottom)
					};
					NativeSupport.DrawDottedLine(bitmap, points, pen.Thickness, true, pen.Color, pen.DashStyle);

				}
				else
					graphics.DrawRectangle(bounds, null, pen);
			}
		}

		/// <summary>
		/// Draws a rectangle.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="pen">The drawing pen.</param>
		public void DrawRectangle(RectangleF bounds, PelroZoBrush brush, PelroZoPen pen)
		{
			// This overload fills through Graphics, unlike the integer overload.
			if (brush != null)
				graphics.DrawRectangle(bounds, brush, null);
			if (pen != null)
			{
				if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5)
				{
					PointF[] points = new PointF[] {
						new PointF(bounds.X, bounds.Y), 
						new PointF(bounds.Right, bounds.Y), 
						new PointF(bounds.Right, bounds.Bottom), 
						new PointF(bounds.X, bounds.Bottom)
					};
					NativeSupport.DrawDottedLine(bitmap, points, pen.Thickness, true, pen.Color, pen.DashStyle);

				}
				else
					graphics.DrawRectangle(bounds, null, pen);
			}
		}

		/// <summary>
		/// Draws an ellipse
		/// </summary>
		public void DrawEllipse(RectangleF bounds, PelroZoBrush brush, PelroZoPen pen)
		{
			graphics.DrawEllipse(bounds, brush, pen);
		}

		/// <summary>
		/// Draws the polygon.
		/// </summary>
		/// <param name="polygon">The polygon.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="pen">The drawing pen.</param>
		public void DrawPolygon(PointF[] polygon, PelroZoBrush brush, PelroZoPen pen)
		{
			if (brush != null)
			{
				// With no bitmap the fill falls back to Graphics.
				if (this.bitmap != null)
					NativeSupport.FillPolygon(bitmap, polygon, brush);
				else
					graphics.FillPolygon(brush, polygon);
			}
			if (pen != null)
			{
				if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5)
				{
					NativeSupport.DrawDottedLine(bitmap, polygon, pen.Thickness, true, pen.Color, pen.DashStyle);

				}
				else
					graphics.DrawPolygon(pen, polygon);
			}
		}

		/// <summary>
		/// Draws the line.
		/// </summary>
		/// <param name="pen">The pen.</param>
		/// <param name="points">The points.</param>
		public void DrawLines(PelroZoPen pen, PointF[] points)
		{
			// Same split as for rectangles, but the path is left open.
			if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5)
			{
				NativeSupport.DrawDottedLine(bitmap, points, pen.Thickness, false, pen.Color, pen.DashStyle);

			}
			else
				Garvelix.PelroZo.Drawing.SystemDrawingGraphicsExtensions.DrawLines(graphics, pen, points);
		}

		/// <summary>
		/// Draws the line.
		/// </summary>
		/// <param name="pen">The pen.</param>
		/// <param name="p1">The first point.</param>
		/// <param name="p2">The second point.</param>
		public void DrawLine(PelroZoPen pen, PointF p1, PointF p2)
		{
			DrawLines(pen, new PointF[]{p1, p2});
		}

		/// <summary>
		/// Placeholder for saving the drawing state; does nothing.
		/// </summary>
		public void Save()
		{
		}

		/// <summary>
		/// Placeholder for restoring the drawing state; does nothing.
		/// </summary>
		public void Restore()
		{
		}
	}
}
