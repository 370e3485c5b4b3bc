/*
 * Draws point features on a projected chart (spot elevations, towns, user waypoints, and visual
 * and instrument reporting points) and draws small waypoint icons inside a given rectangle. Each
 * RenderXOnMap method projects the geometry position to a rounded pixel point and builds a square
 * centred on it from a size function times the caller's scale. It then draws the symbol and hands
 * that square to the label context with a label from ChartRenderer.Current; for towns, user
 * waypoints and reporting points it also records the square as the hit-test result.
 * DrawWaypointIcon reuses the same size functions and symbol drawers at a fixed scale of 500000,
 * resized to fit the target rectangle.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using SystemDrawing = System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Extra functionality for entity rendering
    /// </summary>
    static class SpotEntityRendering
    {
        #region Spot elevation rendering

        public static void RenderSpotElevationOnMap(
            RenderEntityEventArgs e,
            SpotElevation spotElevation, PositionGeometry geometry, float scale)
        {
            // The world position is projected into local platform coordinates and rounded to whole
            // pixels, so the square below sits on integer coordinates.
            Point position = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
            int size = (int)(GetSpotElevationSize(e.Projection.Scale) * scale);
            // Integer halving centres the square with a one-pixel bias: size 7 gives an offset of
            // 3, so the square spans from 3 pixels left of the point to 4 pixels right of it.
            Rectangle bounds = new Rectangle(
                position.X - size / 2, position.Y - size / 2,
                size, size);
            var solidBrush = new PelroZoSolidBrush(
                        ChartRenderer.Current.SpotElevationColor);

            // Spot elevations are a filled dot with no outline pen.
            e.Context.DrawEllipse(bounds, solidBrush, null);

            PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(spotElevation);
            // A null label means no label is placed; the dot has already been drawn.
            if (label != null)
                e.LabelContext.AddPointLabel(bounds, label, true);
        }

        /// <summary>
        /// Cities get an MM value of 2.25 and every other importance gets 1.75; the caller
        /// multiplies the result by its scale and truncates it to int.
        /// </summary>
        public static float GetTownWaypointSizeNew(Town town, double mapScale)
        {
            if (town.Importance == TownImportance.City)
            {
                return ScaledRendering.MM(2.25f);
            }
            else
            {
                return ScaledRendering.MM(1.75f);
            }
        }

        /// <summary>
        /// Spot elevations use a fixed MM value of 1.
        /// </summary>
        public static float GetSpotElevationSize(double mapScale)
        {
            return ScaledRendering.MM(1f);
        }

        #endregion

        #region Town waypoint rendering

        public static void RenderTownOnMap(
            RenderEntityEventArgs e,
            Town town, PositionGeometry geometry, float scale)
        {
            Point position = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
            int size = (int)(GetTownWaypointSizeNew(town, e.Projection.Scale) * scale);
            Rectangle bounds = new Rectangle(
                position.X - size / 2, position.Y - size / 2,
                size, size);

            // The hit-test rectangle is the same square the symbol is drawn in.
            e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds);

            RenderTownSymbol(e.Context, town, bounds);

            PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(town);
            if (label != null)
                e.LabelContext.AddPointLabel(bounds, label, true);
        }

        /// <summary>
        /// Used by both the map path and DrawWaypointIcon, so a change to the town symbol shows in
        /// both.
        /// </summary>
        public static void RenderTownSymbol(DrawingContext graphics, Town town, RectangleF bounds)
        {
            graphics.DrawEllipse(bounds,
                 ChartRenderer.Current.TownWaypointBrush, ChartRenderer.Current.TownWaypointPen);
        }

        #endregion

        #region User waypoint rendering

        /// <summary>
        /// BlueDot gets an MM value of 1.5 and every other symbol gets 2.5.
        /// </summary>
        public static float GetUserWaypointSizeNew(UserWaypoint waypoint, double mapScale)
        {
            var symbol = waypoint.Symbol;
            if (symbol == UserWaypointSymbol.BlueDot)
            {
                return ScaledRendering.MM(1.5f);
            }
            else
            {
                return ScaledRendering.MM(2.5f);
            }
        }

        public static void RenderUserWaypointOnMap(
            RenderEntityEventArgs e,
            UserWaypoint waypoint, PositionGeometry geometry, float scale)
        {
            Point position = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
            int size = (int)(GetUserWaypointSizeNew(waypoint, e.Projection.Scale) * scale);
            Rectangle bounds = new Rectangle(
                position.X - size / 2, position.Y - size / 2,
                size, size);

            e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds);

            DrawUserWaypoint(e.Context, bounds, waypoint.Symbol);
            PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(waypoint);
            if (label != null)
                e.LabelContext.AddPointLabel(bounds, label, false);
        }

        /// <summary>
        /// Each outlined symbol is stroked twice on the same path: first with the light pen at half
        /// the bounds width, then with the dark pen at a fifth of it, so the dark stroke sits
        /// inside a light halo. A 10-pixel square gets a 5-pixel light stroke under a 2-pixel dark
        /// one. BlueDot uses its own fill and border colours instead, and a second switch adds a
        /// solid centre dot to circle, square and lozenge.
        /// </summary>
        public static void DrawUserWaypoint(DrawingContext graphics, RectangleF bounds, UserWaypointSymbol symbol)
        {
            PelroZoPen lightPen = new PelroZoPen(PelroZoColorTable.UserWaypointLightColor, bounds.Width * 0.5f);
            PelroZoPen darkPen = new PelroZoPen(PelroZoColorTable.UserWaypointDarkColor, bounds.Width * 0.2f);

            switch (symbol)
            {
                case UserWaypointSymbol.Circle:
                    graphics.DrawEllipse(bounds, null, lightPen);
                    graphics.DrawEllipse(bounds, null, darkPen);
                    break;
                case UserWaypointSymbol.Square:
                    // The square's rectangle is passed through InflateRect with -0.5 on each axis,
                    // and both strokes use the result.
                    RectangleF rect = RadioAidRendering.InflateRect(bounds, -0.5f, -0.5f);
                    graphics.DrawRectangle(rect, (PelroZoBrush)null, lightPen);
                    graphics.DrawRectangle(rect, (PelroZoBrush)null, darkPen);
                    break;
                case UserWaypointSymbol.Lozenge:
                    // The vertices run left-middle, top-middle, right-middle, bottom-middle,
                    // giving a diamond that touches each edge of bounds at its midpoint.
                    PointF[] vertices = new PointF[]
                 {
                     new PointF(bounds.X, bounds.Y + bounds.Height / 2),
                     new PointF(bounds.X + bounds.Width / 2, bounds.Y),
                     new PointF(bounds.Right, bounds.Y + bounds.Height / 2),
                     new PointF(bounds.X + bounds.Width / 2, bounds.Bottom),
                 };
                    graphics.DrawPolygon(vertices, null, lightPen);
                    graphics.DrawPolygon(vertices, null, darkPen);
                    break;
                case UserWaypointSymbol.Plus:
                    // Both light strokes are drawn before either dark stroke, so the second light
                    // arm does not cover the first dark arm where they cross.
                    graphics.DrawLine(lightPen, new PointF(bounds.X, bounds.Y + bounds.Height / 2), new PointF(bounds.Right, bounds.Y + bounds.Height / 2));
                    graphics.DrawLine(lightPen, new PointF(bounds.X + bounds.Width / 2, bounds.Y), new PointF(bounds.X + bounds.Width / 2, bounds.Bottom));
                    graphics.DrawLine(darkPen, new PointF(bounds.X, bounds.Y + bounds.Height / 2), new PointF(bounds.Right, bounds.Y + bounds.Height / 2));
                    graphics.DrawLine(darkPen, new PointF(bounds.X + bounds.Width / 2, bounds.Y), new PointF(bounds.X + bounds.Width / 2, bounds.Bottom));
                    break;
                case UserWaypointSymbol.Cross:
                    // These are corner-to-corner diagonals; as with Plus, the light strokes go
                    // first so the dark ones stay on top at the crossing.
                    graphics.DrawLine(lightPen, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
                    graphics.DrawLine(lightPen, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
                    graphics.DrawLine(darkPen, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
                    graphics.DrawLine(darkPen, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
                    break;
                case UserWaypointSymbol.BlueDot:
                    PelroZoBrush backBrush = new PelroZoSolidBrush(PelroZoColorTable.UserWaypointBlueDotFillColor);
                    // This pen gets a colour only, unlike the two width-scaled pens above.
                    PelroZoPen edgePen = new PelroZoPen(PelroZoColorTable.UserWaypointBlueDotBorderColor);

                    graphics.DrawEllipse(bounds, backBrush, edgePen);
                    break;
            }

            // Plus, Cross and BlueDot match no case here and get no centre dot.
            switch (symbol)
            {
                case UserWaypointSymbol.Circle:
                case UserWaypointSymbol.Square:
                case UserWaypointSymbol.Lozenge:
                    PelroZoBrush penBrush = new PelroZoSolidBrush(PelroZoColorTable.UserWaypointDarkColor);
                    // The diameter is a truncated quarter of the width and its half is
                    // integer-divided: width 10 gives centerSize 2 and an offset of 1, so the dot
                    // spans from 4 to 6 around the centre at 5.
                    int centerSize = (int)(bounds.Width / 4f);
                    graphics.DrawEllipse(new RectangleF(
                        bounds.X + bounds.Width / 2 - centerSize / 2, bounds.Y + bounds.Height / 2 - centerSize / 2,
                        centerSize, centerSize), penBrush, null);
                    break;
            }
        }

        #endregion

        #region Reporting point rendering

        public static void RenderReportingPointOnMap(
           RenderEntityEventArgs e,
           ReportingPoint reportingPoint, PositionGeometry geometry, float scale)
        {
            Point position = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
            // Anything that is not a VisualReportingPoint is sized as a CoordinatePoint and drawn
            // as the instrument triangle.
            VisualReportingPoint visualReportingPoint = reportingPoint as VisualReportingPoint;
            int size = (int)(GetReportingPointSizeNew(
                visualReportingPoint != null ?
                    visualReportingPoint.Type : VisualReportingPointType.CoordinatePoint,
                    e.Projection.Scale) * scale);
            Rectangle bounds = new Rectangle(
                position.X - size / 2, position.Y - size / 2,
                size, size);

            if (visualReportingPoint != null)
            {
                DrawVisualReportingPointSymbol(e.Context, bounds,
                    visualReportingPoint.Type, visualReportingPoint.Flags);
            }
            else
            {
                DrawInstrumentReportingPoint(e.Context, bounds);
            }

            e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds);

            // In both branches the label is added only when the projection scale is at most
            // 750000; the symbol and hit rectangle are kept at any scale.
            if ((visualReportingPoint != null && e.Projection.Scale <= 750000) ||
               (visualReportingPoint == null && e.Projection.Scale <= 750000))
            {
                PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(reportingPoint);
                if (label != null)
                    e.LabelContext.AddPointLabel(bounds, label, false);
            }
        }

        public static void DrawVisualReportingPointSymbol(
            DrawingContext graphics, RectangleF bounds, VisualReportingPointType type, WaypointFlags flags)
        {
            // Pen thickness is a tenth of the width with a floor of 1: width 30 gives 3, and
            // anything under 10 wide gets 1.
            float thickness = Math.Max(bounds.Width * 0.1f, 1);

            // A new VisualReportingPoint carrying the requested type and flags is built so that
            // ChartRenderer.Current chooses the brush and pen from those two values; the other
            // constructor arguments are fixed.
            PelroZoWaypointSymbol symbol = ChartRenderer.Current.CreateWaypointSymbol(
                new VisualReportingPoint(EarthPosition.PelroZo, String.Empty, String.Empty, type, flags, String.Empty),
                thickness);

            graphics.DrawEllipse(bounds, symbol.Brush, symbol.Pen);

            // With no pen, only the ellipse is drawn and no inner mark is added.
            if (symbol.Pen != null)
            {
                switch (type)
                {
                    // Mandatory points get an X whose arms span the middle half of the bounds on
                    // both diagonals.
                    case VisualReportingPointType.MandatoryReportingPoint:
                        graphics.DrawLine(symbol.Pen,
                            new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.25f),
                            new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.75f));
                        graphics.DrawLine(symbol.Pen,
                            new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.75f),
                            new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.25f));
                        break;
                    // Every other type gets a V: it starts 25% across and 30% down, drops to the
                    // centre column at 75% down, and rises back to 75% across.
                    default:
                        graphics.DrawLines(symbol.Pen, new PointF[]
                     {
                         new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.3f),
                         new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.75f),
                         new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.3f)
                     });
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a triangle pointing up, with its base one pixel above bounds.Bottom and a pen
        /// thickness of 12% of the width with a floor of 1.2: width 20 gives 2.4, and width 5 gives
        /// 1.2.
        /// </summary>
        public static void DrawInstrumentReportingPoint(DrawingContext graphics, RectangleF bounds)
        {
            float thickness = Math.Max(bounds.Width * 0.12f, 1.2f);

            PelroZoWaypointSymbol symbol = ChartRenderer.Current.CreateWaypointSymbol(
                new InstrumentReportingPoint(String.Empty, EarthPosition.PelroZo),
                thickness);

            PointF[] points = new PointF[]
                 {
                     new PointF(bounds.X, bounds.Bottom - 1),
                     new PointF(bounds.X + bounds.Width / 2, bounds.Y),
                     new PointF(bounds.Right, bounds.Bottom - 1 ),
                 };
            graphics.DrawPolygon(points, symbol.Brush, symbol.Pen);
        }

        #endregion

        /// <summary>
        /// Rectangle.Round rounds X, Y, Width and Height each to the nearest integer;
        /// DrawWaypointIcon uses it after centring a float-sized square.
        /// </summary>
        private static Rectangle RoundRectangle(RectangleF bounds)
        {
            return Rectangle.Round(bounds);
        }

        /// <summary>
        /// At map scales of 1000000 or more every type shares an MM value of 2. Below that,
        /// CoordinatePoint gets 2.5 and other types get 3. DrawWaypointIcon passes 500000, so it
        /// always takes the type-dependent branch.
        /// </summary>
        public static float GetReportingPointSizeNew(VisualReportingPointType type, double mapScale)
        {
            float size;

            if (mapScale >= 1000000)
            {
                size = ScaledRendering.MM(2);
            }
            else
            {
                if (type == VisualReportingPointType.CoordinatePoint)
                {
                    size = ScaledRendering.MM(2.5f);
                }
                else
                {
                    size = ScaledRendering.MM(3f);
                }
            }

            return size;
        }

        /// <summary>
        /// The type checks run in a fixed order and the first match wins, with a gray circle for
        /// any other waypoint. Each branch takes the map size at scale 500000 and multiplies it by
        /// bounds.Height over the MM value of 5, so a bounds twice that height doubles the symbol.
        /// Rectangle is a struct, so reassigning bounds here leaves the caller's rectangle
        /// unchanged.
        /// </summary>
        public static void DrawWaypointIcon(DrawingContext graphics, Waypoint waypoint, Rectangle bounds)
        {
            float drawAreaSize = ScaledRendering.MM(5);
            Aerodrome aerodrome = waypoint as Aerodrome;
            VisualReportingPoint reportingPoint = waypoint as VisualReportingPoint;
            InstrumentReportingPoint instrumentReportingPoint = waypoint as InstrumentReportingPoint;
            UserWaypoint userWaypoint = waypoint as UserWaypoint;
            Town town = waypoint as Town;
            RadioAid radioAid = waypoint as RadioAid;
            if (aerodrome != null)
            {
                float size = AirfieldSymbolRendering.GetAirfieldSizeNew(aerodrome, 500000f)*bounds.Height/drawAreaSize;
                // Aerodrome icons shrink a further 8% after the height ratio is applied.
                size *= 0.92f;

                // The square is centred on the middle of the given bounds and rounded to integers
                // before drawing; the other branches do the same.
                bounds = RoundRectangle(
                    new RectangleF(
                        bounds.X + bounds.Width / 2f - size / 2f, 
                        bounds.Y + bounds.Height / 2f - size / 2f, 
                        size, size));
                AirfieldSymbolRendering.RenderAirfieldSymbol(graphics,
                    aerodrome, ChartRenderer.Current, bounds, true, true, 0f);
            }
            else if (reportingPoint != null)
            {
                float size = GetReportingPointSizeNew(reportingPoint.Type, 500000f)*bounds.Height/drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                DrawVisualReportingPointSymbol(graphics, bounds, reportingPoint.Type, reportingPoint.Flags);
            }
            else if (instrumentReportingPoint != null)
            {
                // Instrument points reuse the CoordinatePoint size, as on the map.
                float size = GetReportingPointSizeNew(VisualReportingPointType.CoordinatePoint, 500000f) * bounds.Height / drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                DrawInstrumentReportingPoint(graphics, bounds);
            }
            else if (userWaypoint != null)
            {
                float size = GetUserWaypointSizeNew(userWaypoint, 500000f) * bounds.Height / drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                DrawUserWaypoint(graphics, bounds, userWaypoint.Symbol);
            }
            else if (town != null)
            {
                float size = GetTownWaypointSizeNew(town, 500000f) * bounds.Height / drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                RenderTownSymbol(graphics, town, bounds);
            }
            else if (radioAid != null)
            {
                float size = RadioAidRendering.GetRadioAidSizeNew(radioAid, 500000f) * bounds.Height / drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                RadioAidRendering.RenderRadioAidSymbol(graphics, radioAid, bounds);
            }
            else
            {
                float size = ScaledRendering.MM(2.5f) * bounds.Height / drawAreaSize;
                bounds = RoundRectangle(new RectangleF(
                    bounds.X + bounds.Width / 2f - size / 2f, 
                    bounds.Y + bounds.Height / 2f - size / 2f, size, size));

                // The fallback outline pen is a tenth of the icon size thick.
                graphics.DrawEllipse(bounds, null, new PelroZoPen(ColorUtility.Gray, size * 0.1f));
            }
        }
    }
}
