/*
 * Draws radio navigation aid symbols on a projected chart and moves them off aerodrome markers
 * when they would overlap. RenderRadioAid projects the aid's position to a pixel point and sizes a
 * square from the aid type and the caller's scale. At middle scales it draws a VOR compass rose
 * underneath. When avoid rectangles are supplied, it searches rings around the point for a free
 * slot and draws an arrow between the moved symbol and its true position. It then draws the
 * type-specific glyph, records the hit-test area and registers a label. The avoid lists are shared
 * and changed: every slot that is claimed is appended, so later aids also steer clear of earlier
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {
	/// <summary>
	/// Draws common symbols to handle the display of aeronautical radio aids.
	/// </summary>
	static class RadioAidRendering {
		/// <summary>
		/// The rose diameter is six whole miles in pixels, capped at 60 mm of scaled rendering and
		/// truncated to an int.
		/// </summary>
		public static int CalculateVorCompassRoseSize(MercatorProjection projection) {
			return (int) Math.Min(projection.WholeMile * 6, ScaledRendering.MM(60));
		}

		public static void RenderRadioAid(RenderEntityEventArgs e, RadioAid radioAid, PositionGeometry geometry, Dictionary<Aerodrome, List<RectangleF>> avoidRectangles, float scale) {
			Point point = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
			// Integer halving centres the square only approximately: a size of 13 gives an offset
			// of 6, so the square reaches one pixel further right and down.
			int size = (int) (GetRadioAidSizeNew(radioAid, e.Projection.Scale) * scale);
			Rectangle bounds = new Rectangle(point.X - size / 2, point.Y - size / 2, size, size);
			// The rose is drawn before the symbol so the symbol sits on top. Subtracting the map
			// rotation from the declination keeps the rose's north aligned with the rotated chart.
			if (radioAid.IsVor && e.Projection.Scale >= 250000 && e.Projection.Scale <= 750000) {
				int size2 = CalculateVorCompassRoseSize(e.Projection);
				DrawVorCompassRose(e.Context, new RectangleF(point.X - size2 / 2, point.Y - size2 / 2, size2, size2), radioAid.MagneticDeclination - e.Projection.Rotation);
			}
			if (avoidRectangles != null) {
				// The result is rounded to match the integer bounds, so the != test below only
				// catches a real move. An unchanged result means either no overlap or no free slot
				// was found.
				Rectangle newBounds = FindValidRadialPosition(avoidRectangles, radioAid, point, bounds).Round();
				if (newBounds != bounds) {
					Point fromPoint = point;
					// The arrow covers only the middle third of the line between the moved centre
					// and the original point, so it touches neither end. Its thickness is 10% of
					// the distance, with a minimum of 2: a 50 px move gives 5 px.
					point = new Point(newBounds.X + newBounds.Width / 2, newBounds.Y + newBounds.Height / 2);
					float d = PolygonUtilities.CalculateDistance(fromPoint, point);
					float degrees = PolygonUtilities.GetAngleBetween(point, fromPoint);
					float thickness = Math.Max(d * 0.1f, 2f);
					e.Context.DrawArrow(ColorUtility.FromArgb(200, ChartRenderer.Current.TextAnnotationColor),
						PolygonUtilities.GetCirclePoint(point, d * 0.33, degrees),
						PolygonUtilities.GetCirclePoint(point, d * 0.66, degrees), thickness);
					bounds = newBounds;
				}
			}
			RenderRadioAidSymbol(e.Context, radioAid, bounds);
			// The hit test uses the final, possibly moved, bounds, so clicks match where the
			// symbol is actually drawn.
			e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds);
			// Labels appear only at scales up to 750000. With no label, nothing is reserved or
			// added.
			if (e.Projection.Scale <= 750000) {
				PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(radioAid);
				if (label != null) {
					if (radioAid.Type == RadioAidType.Dme && label.Text.IndexOf('/') != -1) { // Combined on same frequency, so don't rotate the label
						e.LabelContext.AddAvoidRectangle(bounds);
					} else {
						e.LabelContext.AddPointLabel(bounds, label, false);
					}
				}
			}
		}

		public static void RenderRadioAidSymbol(DrawingContext graphics, RadioAid radioAid, RectangleF bounds) {
			// A factor of 1 keeps the symbol's standard line width.
			float lineWidthFactor = 1f;
			PelroZoWaypointSymbol symbol = ChartRenderer.Current.CreateWaypointSymbol(radioAid, lineWidthFactor);
			// Types not listed here draw nothing. DmeHub lays an unfilled hexagon outline over the
			// DME rectangle.
			switch (radioAid.Type) {
				case RadioAidType.DmeHub:
					DrawDme(graphics, bounds, symbol.Pen, symbol.Brush);
					DrawVor(graphics, bounds, symbol.Pen, null);
					break;
				case RadioAidType.Dme:
					DrawDme(graphics, bounds, symbol.Pen, symbol.Brush);
					break;
				case RadioAidType.VorTacan:
				case RadioAidType.StandaloneTacan:
					DrawTacan(graphics, bounds, symbol.Pen, symbol.Brush);
					break;
				case RadioAidType.Ndb:
				case RadioAidType.LandBeacon:
					DrawNdb(graphics, bounds, symbol.Pen, symbol.Brush);
					break;
				case RadioAidType.Vor:
					DrawVor(graphics, bounds, symbol.Pen, symbol.Brush);
					break;
			}
		}

		public static void DrawTacan(DrawingContext graphics, RectangleF bounds, PelroZoPen outlinePen, PelroZoBrush fillBrush) {
			graphics.DrawPolygon(new PointF[]{
                new PointF(bounds.X+bounds.Width*0.155f, bounds.Y+bounds.Height*0.022f), 
                new PointF(bounds.X+bounds.Width*0.349f, bounds.Y+bounds.Height*0.146f), 
				new PointF(bounds.X+bounds.Width*0.640f, bounds.Y+bounds.Height*0.146f), 
				new PointF(bounds.X+bounds.Width*0.825f, bounds.Y+bounds.Height*0.022f), 
				new PointF(bounds.X+bounds.Width*0.970f, bounds.Y+bounds.Height*0.314f), 
				new PointF(bounds.X+bounds.Width*0.786f, bounds.Y+bounds.Height*0.426f), 
				new PointF(bounds.X+bounds.Width*0.640f, bounds.Y+bounds.Height*0.730f), 
				new PointF(bounds.X+bounds.Width*0.640f, bounds.Y+bounds.Height*0.977f), 
				new PointF(bounds.X+bounds.Width*0.349f, bounds.Y+bounds.Height*0.977f), 
				new PointF(bounds.X+bounds.Width*0.349f, bounds.Y+bounds.Height*0.730f), 
				new PointF(bounds.X+bounds.Width*0.203f, bounds.Y+bounds.Height*0.438f), 
				new PointF(bounds.X+bounds.Width*0.019f, bounds.Y+bounds.Height*0.303f), 
			}, fillBrush, outlinePen);
			// The centre dot's diameter is 20% of the shorter side. It is filled with the outline
			// colour and has no pen.
			float radius = (float) Math.Min(bounds.Width, bounds.Height) * 0.1f;
			graphics.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - radius, bounds.Y + bounds.Height / 2 - radius, radius * 2, radius * 2),
				new PelroZoSolidBrush(outlinePen.Color), null);
		}

		public static RectangleF InflateRect(RectangleF r, float width, float height) {
			return GraphicsExtensions.InflateRect(r, width, height);
		}

		public static void DrawNdb(DrawingContext graphics, RectangleF bounds, PelroZoPen outlinePen, PelroZoBrush fillBrush) {
			// Three concentric circles are drawn: two dashed rings, then a filled centre. Each
			// step shrinks the circle by the inflation, which is a sixth of the width rounded (18
			// wide gives 3). The dashed pen is 7% of the width, but never thinner than 1.
			int inflation = (int) Math.Round(bounds.Width / 6);
			float penWidth = (float) Math.Max(bounds.Width * 0.07f, 1f);
			PelroZoPen pen = new PelroZoPen(outlinePen.Color, penWidth);
			pen.DashStyle = PelroZoDashStyle.Dash;
			graphics.DrawEllipse(bounds, null, pen);
			bounds = InflateRect(bounds, -inflation, -inflation);
			graphics.DrawEllipse(bounds, null, pen);
			bounds = InflateRect(bounds, -inflation, -inflation);
			graphics.DrawEllipse(bounds, fillBrush, outlinePen);
		}

		public static void DrawDme(DrawingContext graphics, RectangleF bounds, PelroZoPen outlinePen, PelroZoBrush fillBrush) {
			RectangleF centreBounds = bounds;
			// The box keeps the full width, uses 80% of the height and starts 10% down, with every
			// value rounded to whole pixels. The dot is sized and centred from the unmodified
			// bounds kept in centreBounds.
			bounds = new RectangleF((float) Math.Round(bounds.X), (float) Math.Round(bounds.Y + bounds.Height * 0.1), (float) Math.Round(bounds.Width), (float) Math.Round(bounds.Height * 0.8));
			graphics.DrawRectangle(bounds, fillBrush, outlinePen);
			float radius = (float) Math.Min(centreBounds.Width, centreBounds.Height) * 0.15f;
            graphics.DrawEllipse(new RectangleF(centreBounds.X + centreBounds.Width / 2 - radius, centreBounds.Y + centreBounds.Height / 2 - radius, radius * 2, radius * 2),
				new PelroZoSolidBrush(outlinePen.Color), null);
		}

		public static void DrawVor(DrawingContext graphics, RectangleF bounds, Garvelix.PelroZo.Drawing.PelroZoPen outlinePen, Garvelix.PelroZo.Drawing.PelroZoBrush fillBrush) {
			graphics.DrawPolygon(new PointF[]{ // A VOR is hexagonal!!!
                new PointF(bounds.X+bounds.Width*0.0f, (float)Math.Round(bounds.Y + bounds.Height*0.5f)),  
                new PointF(bounds.X+bounds.Width*0.4f, (float)Math.Round(bounds.Y + bounds.Height*0.1f)),  
                new PointF(bounds.X+bounds.Width*0.6f, (float)Math.Round(bounds.Y + bounds.Height*0.1f)), 
				new PointF(bounds.X+bounds.Width*1.0f, (float)Math.Round(bounds.Y + bounds.Height*0.5f)),  
				new PointF(bounds.X+bounds.Width*0.6f, (float)Math.Round(bounds.Y + bounds.Height*0.9f)),  
				new PointF(bounds.X+bounds.Width*0.4f, (float)Math.Round(bounds.Y + bounds.Height*0.9f))  }, fillBrush, outlinePen);
			// The dot is the same size as the DME centre dot, so a DmeHub's two dots coincide.
			float radius = (float) Math.Min(bounds.Width, bounds.Height) * 0.15f;
            graphics.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - radius, bounds.Y + bounds.Height / 2 - radius, radius * 2, radius * 2),
				new PelroZoSolidBrush(outlinePen.Color), null);
		}

		public static void DrawVorCompassRose(DrawingContext graphics, RectangleF bounds, double declination) {
			PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			// The radius comes from the width alone, so the bounds are expected to be square,
			// which is how RenderRadioAid passes them.
			double radius = bounds.Width / 2;
			float longNotchSize = (float) Math.Min(radius * 0.4f, ScaledRendering.MM(6));
			float shortNotchSize = (float) Math.Min(radius * 0.2f, ScaledRendering.MM(3));
			// A placeholder VOR aid is built only to obtain the colour the chart gives VOR
			// symbols.
			PelroZoWaypointSymbol symbol = ChartRenderer.Current.CreateWaypointSymbol(new RadioAid(string.Empty, string.Empty, Garvelix.Mapping.EarthPosition.PelroZo, RadioAidType.Vor, 0, 0d, 0m, 0d), 1f);
			using (Pen pen = new Pen(symbol.Pen.Color)) {
				graphics.Graphics.DrawEllipse(pen, bounds);
				// With a NaN declination, only the circle is drawn.
				if (!double.IsNaN(declination)) {
					// The arrow runs from the centre to the rim at the declination bearing,
					// marking north.
					graphics.DrawArrow(pen.Color, center, PolygonUtilities.GetCirclePoint(center, radius, declination), pen.Width, bounds.Width / 30, shortNotchSize);
					// Ticks are placed every 10° from 10 to 350. Multiples of 90 get long arrows
					// and other multiples of 30 get long lines. The remaining ticks are short
					// lines, drawn only when the rose is at least 70 px wide.
					for (int bearing = 10; bearing < 360; bearing += 10) {
						if (bearing % 90 == 0) {
							graphics.DrawArrow(pen.Color, PolygonUtilities.GetCirclePoint(center, radius - longNotchSize, declination + bearing), PolygonUtilities.GetCirclePoint(center, radius, declination + bearing), pen.Width, bounds.Width / 30, shortNotchSize);
						} else if (bearing % 30 == 0) {
							graphics.Graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(center, radius - longNotchSize, declination + bearing), PolygonUtilities.GetCirclePoint(center, radius, declination + bearing));
						} else if (bounds.Width >= 70) {
							graphics.Graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(center, radius - shortNotchSize, declination + bearing), PolygonUtilities.GetCirclePoint(center, radius, declination + bearing));
						}
					}
				}
			}
		}

		/// <summary>
		/// Aerodromes are checked in dictionary order against only the first rectangle of each
		/// list, and the first one hit is used. The symbol must then clear every rectangle in that
		/// aerodrome's list.
		/// </summary>
		public static RectangleF FindValidRadialPosition(Dictionary<Aerodrome, List<RectangleF>> avoidRectangles, Entity entity, PointF point, RectangleF bounds) {
			Aerodrome avoid = null;
			double intersectRadius = 0;
			foreach (KeyValuePair<Aerodrome, List<RectangleF>> pair in avoidRectangles) {
				if (bounds.IntersectsWith(pair.Value[0])) {
					avoid = pair.Key;
					intersectRadius = pair.Value[0].Width;
					break;
				}
			}
			if (avoid == null) {
				return bounds;
			}
			double searchRadius = Math.Max(bounds.Width, bounds.Height) + 2;
			const double step = 15.0;
			// Rings start just outside the first aerodrome rectangle's width plus half the symbol
			// span and step out by a full symbol span, so at most three rings are tried. Example:
			// a 20-wide symbol beside a 40-wide marker gives a search radius of 22 and rings at
			// 51, 73 and 95.
			for (double radius = intersectRadius + searchRadius / 2; radius <= intersectRadius + searchRadius * 3; radius += searchRadius) {
				// Each ring is tried at 24 bearings, 15° apart. The first free slot is claimed and
				// returned at once.
				for (int bearing = 0; bearing < 360; bearing += (int) step) {
					PointF avoidPoint = PolygonUtilities.GetCirclePoint(point, radius, bearing);
					RectangleF targetBounds = new RectangleF(avoidPoint.X - bounds.Width / 2, avoidPoint.Y - bounds.Height / 2, bounds.Width, bounds.Height);
					if (TryOccupySpace(avoidRectangles[avoid], targetBounds)) {
						return targetBounds;
					}
				}
			}
			// If every slot is blocked, the original bounds come back and the symbol stays where
			// it overlaps.
			return bounds;
		}

		/// <summary>
		/// This is a test-and-claim: on success the bounds are appended, so each later search in
		/// the same list also avoids this slot. Index 0 is never replaced.
		/// </summary>
		static bool TryOccupySpace(List<RectangleF> avoidRectangles, RectangleF bounds) {
			foreach (RectangleF rect in avoidRectangles) {
				if (rect.IntersectsWith(bounds)) {
					return false;
				}
			}
			avoidRectangles.Add(bounds);
			return true;
		}

		#region Non-mapped size configuration

		/// <summary>
		/// Sizes in millimetres are 3.5 for VOR and VorTacan types, 4.5 for NDBs and land beacons,
		/// and 2.5 for all others.
		/// </summary>
		public static float GetRadioAidSizeNew(Garvelix.Aviation.RadioAid radioAid, double mapScale) {
			float result;
			if (radioAid.IsVor || radioAid.Type == RadioAidType.VorTacan) {
				result = ScaledRendering.MM(3.5f);
			} else if (radioAid.Type == RadioAidType.Ndb || radioAid.Type == RadioAidType.LandBeacon) {
				result = ScaledRendering.MM(4.5f);
			} else {
				result = ScaledRendering.MM(2.5f);
			}
			return result;
		}
		#endregion
	}
}
