/*
 * Draws airspace and NOTAM areas on a Mercator chart, labels them, and answers hit tests on what
 * was drawn. RenderNotam picks how a NOTAM is drawn from the representation the NOTAM manager
 * supplies, and usually hands off to RenderAirspace. RenderAirspace fills, outlines and labels the
 * area, then records an EntityRenderResult whose hit-test data HitTestAirspace later checks. When
 * a caller passes a shared list of blocks, RenderAirspace sorts aggregatable airspace into it, and
 * RenderAllAggregateAirspace must run afterwards to merge, buffer, clip and fill each block's edge
 * band with Clipper. Symbol drawing, rotated text helpers, a side-view fill and a virtual radar
 * filter share the same renderer pens and brushes.
 */
namespace Garvelix.PelroZo.Mapping
{
    #region Using Directives

    using Drawing;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Aviation;
    using Aviation.Managers;
    using Garvelix.Mapping;

    using ClipperLib;

    #endregion

    /// <summary>
    /// Holds no state; each method works only from its arguments and the render event it is given.
    /// </summary>
    static class AirspaceRendering
    {
        #region Notam

        public static void RenderNotam(RenderEntityEventArgs e,
            Notam notam, ChartRenderer renderer, TwoDimensionalGeometry geometry,
            float scale, NotamMappingOptions notamMappingOptions, DataManager dataManager, ChartFeatures features)
        {
            // The as cast yields null when the manager returns some other representation type.
            // That case, like the shared self-representation instance, skips the special handling
            // and drops to the plain rendering at the bottom.
            NotamGraphicalRepresentation representation =
                dataManager.NotamManager.GetOrCreateRepresentation(notam) as NotamGraphicalRepresentation;

            if (representation != null && representation != NotamSelfRepresentation.Instance)
            {
                // OriginalAction decides what happens to the NOTAM's own geometry before any
                // alternate drawing. Mask renders it as ordinary airspace without aggregation, and
                // Pass draws only a faint outline at alpha 50 of the outline pen colour. Other
                // values draw nothing here.
                switch (representation.OriginalAction)
                {
                    case GraphicalNotamOriginalAction.Mask:
                        RenderAirspace(e, notam, renderer, geometry, scale, null, features, dataManager);
                        break;
                    case GraphicalNotamOriginalAction.Pass:
                        PelroZoPen pen = renderer.CreateAirspaceOutlinePen(notam, e.Projection);
                        PelroZoPen ghostPen = new PelroZoPen(ColorUtility.FromArgb(50, pen.Color), pen.Thickness);
                        MapDrawingUtilities.DrawTwoDimensionalGeometry(
                            e.Context, e.ProjectedDataCache, e.Projection, geometry, null, ghostPen);
                        break;
                }

                // An alternate geometry replaces the rest of this method, including the fallback
                // rendering and its fill override.
                NotamAlternateGeometryRepresentation r = representation as NotamAlternateGeometryRepresentation;
                if (r != null)
                {
                    RenderNotamWithAlternateGeometry(e, notam, renderer, geometry, r, scale, features, dataManager);
                    return;
                }

                NotamAirspaceReferenceRepresentation ra = representation as NotamAirspaceReferenceRepresentation;
                if (ra != null)
                {
                    // References are resolved on first render. If resolution leaves Airspace null,
                    // control falls through to the plain rendering below.
                    if (!ra.Resolved)
                        dataManager.AirspaceManager.ResolveAirspaceReference(ra);

                    if (ra.Airspace != null)
                    {
                        foreach (AirspaceEntity a in ra.Airspace)
                        {
                            // Each referenced airspace is traced in the NOTAM's colour at alpha
                            // 125, with a width of one mile on screen capped at 3 mm. For example,
                            // WholeMile 8 and MM(3) 11 give an 8 px line.
                            Color oColor = ChartRenderer.CreateNotamPen(notam, e.Projection).Color;

                            PelroZoPen oPen = renderer.CreateAirspaceOutlinePen(a, e.Projection),
                                oPen2 = new PelroZoPen(ColorUtility.FromArgb(125, oColor),
                                    System.Math.Min(e.Projection.WholeMile, ScaledRendering.MM(3)));

                            MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache,
                               e.Projection, a.Geometry, null, oPen2);
                        }

                        // The reference representation itself becomes the hit-test data, so
                        // HitTestAirspace tests the point against each referenced airspace's
                        // geometry rather than the NOTAM's own.
                        e.Result = new EntityRenderResult(e.Entity, RectangleF.Empty, null,
                            new HitTest(HitTestAirspace), ra);

                        return;
                    }
                }
            }

            // Casting -1 to the enum is the "no override" sentinel. RenderAirspace compares
            // against the same value and, when it matches, keeps the fill rule chosen with the
            // brush.
            AirspaceFillRule overrideFill = (AirspaceFillRule) (-1);

            // Don't fill, ever
            if (notam.Radius > notamMappingOptions.MaximumRadius)
                overrideFill = AirspaceFillRule.NeverFill;

            RenderAirspace(e, notam, renderer, geometry, scale, overrideFill, null, features, dataManager);
        }

        /// <summary>
        /// Draws the alternate geometry according to its runtime type: polylines as dashed lines,
        /// multipoints as icons or crosses, and polygons through RenderAirspace. Any other type
        /// draws nothing and sets no result.
        /// </summary>
        static void RenderNotamWithAlternateGeometry(RenderEntityEventArgs e,
            Notam notam, ChartRenderer renderer, TwoDimensionalGeometry geometry,
            NotamAlternateGeometryRepresentation alternateGeometryRepresentation, float scale, ChartFeatures features, DataManager dataManager)
        {
            TwoDimensionalGeometry tdg = alternateGeometryRepresentation.AlternateGeometry;
            PolylineGeometry plg = tdg as PolylineGeometry;

            if (plg != null)
            {
                // The width is an eighth of a mile on screen, at least 2.5 px and at most 2 mm.
                // For example, EighthMile 1.2 gives 2.5, while a very large EighthMile gives
                // MM(2). A NaN EighthMile makes Math.Max return NaN, which the next test catches.
                float penSize = System.Math.Min(System.Math.Max(e.Projection.EighthMile, 2.5f), ScaledRendering.MM(2));

                if (!float.IsNaN(penSize))
                {
                    // This pen is built at width 1 only to borrow its colour and outline colour
                    // for the dashed pen.
                    PelroZoPen p1 = ChartRenderer.CreateNotamPen(notam, 1);
                    PelroZoPen p = new PelroZoPen(p1.Color, penSize) { OutlineColor = p1.OutlineColor, DashStyle = PelroZoDashStyle.Dash };

                    MapDrawingUtilities.DrawTwoDimensionalGeometry(
                       e.Context, e.ProjectedDataCache, e.Projection, plg, null, p);
                }

                // Calculate hit-test polygon
                penSize = System.Math.Max(penSize, ScaledRendering.HitTestSize);
                // The hit-test band uses the drawn width, raised to HitTestSize when thinner, so
                // thin dashed lines can still be hit.
                e.Result = EntityRenderResult.CreateHitTestPolygon(e.Entity,
                    CreatePolylineHitTestPolygon(plg, penSize, e.ProjectedDataCache, e.Projection));
                return;
            }

            MultiPointGeometry mpg = tdg as MultiPointGeometry;
            if (mpg != null)
            {
                if (e.Projection.Scale <= 1e6)
                {
                    // Only display when zoomed in to a scale of at least 1:1,000,000

                    List<RectangleF> rectangles = new List<RectangleF>();

                    PelroZoPen pen = renderer.CreateAirspaceOutlinePen(notam, e.Projection);
                    // Cross arms reach penSize from the point along each diagonal, where penSize
                    // is half a mile capped at 3 mm. The square of side 2 × penSize around each
                    // point is kept for hit testing.
                    float penSize = System.Math.Min(e.Projection.HalfMile, ScaledRendering.MM(3));

                    foreach (PointF point in
                        MapDrawingUtilities.GetOrCreatePoints(e.ProjectedDataCache, e.Projection, mpg))
                    {
                        // Points whose NOTAM codes are OB and CE get an obstruction icon instead
                        // of a cross.
                        if (notam.Code1 == "OB" && notam.Code2 == "CE")
                        {
                            float height = ScaledRendering.MM(5);
                            float width = height * 0.33f;

                            // The icon is 5 mm tall and a third as wide, with its bottom centre on
                            // the point. For example, MM(5) = 20 gives a 6.6 × 20 rectangle
                            // starting at (x − 3.3, y − 20).
                            RectangleF rect = new RectangleF(point.X - width / 2, point.Y - height, width, height);
                            ObstructionRendering.RenderIcaoObstruction(e.Context, rect, pen.Color, true);
                            rectangles.Add(rect);
                        }
                        else
                        {
                            e.Context.DrawLine(pen, new PointF(point.X - penSize, point.Y - penSize),
                                new PointF(point.X + penSize, point.Y + penSize));
                            e.Context.DrawLine(pen, new PointF(point.X + penSize, point.Y - penSize),
                                new PointF(point.X - penSize, point.Y + penSize));

                            rectangles.Add(new RectangleF(point.X - penSize, point.Y - penSize,
                                penSize * 2, penSize * 2));
                        }
                    }

                    // The rectangle list is the hit-test data, which HitTestAirspace treats as
                    // marker boxes. When the view is zoomed out past 1:1,000,000, no markers are
                    // drawn and no result is set.
                    e.Result = new EntityRenderResult(e.Entity, RectangleF.Empty, null,
                        new HitTest(HitTestAirspace), rectangles);
                }

                return;
            }

            PolygonGeometry pg = tdg as PolygonGeometry;
            HolyPolygonGeometry hpg = tdg as HolyPolygonGeometry;

            // Both plain and holed polygons are accepted. The aggregation list is passed as null,
            // so this drawing never joins an aggregate block.
            if (pg != null || hpg != null)
            {
                // Render as a normal airspace using the alternate geometry.

                RenderAirspace(e, notam, renderer, tdg, scale, null, features, dataManager);
            }
        }

        /// <summary>
        /// Samples the circle every 15 degrees of bearing at great-circle distance Radius from
        /// Centre, which gives exactly 24 vertices (360 / 15), each projected to local platform
        /// coordinates.
        /// </summary>
        static PointF[] CreateCircleHitTestPolygon(CircleGeometry circle, MercatorProjection projection)
        {
            PointF[] p = new PointF[24];

            int i = 0;
            for (int bearing = 0; bearing < 360; bearing += 15)
                p[i++] = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(
                    circle.Centre, bearing, circle.Radius));

            return p;
        }

        /// <summary>
        /// Builds a hit-test shape for a stroked polyline as a chain of closed rectangles, one per
        /// segment, each offset half the thickness to both sides along angle ± 90. Each segment
        /// adds five points, the fifth repeating the first to close the ring, so n points give 5(n
        /// − 1) vertices and fewer than two points give an empty array. For example, four points
        /// with thickness 8 give 15 vertices and rectangles 8 wide.
        /// </summary>
        public static PointF[] CreatePolylineHitTestPolygon(PolylineGeometry polyline, float thickness,
            ProjectedDataCache projectedDataCache, MercatorProjection projection)
        {
            PointF[] points = MapDrawingUtilities.GetOrCreatePoints(projectedDataCache, projection, polyline);
            List<PointF> l = new List<PointF>();

            for (int i = 0; i < points.Length - 1; i++)
            {
                PointF pt1 = points[i], pt2 = points[i + 1];

                // Both ends of a segment use the same angle, so each quad is a rectangle spanning
                // the segment's full length.
                double angle = PolygonUtilities.GetAngleBetween(pt1, pt2);
                PointF pt1a = PolygonUtilities.GetCirclePoint(pt1, thickness / 2, angle - 90);

                l.Add(pt1a);
                l.Add(PolygonUtilities.GetCirclePoint(pt2, thickness / 2, angle - 90));
                l.Add(PolygonUtilities.GetCirclePoint(pt2, thickness / 2, angle + 90));
                l.Add(PolygonUtilities.GetCirclePoint(pt1, thickness / 2, angle + 90));
                l.Add(pt1a);
            }

            return l.ToArray();
        }

        #endregion

        #region Airspace rendering

        /// <summary>
        /// Second pass for aggregated airspace: each block that RenderAirspace collected is merged
        /// into one Clipper path set and drawn as a single edge band, so adjoining members share
        /// one outline.
        /// </summary>
        public static void RenderAllAggregateAirspace(RenderEntityEventArgs e,
            ChartRenderer renderer, List<List<AirspaceEntity>> airspaceBlocks)
        {
            RectangleF screenClip = e.Projection.GetClientBoundsInPlatformCoordinates();

            // Calculate bitmap edges. Need to calculate the entire shapes of the aggregated airspace,
            // and then clip to the screen boundary.
            foreach (List<AirspaceEntity> block in airspaceBlocks)
            {
                // First add in the entire block
                List<List<IntPoint>> fillPolygons = new List<List<IntPoint>>(block.Count);

                // Every member's geometry is converted into integer paths in one list. The code
                // reads block[0], so each block must be non-empty; RenderAirspace creates each
                // block with one member.
                foreach (AirspaceEntity e2 in block)
                    ClipperBridge.AddPolygonsToPolygonList(fillPolygons,
                        e.ProjectedDataCache, e.Projection, e2.Geometry);

                float penSize, fillPenSize;

                // Pen sizes come from the first member only, so every member of a block gets the
                // same band width.
                ChartRenderer.GetAirspacePenSizes(e.Projection.WholeMile, block[0], out penSize, out fillPenSize);

                // Now buffer the combined polygons slightly.
                ClipperOffset offsetter = new ClipperOffset();
                offsetter.AddPaths(fillPolygons, JoinType.jtRound, EndType.etClosedPolygon);

                List<List<IntPoint>> solutionPolygons = new List<List<IntPoint>>();
                // Offsetting a path set also unions overlapping inputs, so touching members merge.
                // If the integer coordinates are tenths of a pixel, as the division by 10 in
                // FillAirspaceEdges implies, a delta of 10 grows each shape by about one pixel.
                offsetter.Execute(ref solutionPolygons, 10);

                RenderAggregateAirspacePolygons(e.Context, renderer, block[0],
                    solutionPolygons, screenClip, penSize, fillPenSize);
            }
        }

        /// <summary>
        /// Draws one aggregate's edge band. The renderer supplies the brush, band width and pen
        /// from the template airspace, and nothing is drawn when both the brush and the pen are
        /// null.
        /// </summary>
        public static void RenderAggregateAirspacePolygons(DrawingContext context, ChartRenderer renderer,
            AirspaceEntity templateAirspace, List<List<IntPoint>> solutionPolygons, RectangleF screenClip,
            float defaultThinPenSize, float defaultFillPenSize)
        {
            float fillPenSize;
            PelroZoPen pen;

            PelroZoBrush fillBrush = renderer.CreateAirspaceAggregateBrush(
                templateAirspace, defaultThinPenSize, defaultFillPenSize, out fillPenSize, out pen);

            // Clip to screen
            if (fillBrush != null || pen != null)
            {
                // An empty screen rectangle skips clipping, and the unclipped paths are filled
                // instead.
                if (screenClip != RectangleF.Empty)
                {
                    Clipper clipper = new Clipper();
                    clipper.AddPaths(solutionPolygons, PolyType.ptSubject, true);

                    // The clip rectangle is grown by the band width plus 2 px, so the inward band
                    // of a shape cut by the clip falls off screen rather than tracing the screen
                    // edge. If InflateRect grows each side like RectangleF.Inflate, a 1000 × 800
                    // view with fillPenSize 6 becomes a 1016 × 816 clip from (−8, −8).
                    screenClip = RadioAidRendering.InflateRect(screenClip, fillPenSize + 2, fillPenSize + 2);
                    PointF[] clipPoints = new PointF[]
                    {
                        new PointF(screenClip.X, screenClip.Y),
                        new PointF(screenClip.Right, screenClip.Y),
                        new PointF(screenClip.Right, screenClip.Bottom),
                        new PointF(screenClip.X, screenClip.Bottom),
                    };

                    clipper.AddPaths(new List<List<IntPoint>>(new List<IntPoint>[]
                        { ClipperBridge.PointsToIntPoints(clipPoints) }), PolyType.ptClip, true);
                    List<List<IntPoint>> output = new List<List<IntPoint>>();

                    // The intersection replaces the path set, so only the on-screen part of each
                    // merged shape reaches the fill.
                    clipper.Execute(ClipType.ctIntersection, output);
                    solutionPolygons = output;
                }

                FillAirspaceEdges(context, solutionPolygons, fillBrush, fillPenSize, pen);
            }
        }

        /// <summary>
        /// Fills a band of width fillPenSize just inside each polygon's outline, using the native
        /// polygon filler.
        /// </summary>
        static void FillAirspaceEdges(DrawingContext context, List<List<IntPoint>> polygons,
            PelroZoBrush brush, float fillPenSize, PelroZoPen pen)
        {
            // Now perform a binary XOR between the original polygon and the new (inner) polygon.
            // This will result in the edges of the original polygons
            List<List<IntPoint>> borders = ClipperBridge.BufferPolygons(polygons, -fillPenSize);

            Clipper xorClipper = new Clipper();
            xorClipper.AddPaths(polygons, PolyType.ptSubject, true);
            xorClipper.AddPaths(borders, PolyType.ptClip, true);
            List<List<IntPoint>> outputPolygons = new List<List<IntPoint>>();

            // If Clipper reports failure, nothing is drawn for this block.
            if (!xorClipper.Execute(ClipType.ctXor, outputPolygons))
                return;

            int pointCount = 0;

            foreach (List<IntPoint> outputPolygon in outputPolygons)
                pointCount += outputPolygon.Count;

            // The band rings are flattened into one point array, plus the start index of each
            // ring, which is the layout NativeSupport.FillPolygon takes. For example, rings of 5
            // and 4 points give 9 points and start indices {0, 5}.
            PointF[] outputPoints = new PointF[pointCount];
            int pointIndex = 0;
            int[] startIndices = new int[outputPolygons.Count];

            for (int i = 0; i < outputPolygons.Count; i++)
            {
                startIndices[i] = pointIndex;

                // Dividing by 10 turns the integer Clipper units back into pixel coordinates, so
                // 1234 becomes 123.4.
                foreach (IntPoint intPoint in outputPolygons[i])
                    outputPoints[pointIndex++] = new PointF(intPoint.X / 10f, intPoint.Y / 10f);
            }

            NativeSupport.FillPolygon(context.Bitmap, outputPoints, startIndices, brush);
        }

        /// <summary>
        /// Convenience overload that passes the −1 sentinel, meaning no fill-rule override.
        /// </summary>
        public static void RenderAirspace(RenderEntityEventArgs e, AirspaceEntity airspace,
            ChartRenderer renderer, TwoDimensionalGeometry geometry, float scale,
            List<List<AirspaceEntity>> airspaceBlocks, ChartFeatures features, DataManager dataManager)
        {
            RenderAirspace(e, airspace, renderer, geometry, scale, (AirspaceFillRule) (-1), airspaceBlocks, features, dataManager);
        }

        /// <summary>
        /// Renders one airspace in this order: decide whether its fill is skipped, optionally enrol
        /// it in an aggregation block, then fill, outline, add a sporting symbol or label, and
        /// record hit-test data. Each step is gated by the projection scale.
        /// </summary>
        public static void RenderAirspace(RenderEntityEventArgs e, AirspaceEntity airspace,
            ChartRenderer renderer, TwoDimensionalGeometry geometry, float scale,
            AirspaceFillRule overrideFillRule, List<List<AirspaceEntity>> airspaceBlocks, ChartFeatures features, DataManager dataManager)
        {
            float penSize, fillPenSize;

            // Pen sizes depend on how many pixels one mile spans, so outline and band widths
            // follow the zoom.
            ChartRenderer.GetAirspacePenSizes(e.Projection.WholeMile, airspace, out penSize, out fillPenSize);

            AirspaceFillRule fillRule;
            PelroZoBrush brush = renderer.CreateAirspaceFillBrush(airspace, out fillRule);

            // A caller's override, such as NeverFill for oversized NOTAMs, replaces the rule
            // returned with the brush.
            if (overrideFillRule != (AirspaceFillRule)(-1)) fillRule = overrideFillRule;
            // When fillOnce is true, the per-entity fill below is skipped. NeverFill always skips
            // it, and FillAtGroundLevel skips it when the floor is above zero. A FillAtGroundLevel
            // space with a floor of 0 keeps fillOnce false and is filled here.
            bool fillOnce = fillRule == AirspaceFillRule.NeverFill || (fillRule == AirspaceFillRule.FillAtGroundLevel && airspace.VerticalGeometry.Bottom.Value > 0);

            // At 1:150,000 or closer, or on IFR charts, airspace is never filled per entity. For
            // example, scale 100000 skips the fill, while 200000 on a non-IFR chart keeps it.
            if (e.Projection.Scale <= 150000 || features == ChartFeatures.Ifr)
                fillOnce = true;

            // Do not render the general area as it might mask important map features
            if (airspace.Type == AirspaceType.NTF && airspace.SubType.Length == 0 &&
                airspace.Name == "General") return;

            // UIR airspace is never drawn, labelled or made hittable. These early returns come
            // before aggregation, so such entities never join a block.
            if (airspace.Type == AirspaceType.UIR)
                return;

            // Aggregation needs a caller-supplied block list. The airspace joins the first block
            // whose first member it aggregates with, or otherwise starts a new block. Either way
            // it is still outlined individually below.
            if (renderer.CanAirspaceBeAggregated(airspace) && airspaceBlocks != null)
            {
                bool added = false;

                foreach (List<AirspaceEntity> block in airspaceBlocks)
                {
                    if (renderer.IsAirspaceAggregateWith(block[0], airspace))
                    {
                        block.Add(airspace);
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    List<AirspaceEntity> block = new List<AirspaceEntity>();
                    block.Add(airspace);
                    airspaceBlocks.Add(block);
                }
            }

            // Only the first ring of a holed polygon is used for bounds and labels. A null or
            // empty projection ends rendering here, after the airspace may already have joined a
            // block.
            PointF[] polygon = GetOuterPolygon(e.ProjectedDataCache, e.Projection, geometry);

            if (polygon == null || polygon.Length == 0)
                return;

            if (brush != null && !fillOnce)
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache,
                    e.Projection, geometry, brush, null);

            // A null pen means no outline and no sporting symbol or circle label, and
            // LabelAirspace then gets a null pen.
            PelroZoPen pen = renderer.CreateAirspaceOutlinePen(airspace, penSize);

            if (pen != null)
            {
                bool drawOuter = true;

                // Sporting areas with a known symbol are shown by that symbol instead of their
                // outline.
                if (airspace.Type == AirspaceType.GSEC && AirspaceEntity.GetSportingAreaSymbol(airspace) !=
                    KnownSportingAreaType.Unknown)
                    drawOuter = false;

                if (drawOuter)
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache,
                        e.Projection, geometry, null, pen);
            }

            // Sporting symbols and circle labels appear only between 1:100,000 and 1:1,000,000
            // inclusive, and only for circular geometry.
            if (airspace.Type == AirspaceType.GSEC && geometry is CircleGeometry && pen != null && e.Projection.Scale <= 1000000 && e.Projection.Scale >= 100000)
            {
                KnownSportingAreaType symbol = AirspaceEntity.GetSportingAreaSymbol(airspace);

                if (symbol == KnownSportingAreaType.Unknown)
                {
                    // A site without a known symbol is labelled with the subtype
                    // of the airspace inside the circle around it.

                    Rectangle polygonBounds = PolygonUtilities.GetPolygonBounds(polygon).Round();

                    // The label is centred on the bounds of the projected circle, with half its
                    // width as the radius. It passes the pen thickness truncated to an int and
                    // uses the sub-type as the text.
                    e.LabelContext.AddCircleLabel(
                        new Point(polygonBounds.X + (polygonBounds.Width / 2), polygonBounds.Y + (polygonBounds.Height / 2)),
                        polygonBounds.Width / 2, (int)pen.Thickness, new PelroZoLabel(airspace.SubType,
                        pen.Color, 20, PelroZoFontStyle.Small));
                } else {
                    RenderSportingAreaSymbol(e, (CircleGeometry)geometry, symbol, pen.Color, scale);
                }
            }

            // Edge labels are added only at 1:750,000 or closer. For NOTAMs, they are added only
            // when Scope2 is Mod, ModAgl, ModAmsl or WingView.
            if (e.Projection.Scale <= 750000)
            {
                switch (airspace.Type)
                {
                    case AirspaceType.A:
                    case AirspaceType.B:
                    case AirspaceType.C:
                    case AirspaceType.CTA:
                    case AirspaceType.D:
                    case AirspaceType.P:
                    case AirspaceType.NTF:
                    case AirspaceType.ADIZ:
                        LabelAirspace(e, airspace, renderer, geometry, polygon, pen, scale);
                        break;
                    case AirspaceType.Notam:
                        Notam notam = airspace as Notam;

                        if (notam != null && (notam.Scope2 == NotamScope2.Mod ||
                            notam.Scope2 == NotamScope2.ModAgl || notam.Scope2 == NotamScope2.ModAmsl ||
                            notam.Scope2 == NotamScope2.WingView))
                            LabelAirspace(e, airspace, renderer, geometry, polygon, pen, scale);

                        break;
                }
            }

            // The hit-test data is the drawn geometry, which HitTestAirspace projects again on
            // each test. At scales under 25,000 no result is set.
            if (airspace.Type != AirspaceType.Unknown && e.Projection.Scale >= 25000)
                e.Result = new EntityRenderResult(e.Entity, RectangleF.Empty, null,
                    new HitTest(HitTestAirspace), geometry);
        }

        /// <summary>
        /// Places a sporting symbol at the circle centre, or near an aerodrome that appears later
        /// in the same render list.
        /// </summary>
        private static void RenderSportingAreaSymbol(RenderEntityEventArgs e, CircleGeometry geometry, KnownSportingAreaType symbol, Color color, float scale)
        {
            PointF middle = e.Projection.WorldToLocalPlatform(geometry.Centre);

            bool hasAerodrome = false;
            int i;

            // Only entities after the current one are searched. The first aerodrome within 0.1
            // degree of latitude and of longitude, and within scale × 6 screen units of the
            // centre, becomes the anchor. For example, scale 2 needs the aerodrome under 12 px
            // away.
            for (i = e.EntityIndex + 1; i < e.RenderList.Count; i++)
            {
                Aerodrome aerodrome = e.RenderList[i] as Aerodrome;

                if (aerodrome != null && System.Math.Abs(aerodrome.Position.LatitudeInDegrees - geometry.Centre.LatitudeInDegrees) < 0.1 &&
                    System.Math.Abs(aerodrome.Position.LongitudeInDegrees - geometry.Centre.LongitudeInDegrees) < 0.1)
                {
                    PointF location = e.Projection.WorldToLocalPlatform(aerodrome.Position);

                    if (PolygonUtilities.CalculateDistance(middle, location) < scale * 6)
                    {
                        hasAerodrome = true;
                        middle = location;
                        break;
                    }
                }
            }

            float angle = float.NaN;

            // Next to an aerodrome the symbol is shifted by multiples of scale. Parachuting and
            // fixed or movable types move up 6 × scale, and gliding moves right 3.5 × scale and
            // down 10 × scale.
            if (hasAerodrome)
            {
                if (symbol == KnownSportingAreaType.Parachuting)
                {
                    if (!float.IsNaN(angle))
                        middle = PolygonUtilities.GetCirclePoint(middle, scale * 6, angle);
                    else
                        middle.Y -= scale * 6;
                }
                else if (symbol == KnownSportingAreaType.Gliding)
                {
                    // Right and down a bit
                    middle.X += scale * 3.5f;
                    middle.Y += scale * 10;
                }
                else if (symbol == KnownSportingAreaType.Fixed || symbol == KnownSportingAreaType.Movable)
                    middle.Y -= scale * 6;
            }

            const int pr = 12;
            // The symbol spans 1.5 miles on screen, capped at 12 mm. For example, WholeMile 10
            // gives 15 px when MM(12) is larger.
            float size = System.Math.Min(e.Projection.WholeMile * 1.5f, ScaledRendering.MM(pr));

            RenderSportingAreaSymbol(e.Context, symbol, middle, size, color, angle);
        }

        /// <summary>
        /// Interprets the hit-test data by its runtime type: a rectangle list from marker drawing,
        /// a NOTAM airspace reference, or otherwise a TwoDimensionalGeometry. Any other type makes
        /// the cast throw. area reports the size of what was hit in squared screen units and is 0
        /// on most misses.
        /// </summary>
        public static bool HitTestAirspace(PointF point, object hitTestData, MercatorProjection projection, out double area)
        {
            List<RectangleF> rects = hitTestData as List<RectangleF>;

            if (rects != null)
            {
                // Each rectangle is grown to at least the hit-test size before the test, but area
                // uses the rectangle as drawn. The first containing rectangle wins.
                foreach (RectangleF rect in rects)
                    if (ScaledRendering.EnsureHitTestSize(rect).Contains(point))
                    {
                        area = rect.Width * rect.Height;
                        return true;
                    }

                area = 0;
                return false;
            }

            NotamAirspaceReferenceRepresentation nr = hitTestData as NotamAirspaceReferenceRepresentation;

            if (nr != null)
            {
                // Recurses with each referenced airspace's geometry and returns the first hit
                // together with that geometry's area.
                foreach (AirspaceEntity ae in nr.Airspace)
                    if (HitTestAirspace(point, ae.Geometry, projection, out area))
                        return true;

                area = 0;
                return false;
            }

            TwoDimensionalGeometry tdg = (TwoDimensionalGeometry)hitTestData;
            EarthPosition[] positions = tdg.GetPoints();

            if (positions == null)
            {
                area = 0;
                return false;
            }

            // Positions are projected afresh with the given projection rather than read from the
            // drawing cache.
            PointF[] points = MapDrawingUtilities.ProjectPositions(
                projection, positions);

            HolyPolygonGeometry hpg = tdg as HolyPolygonGeometry;

            if (hpg != null)
            {
                PointF[][] polygons = PolygonUtilities.SplitHolyPolygon(hpg, points);

                // A holed geometry is treated as an outer ring with holes only when its second
                // ring lies inside the first; otherwise its rings are separate polygons. For
                // example, two disjoint islands go to HitTestMultiPolygon.
                bool isHolyPolygon = polygons.Length >= 2 &&
                    PolygonUtilities.PointsInPolygon(polygons[0], polygons[1]);

                if (isHolyPolygon)
                    return HitTestHolyPolygon(point, polygons, out area);
                else
                    return HitTestMultiPolygon(point, polygons, out area);
            }
            else
            {
                // A plain geometry reports its whole area whether or not the point is inside.
                area = PolygonUtilities.AreaOfPolygon(points);
                return PolygonUtilities.PointInPolygon(points, point);
            }
        }

        /// <summary>
        /// Returns the first ring that contains the point, with that ring's area; the remaining
        /// rings are not checked.
        /// </summary>
        static bool HitTestMultiPolygon(PointF point, PointF[][] polygons, out double area)
        {
            area = 0;

            for (int i = 0; i < polygons.Length; i++)
            {
                PointF[] poly = polygons[i];

                if (PolygonUtilities.PointInPolygon(poly, point))
                {
                    area = PolygonUtilities.AreaOfPolygon(poly);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ring 0 is the outer boundary and every later ring is a hole, so the point must be inside
        /// ring 0 and outside all holes. The area is the outer area minus the hole areas seen so
        /// far; for example, 500 minus holes of 40 and 60 gives 400. A point inside a hole returns
        /// false with a partial area.
        /// </summary>
        static bool HitTestHolyPolygon(PointF point, PointF[][] polygons, out double area)
        {
            area = 0;

            for (int i = 0; i < polygons.Length; i++)
            {
                PointF[] poly = polygons[i];

                if (i == 0)
                {
                    if (!PolygonUtilities.PointInPolygon(poly, point))
                        return false;

                    area = PolygonUtilities.AreaOfPolygon(poly);
                }
                else
                {
                    if (PolygonUtilities.PointInPolygon(poly, point))
                        return false;

                    area -= PolygonUtilities.AreaOfPolygon(poly);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns only the first ring of a holed polygon, which ends at the second start index.
        /// For example, StartIndices {0, 12, 20} copies points 0 to 11. Other geometries return
        /// their projected points unchanged.
        /// </summary>
        static PointF[] GetOuterPolygon(ProjectedDataCache projectedDataCache,
            MercatorProjection projection, TwoDimensionalGeometry geometry)
        {
            PointF[] points = MapDrawingUtilities.GetOrCreatePoints(projectedDataCache, projection, geometry);
            HolyPolygonGeometry hpg = geometry as HolyPolygonGeometry;

            if (hpg != null && hpg.StartIndices.Length > 1)
            {
                PointF[] points2 = new PointF[hpg.StartIndices[1]];
                Array.Copy(points, points2, points2.Length);
                return points2;
            }

            return points;
        }

        #region Helper functions

        /// <summary>
        /// Draws the symbol for a known sporting type in fully opaque colour and reports whether
        /// one was drawn; other types draw nothing and return false. The parachute is drawn at half
        /// the given size.
        /// </summary>
        static bool RenderSportingAreaSymbol(DrawingContext graphics, KnownSportingAreaType type, PointF point, float size, Color color, float angle)
        {
            color = ColorUtility.FromArgb(255, color);

            switch (type)
            {
                case KnownSportingAreaType.Parachuting:
                    DrawParachute(graphics, point, size * 0.5f, color, angle);
                    return true;
                case KnownSportingAreaType.Movable:
                case KnownSportingAreaType.Fixed:
                    DrawHangGlidingWings(graphics, point, size, color);
                    return true;
                case KnownSportingAreaType.Gliding:
                    DrawGlidingWings(graphics, point, size, color);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the glider outline as a closed ring of points at fixed fractions of radius and
        /// fixed offsets from angle. The second half repeats the first with negated offsets in
        /// reverse order, so the outline is mirrored about angle.
        /// </summary>
        static PointF[] CreateGliderPolygon(PointF middle, float radius, float angle)
        {
            PointF[] points = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(middle, radius * 0.33, angle + 00.6),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.25, angle + 04.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.29, angle + 32.9),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.28, angle + 35.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.21, angle + 06.0),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.05, angle + 59.7),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.16, angle + 82.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.52, angle + 88.0),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.87, angle + 88.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.96, angle + 88.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.98, angle + 90.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.88, angle + 91.4),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.53, angle + 96.7),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.11, angle + 145.3),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.16, angle + 163.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.24, angle + 179.1),
                
                PolygonUtilities.GetCirclePoint(middle, radius * 0.24, angle + -179.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.16, angle + -163.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.11, angle + -145.3),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.53, angle + -96.7),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.88, angle + -91.4),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.98, angle + -90.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.96, angle + -88.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.87, angle + -88.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.52, angle + -88.0),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.16, angle + -82.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.05, angle + -59.7),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.21, angle + -06.0),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.28, angle + -35.1),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.29, angle + -32.9),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.25, angle + -04.2),
                PolygonUtilities.GetCirclePoint(middle, radius * 0.33, angle + -00.6),
            };

            return points;
        }

        #region Rendering of particular symbols

        /// <summary>
        /// Draws a parachute whose bottom centre is origin. A box width wide and 1.66 × width tall
        /// above origin holds a filled canopy, and three 1 px lines run from origin to the canopy
        /// rim. For example, width 10 at (100, 100) gives a box from y 83.4 to 100, with rim points
        /// (95, 90.04), (100, 88.38) and (105, 90.04).
        /// </summary>
        public static void DrawParachute(DrawingContext graphics, PointF origin, float width, Color color, float angle)
        {
            RectangleF bounds = new RectangleF(
                origin.X - (width / 2),
                origin.Y - (width * 1.66f),
                width, width * 1.66f);

            PointF p5 = new PointF(
                bounds.X,
                bounds.Y + (bounds.Height * 0.4f));

            PointF p6 = new PointF(
                origin.X,
                bounds.Y + (bounds.Height * 0.3f));

            PointF p7 = new PointF(
                bounds.Right,
                bounds.Y + (bounds.Height * 0.4f));

            PelroZoBrush brush = new PelroZoSolidBrush(color);

            RectangleF bounds2 = new RectangleF(
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Width * 1.33f);

            // The canopy runs from the left rim p5 over the top to the right rim p7 and closes
            // through p6. Because p6 sits above the two rims, the lower edge rises in the middle.
            PointF[] points2 = new PointF[]
            {
                p5,
                new PointF(
                    bounds.X + (bounds.Width * 0.2f),
                    bounds.Y + (bounds.Height * 0.15f)),
                new PointF(
                    bounds.X + (bounds.Width / 2),
                    bounds.Y),
                new PointF(
                    bounds.X + (bounds.Width * 0.8f),
                    bounds.Y + (bounds.Height * 0.15f)),
                p7,
                p6
            };

            graphics.DrawPolygon(points2, brush, null);
            
            PelroZoPen pen = new PelroZoPen(color, 1);
            // The lines stop 0.05 × width above the rim points, and the side lines also stop half
            // a pen width inward, so their ends meet the filled canopy.
            graphics.DrawLine(pen, origin, new PointF(p5.X + pen.Thickness / 2f, p5.Y - (width * 0.05f)));
            graphics.DrawLine(pen, origin, new PointF(p6.X, p6.Y - (width * 0.05f)));
            graphics.DrawLine(pen, origin, new PointF(p7.X - pen.Thickness / 2f, p7.Y - (width * 0.05f)));
        }

        public static void DrawGlidingWings(DrawingContext graphics, PointF point, float size, Color color)
        {
            // The glider ring is drawn at 0.9 × size with angle 25.
            PointF[] points = CreateGliderPolygon(point, size * 0.9f, 25);

            PelroZoBrush brush = new PelroZoSolidBrush(color);
            graphics.DrawPolygon(points, brush, null);
        }

        /// <summary>
        /// Fills a six-point outline with point as the lowest vertex. The wing tips sit 0.5 × size
        /// to each side and 0.2 × size up, a centre vertex 0.22 × size up, and two more vertices
        /// 0.3 × size up between them. For example, size 20 at (50, 50) gives tips (40, 46) and
        /// (60, 46), centre (50, 45.6), and (45, 44) and (55, 44).
        /// </summary>
        public static void DrawHangGlidingWings(DrawingContext graphics, PointF point, float size, Color color)
        {
            PointF point2 = new PointF(point.X - size * 0.5f, point.Y - (size * 0.2f));
            PointF point3 = new PointF(point.X, point.Y - (size * 0.22f));
            PointF point4 = new PointF(point.X + size * 0.5f, point.Y - (size * 0.2f));

            PelroZoBrush brush = new PelroZoSolidBrush(color);

            // This bit makes it look slightly more like a hang glider
            PointF point5 = new PointF(point.X - (size * 0.25f), point.Y - size * 0.3f);
            PointF point6 = new PointF(point.X + (size * 0.25f), point.Y - size * 0.3f);

            PointF[] points = new PointF[]
            {
                point,
                point2,
                point5,
                point3,
                point6,
                point4
            };

            graphics.DrawPolygon(points, brush, null);
        }
        #endregion

        #endregion

        #endregion

        #region Label rendering

        /// <summary>
        /// Queues a label for later placement: a circle label for circular geometry, otherwise an
        /// edge label along the projected ring. If the renderer returns no label, nothing is added.
        /// </summary>
        private static void LabelAirspace(RenderEntityEventArgs e,
            AirspaceEntity airspace, ChartRenderer renderer,
            TwoDimensionalGeometry geometry,PointF[] polygon,
            PelroZoPen pen, float scale)
        {
            PelroZoLabel label = renderer.CreateAirspaceLabel(airspace);

            if (label == null)
                return;

            int penRadius = 0;

            // The offset is half the pen thickness rounded up, so 3 px gives 2. It is 0 for
            // CloseDots pens or when there is no pen.
            if (pen != null && pen.DashStyle != PelroZoDashStyle.CloseDots)
                penRadius = (int)System.Math.Ceiling(pen.Thickness / 2);

            CircleGeometry circle = geometry as CircleGeometry;

            // Circular airspace
            if (circle != null)
            {
                // Only accurate if no holes

                Rectangle polygonBounds = PolygonUtilities.GetPolygonBounds(polygon).Round();

                // The centre and radius come from the ring's bounding box, rounded to whole
                // pixels. For example, bounds (100, 80, 60, 60) give centre (130, 110) and radius
                // 30.
                e.LabelContext.AddCircleLabel(
                    new Point(polygonBounds.X + (polygonBounds.Width / 2), polygonBounds.Y + (polygonBounds.Height / 2)),
                    polygonBounds.Width / 2, penRadius, label);

                return;
            }

            e.LabelContext.AddPolygonEdgeLabel(polygon, geometry, penRadius, label);
        }

        /// <summary>
        /// Same as the full overload, but with no shorter alternative text.
        /// </summary>
        public static void LabelAirspaceCore(DrawingContext graphics, PointF point1, PointF point2,
            float penWidth, string text, Font font, Color color, Color shadowColor)
        {
            LabelAirspaceCore(graphics, point1, point2, penWidth, text, null, font, color, shadowColor);
        }

        /// <summary>
        /// Renders an airspace label given two points.
        /// </summary>
        /// <param name="graphics">The Graphics context to use.</param>
        /// <param name="point1">The first point.</param>
        /// <param name="point2">The second point.</param>
        /// <param name="penWidth">The width of the pen being used for the line.</param>
        /// <param name="largeText">The text to render.</param>
        /// <param name="smallText">Shorter text to render when the large text does not fit.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="color">The color to use.</param>
        /// <param name="shadowColor">An optional shadow/outline color.</param>
        public static void LabelAirspaceCore(DrawingContext graphics, PointF point1, PointF point2,
            float penWidth, string largeText, string smallText, Font font, Color color, Color shadowColor)
        {
            // Draws text along the segment from point1 to point2, offset sideways by penWidth.
            // Segments shorter than 20 px get no label.
            float distance = PolygonUtilities.CalculateDistance(point1, point2);

            const float minSize = 20;

            if (distance < minSize)
                return;

            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                string displayText = largeText;

                // The first measurement uses a huge layout box so the text is not wrapped. If the
                // large text is wider than the segment and a short text exists, the short text is
                // used.
                Size textSize = graphics.Graphics.MeasureString(displayText, font, new Size(99999, 99999)).Ceiling();

                if (textSize.Width > System.Math.Ceiling(distance) && smallText != null)
                    displayText = smallText;

                textSize = graphics.Graphics.MeasureString(displayText, font, new Size((int)System.Math.Ceiling(distance),
                    (int)System.Math.Ceiling(distance) * 2)).Ceiling();

                // The box width is then forced to the segment length, so the text box spans the
                // segment exactly.
                textSize.Width = (int)System.Math.Ceiling(distance);

                // For example, point1 (10, 0) and point2 (0, 0) give Atan2(10, 0) = π/2 and rot
                // −90. Normalize turns that into 270 if it maps into 0–360.
                double rot = System.Math.Atan2(point1.X - point2.X, point1.Y - point2.Y) * -180 / System.Math.PI;

                rot = Garvelix.Mapping.BearingUtilities.Normalize(rot);

                // gci is computed before any swap, at distance / 2 from the original point1 at
                // bearing rot.
                PointF gci = PolygonUtilities.GetCirclePoint(point1, distance / 2, rot);

                // Above 180, the endpoints are swapped and rot is recomputed, which turns it by
                // half a circle (270 becomes 90) so the text runs the other way. penWidth becomes
                // negative and also includes the text height, which moves the text to the other
                // side of the line.
                if (rot > 180)
                {
                    PointF pf = point1;
                    point1 = point2;
                    point2 = pf;

                    rot = System.Math.Atan2(point1.X - point2.X, point1.Y - point2.Y) * -180 / System.Math.PI;

                    if (rot < 0)
                        rot = 360 + rot;

                    penWidth = -(textSize.Height + penWidth);
                }

                // The font is rotated to 90 − rot, so rot 90 gives an unrotated font. The font and
                // brushes are disposed by the using blocks.
                using (Font newFont = Win32.CreateRotatedFont(font.Name, font.Size,
                    font.Style, (float)Garvelix.Mapping.BearingUtilities.Normalize(90 - rot)))
                {
                    using (Brush brush = new SolidBrush(color))
                    {
                        // The code steps back half the text width from gci, then penWidth
                        // perpendicular to the line, to get the text origin.
                        gci = PolygonUtilities.GetCirclePoint(gci, (textSize.Width) / 2, rot + 180);
                        PointF p = PolygonUtilities.GetCirclePoint(gci, penWidth, rot + 90);

                        // An empty shadow colour skips the shadow. Otherwise the shadow is drawn
                        // first, 1 px right and down, so the main text lands on top of it.
                        if (!shadowColor.IsEmpty)
                            using (Brush brush2 = new SolidBrush(shadowColor))
                                graphics.Graphics.DrawString(displayText, newFont,
                                    brush2, new RectangleF(p.X + 1, p.Y + 1, distance, 999), format);

                        graphics.Graphics.DrawString(displayText, newFont, brush, new RectangleF(p.X, p.Y,
                            distance, 999), format);
                    }
                }
            }
        }

        /// <summary>
        /// Draws text at point with the given angle and alignment, measuring it with
        /// IndependentText using the rotated font.
        /// </summary>
        public static void LabelAirspaceCore(DrawingContext graphics, string text, PointF point,
            Size textSize, double angle, StringAlignment halign, StringAlignment valign, Font font,
            Color color, Color shadowColor, TextFormattingInformation textFormat)
        {
            angle = Garvelix.Mapping.BearingUtilities.Normalize(angle);

            // Angles above 180 are turned half a circle so the text angle stays within 0–180; for
            // example, 200 becomes 20.
            if (angle > 180)
                angle -= 180;

            using (Font newFont = Win32.CreateRotatedFont(font.Name, font.Size, font.Style,
                (float)Garvelix.Mapping.BearingUtilities.Normalize((90 - angle))))
            {
                textSize = IndependentText.MeasureText(graphics.Graphics, text, newFont, textFormat);

                // Centre alignment moves the origin half the height along angle − 90 and half the
                // width back along angle + 180, so point ends up at the middle of the text.
                if (valign == StringAlignment.Center)
                    point = PolygonUtilities.GetCirclePoint(point, textSize.Height / 2, angle - 90);

                if (halign == StringAlignment.Center)
                    point = PolygonUtilities.GetCirclePoint(point, textSize.Width / 2, angle + 180);

                if (!shadowColor.IsEmpty)
                    using (Brush brush = new SolidBrush(shadowColor))
                        graphics.Graphics.DrawString(text, newFont, brush,
                            new RectangleF(point.X + 1, point.Y + 1, textSize.Width, textSize.Height), textFormat.StringFormat);

                using (Brush brush = new SolidBrush(color))
                    graphics.Graphics.DrawString(text, newFont, brush,
                        new RectangleF(point.X, point.Y, textSize.Width, textSize.Height), textFormat.StringFormat);
            }
        }

        #endregion

        #region Orthographic airspace rendering

        /// <summary>
        /// Fills and outlines an airspace in a side view, where bounds is its screen outline. Four
        /// points are read as an axis-aligned rectangle and drawn with rectangle calls; any other
        /// count is drawn as a polygon.
        /// </summary>
        public static void FillOrthographicAirspaceView(AirspaceEntity airspace,
            ChartRenderer renderer, DrawingContext context, PointF[] bounds, bool isCircle, bool outlinesOnly, bool fadeEdges)
        {
            // The rectangle is built from corners 0, 1 and 2, with the height clamped at zero. For
            // example, (10, 20), (50, 20), (50, 80), (10, 80) give X 10, Y 20, width 40 and height
            // 60. A zero height or width makes RectangleF.IsEmpty true, so such bounds use the
            // polygon path.
            RectangleF clippingRectangle = RectangleF.Empty;

            // Improves the speed of rendering airspace:
            if (bounds.Length == 4)
                clippingRectangle = new RectangleF(
                    bounds[0].X, bounds[0].Y, bounds[1].X - bounds[0].X,
                    System.Math.Max(bounds[2].Y - bounds[0].Y, 0));

            AirspaceFillRule fillRule;

            PelroZoBrush brush = renderer.CreateAirspaceFillBrush(airspace, out fillRule);

            if (brush != null && !outlinesOnly)
            {
                if (clippingRectangle.IsEmpty)

                    NativeSupport.FillPolygon(context.Bitmap, bounds, brush);

                else
                    NativeSupport.FillRectangle(context.Bitmap,
                        Rectangle.Round(clippingRectangle), brush);             
            }

            float thinSize, thickSize;
            // Pen sizes use a fixed 3 mm per mile instead of the map scale, so the side-view
            // outline width does not change with zoom.
            ChartRenderer.GetAirspacePenSizes(ScaledRendering.MM(3), airspace, out thinSize, out thickSize);

            PelroZoPen pen = renderer.CreateAirspaceOutlinePen(airspace, thinSize);

            if (pen != null)
            {
                // Fading divides alpha by six, so 180 becomes 30, and thins the pen to 0.3 mm with
                // a minimum of 1 px.
                if (fadeEdges)
                {
                    // Make airspace very light and thin
                    pen.Color = ColorUtility.FromArgb(pen.Color.A / 6, pen.Color);
                    pen.Thickness = System.Math.Max(ScaledRendering.MM(0.3f), 1);
                }

                // The thickness is rounded to whole pixels for both faded and normal pens.
                pen.Thickness = (float)System.Math.Round(pen.Thickness);

                if (clippingRectangle.IsEmpty)
                    context.DrawPolygon(bounds, null, pen);
                else
                    context.DrawRectangle(clippingRectangle, (PelroZoBrush)null, pen);
            }

            // Sporting symbols are added only in rectangle mode and when there is a pen. The
            // symbol is a quarter inch wide, centred horizontally, and placed one size below the
            // rectangle's top, or below y 0 when the top is off screen.
            if (airspace.Type == AirspaceType.GSEC && !clippingRectangle.IsEmpty && pen != null)
            {
                // Render the symbol at the top of the screen

                const float pr = 0.25f;
                float size = ScaledRendering.DotsPerInch * pr;

                float py = System.Math.Max(clippingRectangle.Top, 0) + size;
                PointF middle = new PointF(clippingRectangle.X + (clippingRectangle.Width / 2), py);

                KnownSportingAreaType symbol = AirspaceEntity.GetSportingAreaSymbol(airspace);
                RenderSportingAreaSymbol(context, symbol, middle, size, pen.Color, float.NaN);
            }
        }
        #endregion


        #region Extra

        /// <summary>
        /// Decides whether an airspace appears in the virtual radar view. The checks run in order,
        /// and the first one that decides returns.
        /// </summary>
        public static bool ShouldDisplayAirspaceInVirtualRadar(AirspaceEntity airspace,
            DataManager dataManager, MappingOptions mappingOptions,
            NotamMappingOptions notamMappingOptions)
        {
            // Unknown and UIR types are always excluded.
            if (airspace.Type == AirspaceType.Unknown || airspace.Type == AirspaceType.UIR)
                return false;

            // ADIZ airspace is decided here alone, before the weekend check, so weekend view does
            // not hide it.
            if (airspace.Type == AirspaceType.ADIZ)
            {
                // Display compulsory squawk charlie zones and mode c veil, as well as bird zones

                return AirspaceEntity.IsTransponderMandatoryZone(airspace) ||
                    AirspaceEntity.IsRadioMandatoryZone(airspace) ||
                    AirspaceEntity.IsBirdZone(airspace) ||
                    // LL Route is actually a type of ADIZ
                    airspace.SubType == "Low-Level Route";
            }

            // In weekend view, airspace active only at weekends is hidden. Null options skip this
            // check.
            if (airspace.Active == AirspaceActive.Weekends && mappingOptions != null &&
                mappingOptions.WeekendView)
                return false;

            Notam notam = airspace as Notam;

            // NOTAMs must also pass the NOTAM manager's size filters, so dataManager must be
            // non-null here. Null notamMappingOptions skips the radius limit.
            if (notam != null)
            {
                // Do not display notams in virtual radar if their options are set to not
                // display them on the VR.

                if ((mappingOptions != null && !mappingOptions.CurrentMappingOptions.ShowNotam) ||
                    !dataManager.NotamManager.NotamPassesSizeMappingFilters(notam))
                    return false;

                // Do not display NOTAMs which extend beyond a certain radius - it makes the
                // VR cluttered

                if (notamMappingOptions != null && notam.Radius > notamMappingOptions.MaximumRadius)
                    return false;

                // Do not display obstructions

                if (notam.Code1 == "OB" || notam.Code1 == "OL")
                    return false;
            }

            // Anything not excluded above is shown.
            return true;
        }

        #endregion
    }
}
