/*
 * Draws an aerodrome on a chart as a circular symbol sized from map scale and traffic type,
 * registers it for hit testing, places its name label and records its rectangle per aerodrome.
 * RenderAerodromeOnMap is the entry point: it gets a size from GetAirfieldSizeNew, draws close-in
 * detail through AirfieldDetailRendering when zoomed in, then calls RenderAirfieldSymbol.
 * RenderAirfieldSymbol picks a filled or outline-only shape routine and overlays a traffic-type
 * glyph. Both shape routines take runway directions from GetRunwayBearings. The only shared state
 * is what the caller passes in: the event args' results and label context, and the rectangle
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation.Weather;

namespace Garvelix.PelroZo.Mapping
{
    internal static class AirfieldSymbolRendering
    {
        #region Airfield Rendering Method

        /// <summary>
        /// Fills e.Result or e.Results, draws the symbol, adds or suppresses the label, and appends
        /// the symbol rectangle to airfieldRectangles. The scale argument multiplies the size
        /// chosen for the map scale.
        /// </summary>
        public static void RenderAerodromeOnMap (RenderEntityEventArgs e, Aerodrome airfield, ChartRenderer renderer, PositionGeometry geometry, 
            EntityLabellingOptions options, Dictionary<Aerodrome, List<RectangleF>> airfieldRectangles, WindInformation wind, 
            AirfieldDetailRenderingOptions airfieldDetailRenderingOptions, float scale)
        {
            // The product is truncated to int. For example, a value of 13.9 from the size lookup
            // and scale gives 13.
            int size = (int)(GetAirfieldSizeNew(airfield, e.Projection.Scale) * scale);

            Point p = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
            // The rectangle is size by size, centred on the projected point. With an odd size such
            // as 13 it starts at p.X - 6, so the centre sits half a pixel off.
            Rectangle r = new Rectangle(p.X - size / 2, p.Y - size / 2, size, size);
            // This is set before any detail drawing so that a hit-test result exists on every
            // path.
            e.Result = EntityRenderResult.CreateHitTestRectangle(airfield, r);

		    // Render the runways only when we're quite close in.
            if ((e.Projection.Scale <= 250000) && (airfield.TrafficType != AirfieldPrimaryTrafficType.Seaplane))
		    {
                // The detail renderer may leave its own hit-test results in e.Results, which the
                // next block keeps.
                AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(e, renderer, airfield, wind, airfieldDetailRenderingOptions);
                
                // When detail results exist, the symbol rectangle is appended as the last entry
                // instead of replacing them. For example, 2 detail results become an array of 3.
                if (e.Results != null && e.Results.Length != 0)
                {
                    EntityRenderResult[] combined = new EntityRenderResult[e.Results.Length + 1];
                    Array.Copy(e.Results, combined, e.Results.Length);
                    combined[combined.Length-1] = EntityRenderResult.CreateHitTestRectangle(airfield, r);
                    e.Results = combined;
                }
                else
                {
                    e.Result = EntityRenderResult.CreateHitTestRectangle(airfield, r);
                }

                // Close in, the symbol is drawn with no fill and no runway strokes, leaving the
                // runways to the detail renderer.
                RenderAirfieldSymbol(e.Context, airfield, renderer, r, false, false, e.Projection.Rotation);
		    }
		    else
		    {
                // Farther out, or for seaplane bases, the symbol is filled and carries its own
                // runway strokes.
                RenderAirfieldSymbol(e.Context, airfield, renderer, r, true, true, e.Projection.Rotation);
		    }

			PelroZoLabel label = renderer.CreateEntityLabel(airfield, options, e.Projection.Scale, false);

            // The label is dropped only when detail options exist with ShowTrafficGuidance off.
            // Null options keep the label.
            if (label != null && airfieldDetailRenderingOptions != null && !airfieldDetailRenderingOptions.ShowTrafficGuidance)
            {
                label = null;
                // The symbol area is still reserved so that other labels stay clear of it.
                e.LabelContext.AddAvoidRectangle(r);
            }

            if (label != null)
            {
                // The name goes beside the symbol and whatever the detail renderer keeps labels
                // clear of (a METAR's wind), so it is not lost inside that area.
                Rectangle labelBounds = r;
                // Rectangle.Ceiling rounds each non-empty hit-test bound outward before the union,
                // so the label box covers every detail result.
                if (e.Results != null)
                    foreach (EntityRenderResult result in e.Results)
                        if (result.HitTestBounds != RectangleF.Empty)
                            labelBounds = Rectangle.Union(labelBounds, Rectangle.Ceiling(result.HitTestBounds));
                e.LabelContext.AddPointLabel(labelBounds, label, false);
            }

            // The dictionary accumulates across calls, so an aerodrome drawn more than once gets
            // one rectangle per call in the same list.
            if (airfieldRectangles != null)
            {
                List<RectangleF> rectangles;
                if (airfieldRectangles.TryGetValue(airfield, out rectangles))
                {
                    rectangles.Add(r);
                    return;
                }

                rectangles = new List<RectangleF>();
                rectangles.Add(r);
                airfieldRectangles[airfield] = rectangles;
            }
		}

        #endregion
        #region Runway Bearings Helper Method

        /// <summary>
        /// Yields lazily, re-walking airfield.Runways on each enumeration. Runways without a base
        /// end or with a NaN true bearing are skipped, so the sequence can be empty.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<double> GetRunwayBearings(Aerodrome airfield)
        {
            foreach (Runway r in airfield.Runways)
            {
                if (r.BaseEnd != null)
                {
                    double bearing = r.BaseEnd.GetTrueBearing();
                    if (!Double.IsNaN(bearing))
                        yield return bearing;
                }
            }
        }

        #endregion
        #region Airfield Symbol Rendering Methods

        /// <summary>
        /// The shape is drawn first with the symbol's original pen. A glyph is then drawn over it
        /// for every traffic type except Mixed.
        /// </summary>
        public static void RenderAirfieldSymbol(DrawingContext graphics, Aerodrome airfield, ChartRenderer renderer, RectangleF bounds, bool fillBackground, 
            bool drawRunways, float rotation)
        {            
            // The result is never below 2, so the 1.6 floor never applies. A width of 30 gives 3;
            // a width of 12 gives 1.2, raised to 2.
            float w = Math.Max(bounds.Width / 10, 1.6f);
            w = Math.Max(w, 2f);

            PelroZoWaypointSymbol symbol = renderer.CreateWaypointSymbol(airfield, w);

            // Clearing the brush sends the call to the outline-only shape below.
            if (!fillBackground)
                symbol.Brush = null;

            if (symbol.Brush != null)
                RenderAirfieldSymbolShapeWithBackground(graphics, airfield, bounds, drawRunways, rotation, symbol);
            else
                RenderAirfieldSymbolShapeNoBackground(graphics, airfield, bounds, drawRunways, rotation, symbol);

            if (airfield.TrafficType != AirfieldPrimaryTrafficType.Mixed)
            {
                // This changes the symbol's pen only after the shape has been drawn, so the glyph
                // thickness is width / 10 with a floor of 1.
                symbol.Pen.Thickness = Math.Max(bounds.Width / 10, 1);

                switch (airfield.TrafficType)
                {
                    case AirfieldPrimaryTrafficType.FW: 
                        // Two verticals at 30% and 70% of the width, from a quarter to three
                        // quarters of the height, joined at mid height.
                        graphics.DrawLine(symbol.Pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.25f),
                            new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.75f));

                        graphics.DrawLine(symbol.Pen, new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.25f),
                            new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.75f));

                        graphics.DrawLine(symbol.Pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.5f),
                            new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.5f));

                        break;

                    case AirfieldPrimaryTrafficType.RW:
                        // A nine-point zigzag across the full width, alternating one pixel above
                        // and below the centre line. The last two points are both +1, so the final
                        // segment is flat.
                        graphics.DrawLines(symbol.Pen, new PointF[] {
                            new PointF(bounds.X + bounds.Width * 0f,    bounds.Y + bounds.Height * 0.5f - 1),
                            new PointF(bounds.X + bounds.Width * 0.125f,   bounds.Y + bounds.Height * 0.5f + 1),
                            new PointF(bounds.X + bounds.Width * 0.25f,  bounds.Y + bounds.Height * 0.5f - 1),
                            new PointF(bounds.X + bounds.Width * 0.375f, bounds.Y + bounds.Height * 0.5f + 1),
                            new PointF(bounds.X + bounds.Width * 0.5f,    bounds.Y + bounds.Height * 0.5f - 1),
                            new PointF(bounds.X + bounds.Width * 0.625f,   bounds.Y + bounds.Height * 0.5f + 1),
                            new PointF(bounds.X + bounds.Width * 0.75f,  bounds.Y + bounds.Height * 0.5f - 1),
                            new PointF(bounds.X + bounds.Width * 0.875f, bounds.Y + bounds.Height * 0.5f + 1),
                            new PointF(bounds.X + bounds.Width * 1f,    bounds.Y + bounds.Height * 0.5f + 1)});
                        break;

                    case AirfieldPrimaryTrafficType.RF:
                        // Five points forming an M: up the left vertical, down to the centre, up
                        // to the right top, then down the right vertical.
                        graphics.DrawLines(symbol.Pen, new PointF[] {
                                new PointF(bounds.X + bounds.Width * 0.3f,  bounds.Y + bounds.Height * 0.75f),
                                new PointF(bounds.X + bounds.Width * 0.3f,  bounds.Y + bounds.Height * 0.25f),
                                new PointF(bounds.X + bounds.Width * 0.5f,  bounds.Y + bounds.Height * 0.5f),
                                new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.25f), 
                                new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.75f)});
                        break;

                    case AirfieldPrimaryTrafficType.Seaplane:
                        // Two diagonals forming an X over the middle half of the bounds.
                        graphics.DrawLine(symbol.Pen, new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.25f),
                                                      new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.75f));
                        graphics.DrawLine(symbol.Pen, new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.25f),
                                                      new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.75f));
                        break;

                    case AirfieldPrimaryTrafficType.Glider:
                        // The font is fitted to half the symbol width and disposed after use. If
                        // no font is returned, no letter is drawn.
                        using (Font font = IndependentText.CreateFontToFitWidth (graphics, "Tahoma", FontStyle.Regular, bounds.Width * 0.5f, "G"))
                        {
                            if (font != null)
                            {
                                graphics.DrawText("G", font, Rectangle.Ceiling(bounds), TextHAlign.Center, TextVAlign.Middle, false, symbol.Pen.Color, ColorUtility.Transparent);
                            }
                        }
                        break;

                    case AirfieldPrimaryTrafficType.BusinessHub:
                        using (Font font = IndependentText.CreateFontToFitWidth(graphics, "Tahoma", FontStyle.Regular, bounds.Width * 0.5f, "B"))
                        {
                            if (font != null)
                            {
                                graphics.DrawText("B", font, Rectangle.Ceiling(bounds), TextHAlign.Center, TextVAlign.Middle, false, symbol.Pen.Color, ColorUtility.Transparent);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Draws an unfilled circle. Each runway becomes two short ticks outside it, from radius
        /// 0.5·width out to 0.8·width. A width of 20 gives ticks from 10 to 16 pixels from the
        /// centre.
        /// </summary>
        private static void RenderAirfieldSymbolShapeNoBackground(DrawingContext graphics, Aerodrome airfield, RectangleF bounds, 
            bool drawRunways, float rotation, PelroZoWaypointSymbol symbol)
        {
            PointF center = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
            double rd = bounds.Width * 0.8f;

            graphics.DrawEllipse(bounds, null, symbol.Pen);

            if (drawRunways)
            {
                foreach(double bearing in GetRunwayBearings(airfield))
                {
                    double b = bearing;

                        // Angles are the true bearing minus the map rotation, so the ticks turn
                        // with the map. Adding 180 gives the reciprocal end.
                        PointF pA = PolygonUtilities.GetCirclePoint(center, rd, b - rotation);
                        PointF pB = PolygonUtilities.GetCirclePoint(center, rd, b - rotation + 180);

                        graphics.DrawLine(symbol.Pen, pA, PolygonUtilities.GetCirclePoint(center, bounds.Width * 0.5f, b - rotation));
                        graphics.DrawLine(symbol.Pen, pB, PolygonUtilities.GetCirclePoint(center, bounds.Width * 0.5f, b - rotation + 180));
                }
            }
        }

        /// <summary>
        /// The drawing order gives outlined runways: thick pen-coloured lines, then the filled disc
        /// over their middle, then thinner brush-coloured lines on top.
        /// </summary>
        private static void RenderAirfieldSymbolShapeWithBackground(DrawingContext graphics, Aerodrome airfield, RectangleF bounds, 
            bool drawRunways, float rotation, PelroZoWaypointSymbol symbol)
        {
            PointF center = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
            double rd = bounds.Width * 0.8f;

            if (drawRunways)
            {
                // A thickness of 2.5 times the pen makes a border visible on both sides of the
                // inner line drawn later.
                PelroZoPen outlinePen = new PelroZoPen(symbol.Pen.Color, symbol.Pen.Thickness * 2.5f);

                foreach(double bearing in GetRunwayBearings(airfield))
                {
                    double b = bearing;

                    PointF pA = PolygonUtilities.GetCirclePoint(center, rd, b - rotation);
                    PointF pB = PolygonUtilities.GetCirclePoint(center, rd, b - rotation + 180);

                    graphics.DrawLine(outlinePen, pA, pB);
                }
            }

            // The fill covers the centre of the thick lines, so only their parts outside the
            // circle stay visible.
            graphics.DrawEllipse(bounds, symbol.Brush, symbol.Pen);

            // The inner lines need a solid brush colour, so any other brush leaves only the thick
            // outlines.
            if (drawRunways && symbol.Brush is PelroZoSolidBrush)
            {
                PelroZoPen runwayPen = new PelroZoPen((symbol.Brush as PelroZoSolidBrush).Color, symbol.Pen.Thickness);

                foreach(double bearing in GetRunwayBearings(airfield))
                {
                    double b = bearing;

                    // Shortening the radius by one pen thickness lets the outline show past the
                    // inner line at each end.
                    PointF pA = PolygonUtilities.GetCirclePoint(center, rd - symbol.Pen.Thickness, b - rotation);
                    PointF pB = PolygonUtilities.GetCirclePoint(center, rd - symbol.Pen.Thickness, b - rotation + 180);

                    graphics.DrawLine(runwayPen, pA, pB);
                }
            }

            if (drawRunways && symbol.Brush is PelroZoSolidBrush)
            {
                // For Mixed fields, each asphalt or concrete runway is redrawn as outline plus
                // inner line after every other runway. Hard runways therefore lie on top where
                // runways cross.
                if (airfield.TrafficType == AirfieldPrimaryTrafficType.Mixed)
                {
                    // Draw all of the tarmac runways WITH extended outlines.

                    foreach (Runway r in airfield.Runways)
                    {
                        if (r.BaseEnd != null && IsHardRunway(r.SurfaceType))
                        {
                            double b = r.BaseEnd.GetTrueBearing();

                            if (!Double.IsNaN(b))
                            {
                                PelroZoPen outlinePen = new PelroZoPen(symbol.Pen.Color, symbol.Pen.Thickness * 2.5f);
                                PelroZoPen pelroZoPen = new PelroZoPen((symbol.Brush as PelroZoSolidBrush).Color, symbol.Pen.Thickness);

                                PointF pA = PolygonUtilities.GetCirclePoint(center, rd - symbol.Pen.Thickness, b - rotation);
                                PointF pB = PolygonUtilities.GetCirclePoint(center, rd - symbol.Pen.Thickness, b - rotation + 180);

                                graphics.DrawLine(outlinePen, pA, pB);
                                graphics.DrawLine(pelroZoPen, pA, pB);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only asphalt and concrete count; every other surface returns false.
        /// </summary>
        private static bool IsHardRunway(RunwaySurfaceType surface)
        {
            switch (surface)
            {
                case RunwaySurfaceType.Asphalt:
                case RunwaySurfaceType.Concrete:
                    return true;

                default:
                    return false;
            }
        }

        #endregion
        #region Airfield Size Calculator

        /// <summary>
        /// The value passed to ScaledRendering.MM depends on scale band and type. At 1:1,000,000
        /// and beyond, military Mixed fields and all non-Mixed fields get 2.0, other Mixed fields
        /// 2.75.
        /// </summary>
        public static float GetAirfieldSizeNew(Aerodrome airfield, double mapScale)
        {
            float size;

            if (mapScale >= 1000000)
            {
                if (airfield.TrafficType == AirfieldPrimaryTrafficType.Mixed)
                {
                    size = airfield.UsageType == AirfieldOwnership.Military ? ScaledRendering.MM(2.0f) : ScaledRendering.MM(2.75f);
                }
                else
                {
                    size = ScaledRendering.MM(2.0f);
                }
            }
            else
            {
                // Below 1:1,000,000, Mixed fields get 2.75 if military and 3.5 otherwise. Seaplane
                // bases get 2.0 and other types 2.5.
                if (airfield.TrafficType == AirfieldPrimaryTrafficType.Mixed)
                {
                    size = airfield.UsageType == AirfieldOwnership.Military ? ScaledRendering.MM(2.75f) : ScaledRendering.MM(3.5f);
                }
                else if (airfield.TrafficType == AirfieldPrimaryTrafficType.Seaplane)
                {
                    size = ScaledRendering.MM(2.0f);
                }
                else
                {
                    size = ScaledRendering.MM(2.5f);
                }
            }

            return size;
        }

        #endregion
    }
}
