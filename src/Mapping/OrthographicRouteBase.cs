/*
 * Draws a side-view profile of a route. Terrain, airspace bands and nearby spot entities are
 * placed by distance along the route and by altitude, using the abstract WorldToLocal mapping that
 * subclasses supply. Assigning Results rebuilds a route-wide terrain cache from the per-leg
 * enroute elevations and clears the cached airspace polygons. Scale changes, graph-bounds changes
 * and mapping-option changes also clear that polygon cache, so polygons are rebuilt against the
 * current mapping on the next draw. Drawing steps append hit-test polygons to an inspection list
 * that GetObjectsAt searches, and entity labels are shifted to avoid rectangles already recorded
 * in the rendering context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Base class for orthographic bearing and destination controls.
	/// </summary>
	internal abstract class OrthographicRouteBase : DoubleBufferedControl
	{
        /// <summary>
        /// The data manager.
        /// </summary>
        private DataManager dataManager;

        /// <summary>
        /// Holds the warning-threshold options.
        /// </summary>
        private WarningThresholdOptions warningThresholdOptions;

        /// <summary>
        /// Holds the mapping options.
        /// </summary>
        private MappingOptions mappingOptions;

        /// <summary>
        /// Holds the notam mapping options.
        /// </summary>
        private NotamMappingOptions notamMappingOptions;

		/// <summary>
		/// Holds the penetration calculation results.
		/// </summary>
		private PenetrationCalculationResults results;

        /// <summary>
        /// Holds the inspection objects.
        /// </summary>
        private List<KeyValuePair<PointF[], object>> inspectionObjects;

		/// <summary>
		/// The horizontal scale limits.
		/// </summary>
		private static float zoomInLimit = 1f / ScaledRendering.MM(15);
		/// <summary>
		/// MilesPerPixel is clamped between these two static values: zoomInLimit is the lower bound
		/// and zoomOutLimit the upper bound. Both come from ScaledRendering.MM, so they follow the
		/// display scaling rather than fixed pixel counts.
		/// </summary>
		private static float zoomOutLimit = 2f / ScaledRendering.MM(1);

		/// <summary>
		/// The miles per pixel.
		/// </summary>
		private float milesPerPixel = 1;
		
		/// <summary>
		/// The feet per pixel.
		/// </summary>
		private float feetPerPixel = 1;

        /// <summary>
        /// The graph bounds.
        /// </summary>
        private Rectangle graphBounds;

        /// <summary>
        /// Holds the terrain preceise elevations cache.
        /// </summary>
        private List<KeyValuePair<float, float>> terrainPreciseElevations;

        /// <summary>
        /// Holds the terrain maximum elevations cache.
        /// </summary>
        private List<KeyValuePair<float, float>> terrainMaximumElevations;

        /// <summary>
        /// Holds the geometry calculation cache.
        /// </summary>
        private Dictionary<PassedGeometryEntity<AirspaceEntity>, PointF[]> geometryCache;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="OrthographicRouteBase"/> class.
		/// </summary>
        protected OrthographicRouteBase(
            DataManager dataManager,
            WarningThresholdOptions warningThresholdOptions,
            MappingOptions mappingOptions,
            NotamMappingOptions notamMappingOptions)
		{
            this.dataManager = dataManager;
			this.warningThresholdOptions = warningThresholdOptions;
            this.mappingOptions = mappingOptions;
            this.notamMappingOptions = notamMappingOptions;
			// The caches and the inspection list are created before the event handlers are
			// attached, so a handler that fires later always finds them allocated.
			this.terrainPreciseElevations = new List<KeyValuePair<float, float>>();
			this.terrainMaximumElevations = new List<KeyValuePair<float, float>>();
            this.inspectionObjects = new List<KeyValuePair<PointF[], object>>();
			this.geometryCache = new Dictionary<PassedGeometryEntity<AirspaceEntity>, PointF[]>();
			// ChartRendererChanged is a static event, so it holds a reference to this control for
			// as long as the subscription stays attached.
			this.mappingOptions.OptionsChanged += this.OnMappingOptionsChanged;
            ChartRenderer.ChartRendererChanged += this.OnChartRendererChanged;
		}

        #region Draw Methods

        /// <summary>
        /// Converts the specified points (miles from route start = position on screen graph) to an airspace polygon.
        /// </summary>
        protected abstract void FillOrthographicAirspaceView(OrthographicRouteRenderingContext context, AirspaceEntity airspace, PointF[] bounds, bool isCircle, bool doNotFill, bool fadeEdges);

        /// <summary>
        /// Converts world coordinates to local coordinates
        /// </summary>
        public abstract PointF WorldToLocal(double distance, double altitude);
        
        /// <summary>
        /// Draws the specified text on the context graphics.
        /// </summary>
        protected abstract void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color);

        /// <summary>
        /// Measures the specified size on the context graphics.
        /// </summary>
        protected abstract Size MeasureText(Graphics graphics, string text, Font font);

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called on chart renderer changed.
        /// </summary>
        private void OnChartRendererChanged(object sender, EventArgs e)
		{
			// Only a repaint is needed here: renderer colours are read from ChartRenderer.Current
			// at draw time, and the cached polygons hold positions only, not colours.
			this.Invalidate();
		}

        /// <summary>
        /// Called when the mapping options have changed.
        /// </summary>
        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            // The cached polygons are dropped before the repaint, so GetPassedAirspaceGeometry
            // rebuilds them on the next draw.
            this.ClearAirspaceGeometryCache();
			this.Invalidate();
        }
        #endregion

        /// <summary>
        /// Draws spot entities.
        /// </summary>
        protected void DrawSpotEntities(OrthographicRouteRenderingContext context, Rectangle clipBounds)
        {
            // With no results the route length is unlimited. However, the loop below reads
            // this.results directly, so nothing is drawn until results are set.
            if (this.results == null)
            {
                return;
            }

            // Results is non-null past the guard above, so this always resolves to TotalDistance.
            // Entities at or beyond the end of the route are skipped.
            var routeLength = this.Results != null ? this.Results.Parameters.TotalDistance : double.MaxValue;
            foreach (PassedPositionedEntity spotEntity in this.results.SpotEntityResults)
            {
                // An entity is drawn only when its distance from the track is within its per-type
                // threshold. Types whose threshold is 0 pass only at a distance of zero or less.
                if (spotEntity.DistanceFromTrack <= GetPassedPositionedEntityDistanceThreshold(this.warningThresholdOptions, spotEntity.Entity) &&
                    spotEntity.DistanceAlongRoute < routeLength)
                {
                    this.DrawPassingEntity(context, spotEntity, clipBounds);
                }
            }
        }

        /// <summary>
        /// Gets the distance at which <see cref="PassedPositionedEntity"/>s are considered passed by the specified entity.
        /// </summary>
        public static double GetPassedPositionedEntityDistanceThreshold(WarningThresholdOptions warningThresholdOptions, Entity entity)
        {
            // The type tests run in order and the first match returns. For example, a Level2 town
            // 3.5 from the track passes (3.5 <= 4), but a Level3 town at the same distance does
            // not (threshold 3).
            if (entity is Obstruction)
            {
                return warningThresholdOptions.HorizontalObstacleClearance;
            }

            if (entity is ReportingPoint)
            {
                return 2;
            }

            if (entity is Aerodrome)
            {
                return 4;
            }

            if (entity is SpotElevation)
            {
                return warningThresholdOptions.HorizontalTerrainClearance;
            }
            
            var town = entity as Town;
            if (town != null)
            {
                // A town whose importance matches none of the four cases falls through to the
                // final return of 0.
                switch (town.Importance)
                {
                    case TownImportance.Level1:
                        return 8;

                    case TownImportance.Level2:
                        return 4;

                    case TownImportance.Level3:
                        return 3;

                    case TownImportance.Level4:
                        return 2;
                }
            }

            // Entities of any other type get a zero threshold.
            return 0;
        }

        /// <summary>
        /// Draws passed spot entities.
        /// </summary>
        private void DrawPassingEntity(OrthographicRouteRenderingContext context, PassedPositionedEntity entity, Rectangle clipBounds)
        {
            // Each block below tests for one entity type with a cast, and a block draws only when
            // its cast succeeds.
            var obs = entity.Entity as Obstruction;
            if (obs != null)
            {
                // This is a point - but renders as a small circle
                if (obs.Type == ObstructionType.WindFarmSingle || obs.Type == ObstructionType.WindTurbineGroup)
                {
                    // Wind farms and turbine groups are drawn as a fixed circle of radius 1.25
                    // centred on the obstruction altitude. This path skips the AllowSpotEntity
                    // overlap check and adds no inspection object.
                    PointF tl = this.WorldToLocal(
                        entity.DistanceAlongRoute,
                        obs.Altitude);

                    float radius = 1.25f;
                    RectangleF entBounds = new RectangleF(
                        tl.X - radius, tl.Y - radius, radius * 2, radius * 2);

                    context.DrawEllipse(entBounds, new PelroZoSolidBrush(ChartRenderer.Current.ObstructionColor), null);
                }
                else
                {
                    // For other obstructions the mapped altitude point is the top of the symbol.
                    // The bounds extend downward by the symbol height, and the symbol's base point
                    // passed below is tl.Y + height.
                    PointF tl = this.WorldToLocal(
                        entity.DistanceAlongRoute,
                        obs.Altitude);

                    // Check we won't be overlapping any airspace labels
                    if (context.AllowSpotEntity(obs, tl.X))
                    {
                        float height = ObstructionRendering.GetObstructionHeight(obs.Type, 500000, obs.Height);
                        float width = ObstructionRendering.GetObstructionWidth(obs.Type, height);

                        RectangleF entBounds = new RectangleF(
                            tl.X - width / 2, tl.Y, width, height);

                        ObstructionRendering.RenderObstructionSymbolSmallScale(
                            context, obs,
                            new PointF(tl.X, tl.Y + height),
                            width, height, 1 / this.milesPerPixel);

                        // The symbol's rectangle becomes a hit-test polygon, so GetObjectsAt can
                        // return this obstruction.
                        this.AddInspectionObject(Rectangle.Round(entBounds), obs);
                    }
                }
            }

            var spotElevation = entity.Entity as SpotElevation;
            if (spotElevation != null)
            {
                // A spot elevation is drawn as a 4x4 dot centred on its own elevation, with the
                // formatted elevation text centred above it.
                PointF position = this.WorldToLocal(
                    entity.DistanceAlongRoute, spotElevation.Elevation);

                // Check we won't be overlapping any airspace labels
                if (context.AllowSpotEntity(spotElevation, position.X))
                {
                    RectangleF entBounds = new RectangleF(position.X - 2, position.Y - 2, 4, 4);
                    using (Brush spotBrush = new SolidBrush(ChartRenderer.Current.SpotElevationColor))
                    {
                        context.Graphics.FillEllipse(spotBrush, entBounds);
                    }

                    string elevation = FormattingOptions.Default.FormatVerticalDistance(spotElevation.Elevation, false);
                    var size = this.MeasureText(context.Graphics, elevation, context.Fonts.SmallFont);
                    // Worked example: a dot at (100, 50) has bounds (98, 48, 4, 4). With text
                    // 20x10, X = 98 + 2 - 10 = 90 and Y = 48 - 10 = 38, so the text sits just
                    // above the dot.
                    entBounds = new RectangleF(entBounds.X + (entBounds.Width / 2) - (size.Width / 2), entBounds.Y - size.Height, size.Width, size.Height);
                    this.DrawText(context.Graphics, elevation, context.Fonts.SmallFont, Rectangle.Round(entBounds), context.CentreCentreTextFormat, ChartRenderer.Current.SpotElevationColor);
                }
            }

            var rp = entity.Entity as ReportingPoint;
            if (rp != null)
            {
                // Reporting points have no altitude of their own here, so they are plotted at the
                // simplified maximum terrain elevation at the point's position.
                int maxElev = TerrainElevationProvider.SimplifyElevation(
                    this.dataManager.TerrainElevation.GetMaximumElevationFeet(entity.Entity.Position));

                // The symbol box is 10 pixels square for visual reporting points and 8 for other
                // reporting points.
                float rpTopMargin = (rp is VisualReportingPoint) ? 10 : 8;
                PointF tl = this.WorldToLocal(
                    entity.DistanceAlongRoute, maxElev);

                // Check we won't be overlapping any airspace labels
                if (context.AllowSpotEntity(rp, tl.X))
                {
                    PelroZoLabel rpLabel = ChartRenderer.Current.CreateEntityLabel(rp);
                    if (rpLabel != null)
                    {
                        var labelSize = this.MeasureText(context.Graphics, rpLabel.Text, context.Fonts.GetFont(rpLabel.FontStyle));

                        VisualReportingPoint vrp = rp as VisualReportingPoint;
                        // Visual points are centred on the terrain height, with the label 3 pixels
                        // above the symbol. Other reporting points use the else branch, which pins
                        // the symbol near the top of the graph and places the label below it with
                        // down set, so collisions push that label further down.
                        if (vrp != null && this.mappingOptions.CurrentMappingOptions.ShowVisualReportingPoints)
                        {
                            RectangleF rpBounds = new RectangleF(tl.X - (rpTopMargin / 2), tl.Y - (rpTopMargin / 2), rpTopMargin, rpTopMargin);
                            SpotEntityRendering.DrawVisualReportingPointSymbol(context, rpBounds, vrp.Type, vrp.Flags);
                            rpBounds = new RectangleF(rpBounds.X + (rpBounds.Width / 2) - (labelSize.Width / 2), rpBounds.Y - labelSize.Height - 3, labelSize.Width, labelSize.Height);
                            this.DrawEntityLabel(context, rpLabel.Text, context.Fonts.GetFont(rpLabel.FontStyle), Rectangle.Ceiling(rpBounds), context.CentreCentreTextFormat, rpLabel.ForeColor, rpLabel.ShadowColor, false);
                        }
                        else if (vrp == null && this.mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints)
                        {
                            RectangleF rpBounds = new RectangleF(tl.X - (rpTopMargin / 2), this.GraphBounds.Y + 2, rpTopMargin, rpTopMargin);
                            SpotEntityRendering.DrawInstrumentReportingPoint(context, rpBounds);
                            rpBounds = new RectangleF(rpBounds.X + (rpBounds.Width / 2) - (labelSize.Width / 2), rpBounds.Bottom + 3, labelSize.Width, labelSize.Height);
                            this.DrawEntityLabel(context, rpLabel.Text, context.Fonts.GetFont(rpLabel.FontStyle), Rectangle.Ceiling(rpBounds), context.CentreCentreTextFormat, rpLabel.ForeColor, rpLabel.ShadowColor, true);
                        }
                    }
                }
            }

            var town = entity.Entity as Town;
            if (town != null)
            {
                // Towns take their terrain height from the passing point on the route, not from
                // the town's own position as reporting points do.
                int maxElev = TerrainElevationProvider.SimplifyElevation(
                    this.dataManager.TerrainElevation.GetMaximumElevationFeet(entity.PassingPoint));

                PointF tl = this.WorldToLocal(
                    entity.DistanceAlongRoute, maxElev);

                // Check we won't be overlapping any airspace labels
                if (context.AllowSpotEntity(town, tl.X))
                {
                    float townSize = SpotEntityRendering.GetTownWaypointSizeNew(town, 500000);
                    var townBounds = new RectangleF(tl.X - townSize / 2, tl.Y - townSize / 2, townSize, townSize);
                    SpotEntityRendering.RenderTownSymbol(context, town, townBounds);
                    // The label is skipped when the town's position equals the route start or any
                    // leg finish, and the symbol is still drawn.
                    if (!IsEntityTurningpoint(entity.Entity.Position))
                    { 
                        PelroZoLabel townLabel = ChartRenderer.Current.CreateEntityLabel(town);
                        if (townLabel != null)
                        {
                            var labelSize = this.MeasureText(context.Graphics, townLabel.Text, context.Fonts.GetFont(townLabel.FontStyle));
                            townBounds = new RectangleF(townBounds.X + (townBounds.Width / 2) - (labelSize.Width / 2), townBounds.Y - labelSize.Height - 3, labelSize.Width, labelSize.Height);
                            this.DrawEntityLabel(context, townLabel.Text, context.Fonts.GetFont(townLabel.FontStyle), Rectangle.Ceiling(townBounds), context.CentreCentreTextFormat, townLabel.ForeColor, townLabel.ShadowColor, false);
                        }
                    }
                }
            }

            var airfield = entity.Entity as Aerodrome;
            if (airfield != null)
            {
                // The aerodrome elevation is cast to int, which truncates any fraction before the
                // point is mapped.
                int airfieldIndent = (int)airfield.GetElevation(dataManager.TerrainElevation);

                PointF tl = this.WorldToLocal(
                    entity.DistanceAlongRoute, airfieldIndent);

                // Check we won't be overlapping any airspace labels
                if (context.AllowSpotEntity(airfield, tl.X))
                {
                    float airfieldSize = AirfieldSymbolRendering.GetAirfieldSizeNew(airfield, 500000);
                    var airfieldBounds = new RectangleF(tl.X - airfieldSize / 2, tl.Y - airfieldSize / 2, airfieldSize, airfieldSize);
                    AirfieldSymbolRendering.RenderAirfieldSymbol(context, airfield, ChartRenderer.Current, airfieldBounds, true, false, Single.NaN);
                    if (!IsEntityTurningpoint(entity.Entity.Position))
                    {
                        // This local shadows the field and holds its reciprocal. maximumFeet is
                        // therefore proportional to DotsPerInch times the field value, and is
                        // rounded before it is passed to CreateEntityLabel.
                        double milesPerPixel = 1 / this.milesPerPixel;
                        double maximumFeet = Math.Round(ScaledRendering.DotsPerInch / milesPerPixel * 72913.3858);

                        PelroZoLabel airfieldLabel = ChartRenderer.Current.CreateEntityLabel(airfield, mappingOptions.CurrentMappingOptions.EntityLabelling, maximumFeet, false);
                        if (airfieldLabel != null)
                        {
                            var labelSize = this.MeasureText(context.Graphics, airfieldLabel.Text, context.Fonts.GetFont(airfieldLabel.FontStyle));
                            airfieldBounds = new RectangleF(airfieldBounds.X + (airfieldBounds.Width / 2) - (labelSize.Width / 2), airfieldBounds.Y - labelSize.Height - 3, labelSize.Width, labelSize.Height);
                            this.DrawEntityLabel(context, airfieldLabel.Text, context.Fonts.GetFont(airfieldLabel.FontStyle), Rectangle.Ceiling(airfieldBounds), context.CentreCentreTextFormat, airfieldLabel.ForeColor, airfieldLabel.ShadowColor, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the bumpy points for each point along an airspace.
        /// </summary>
        private PointF[] GetBumpyAirspacePoints(PassedGeometryEntity<AirspaceEntity> passedAirspace, VerticalPosition verticalPosition, VerticalPosition verticalPositionMax)
        {
            // Two samples are taken per unit of distance, with a minimum of 2. For example, from
            // 10 to 13.2 gives (int)(3.2 * 2) = 6 points, spaced evenly from 10 to 13.2 inclusive,
            // because i runs to points.Length - 1.
            var points = new PointF[Math.Max((int)((passedAirspace.EndsDistance - passedAirspace.BeginsDistance) * 2), 2)];
            for (int i = 0; i < points.Length; i++)
            {
                var elevation = 0d;
                var distance = passedAirspace.BeginsDistance + (i / (double)(points.Length - 1) * (passedAirspace.EndsDistance - passedAirspace.BeginsDistance));
                double legDistance;
                // GetLegFromDistance also returns the distance within that leg. EnrouteElevations
                // is indexed in parallel with Routes, so the leg's array index selects its
                // elevation entries.
                var leg = this.results.Parameters.GetLegFromDistance(distance, out legDistance);
                if (leg != null)
                {
                    // Some airspaces have sharp corners so we have to find the closest point
                    var legIndex = Array.IndexOf(this.results.Parameters.Routes, leg);
                    int closestPointIndex = -1;
                    double closestPointDistance = double.MaxValue;
                    var entries = this.results.EnrouteElevations[legIndex];
                    for (int n = 0; n < entries.Length; n++)
                    {
                        var d = Math.Abs(entries[n].Distance - legDistance);
                        if (d < closestPointDistance)
                        {
                            closestPointDistance = d;
                            closestPointIndex = n;
                        }
                    }

                    // If the leg has no elevation entries, closestPointIndex stays at -1 and the
                    // elevation stays at zero.
                    if (closestPointIndex >= 0)
                    {
                        elevation = entries[closestPointIndex].MaximumElevation;
                    }
                }

                // The terrain elevation is rounded up and passed to GetAltitude, which resolves
                // the vertical position into an altitude. When a maximum position is valid, the
                // higher of the two altitudes is used.
                var height = (float)verticalPosition.GetAltitude((int)Math.Ceiling(elevation));
                if (verticalPositionMax != VerticalPosition.Invalid)
                {
                    height = Math.Max(height, verticalPositionMax.GetAltitude((int)Math.Ceiling(elevation)));
                }

                points[i] = this.WorldToLocal(
                    distance,
                    height);
            }

            // The points run in increasing distance, and GetPassedAirspaceGeometry reverses them
            // when they form the base.
            return points;
        }

        /// <summary>
        /// Calculates the path that an <see cref="AirspaceEntity"/> occupies along the current route.
        /// </summary>
        protected PointF[] GetPassedAirspaceGeometry(PassedGeometryEntity<AirspaceEntity> passedAirspace)
        {
            PointF[] points;

            // The cache is keyed by the passed entity and holds screen positions, so it is only
            // valid until a scale, bounds, options or Results change clears it.
            if (this.geometryCache.TryGetValue(passedAirspace, out points))
            {
                return points;
            }

            PointF[] topPoints;
            var top = passedAirspace.Airspace.VerticalGeometry.Top;
            var topMax = passedAirspace.Airspace.VerticalGeometry.TopMax;
            // && binds tighter than ||, so this reads as: top is Reference, or (topMax is valid
            // and topMax is Reference). Either case gives a top edge that follows the terrain.
            if (top.Type == VerticalPositionType.Reference || topMax != VerticalPosition.Invalid && topMax.Type == VerticalPositionType.Reference)
            {
                topPoints = this.GetBumpyAirspacePoints(passedAirspace, top, topMax);
            }
            else
            {
                // A flat top needs only its two end points, with the altitude taken from
                // GetAltitude(0).
                topPoints = new PointF[2];
                topPoints[0] = this.WorldToLocal(
                    passedAirspace.BeginsDistance,
                    passedAirspace.Airspace.VerticalGeometry.Top.GetAltitude(0));

                // Y is clamped to no less than -4, so a top far above the visible range is drawn
                // just past the upper edge rather than at a large negative coordinate.
                topPoints[0].Y = Math.Max(topPoints[0].Y, -4);

                // An airspace starting at route distance 0 has its left edge pulled 25 pixels left
                // of the graph, so no closed side appears at the start of the route.
                if (passedAirspace.BeginsDistance == 0)
                {
                    topPoints[0].X = this.GraphBounds.Left - 25;
                }

                topPoints[1] = this.WorldToLocal(
                    passedAirspace.EndsDistance,
                    passedAirspace.Airspace.VerticalGeometry.Top.GetAltitude(0));

                topPoints[1].Y = Math.Max(topPoints[1].Y, -4);

                // An airspace that continues past the route finish is extended 25 pixels to the
                // right for the same reason.
                if (passedAirspace.EndsAfterRouteFinishes)
                {
                    topPoints[1].X += 25;
                }
            }

            PointF[] baseElevationPoints;
            VerticalPosition bottom = passedAirspace.Airspace.VerticalGeometry.Bottom;
            VerticalPosition bottomMax = passedAirspace.Airspace.VerticalGeometry.BottomMax;
            // A Surface bottom is drawn as if it were at sea level.
            if (bottom == VerticalPosition.Surface)
            {
                bottom = VerticalPosition.SeaLevel;
            }

            if (bottom.Type == VerticalPositionType.Reference || bottomMax != VerticalPosition.Invalid && bottomMax.Type == VerticalPositionType.Reference)
            {
                baseElevationPoints = this.GetBumpyAirspacePoints(passedAirspace, bottom, bottomMax);
                // The base is reversed so the outline runs left to right along the top and back
                // right to left along the base, forming one closed ring.
                Array.Reverse(baseElevationPoints);
            }
            else
            {
                // The flat base is written end-first for the same ring order, with the same
                // 25-pixel extensions as the top.
                baseElevationPoints = new PointF[2];
                baseElevationPoints[0] = this.WorldToLocal(
                    passedAirspace.EndsDistance,
                    bottom.GetAltitude(0));

                if (passedAirspace.EndsAfterRouteFinishes)
                {
                    baseElevationPoints[0].X += 25;
                }

                baseElevationPoints[1] = this.WorldToLocal(
                    passedAirspace.BeginsDistance,
                    bottom.GetAltitude(0));

                if (passedAirspace.BeginsDistance == 0)
                {
                    baseElevationPoints[1].X = this.GraphBounds.Left - 25;
                }
            }

            // The top and base are joined into one polygon. Two flat edges, for example, give a
            // four-point quadrilateral.
            points = new PointF[topPoints.Length + baseElevationPoints.Length];
            Array.Copy(topPoints, 0, points, 0, topPoints.Length);
            Array.Copy(baseElevationPoints, 0, points, topPoints.Length, baseElevationPoints.Length);
            // The result is stored so that RenderAggregateAirspace and later frames reuse it
            // without recomputing.
            this.geometryCache[passedAirspace] = points;
            return points;
        }

        /// <summary>
        /// Called when drawing passed airspaces.
        /// </summary>
        protected void DrawAirspace(OrthographicRouteRenderingContext context)
        {
            // A copy is sorted by start distance, so airspaces are filled in route order and
            // later-starting ones paint over earlier ones where they overlap.
            var passedAirspaces = new List<PassedGeometryEntity<AirspaceEntity>>(this.results.GeometryEntityResults);
            passedAirspaces.Sort(delegate(PassedGeometryEntity<AirspaceEntity> s1, PassedGeometryEntity<AirspaceEntity> s2)
            {
                return s1.BeginsDistance.CompareTo(s2.BeginsDistance);
            });

            foreach (var passedAirspace in passedAirspaces)
            {
                var airspace = passedAirspace.Airspace;
                
                if (this.ShouldDisplayAirspace(airspace))
                {
                    var addToAggregation = false;
                    // Aggregation happens only when the context supplies a list. The airspace
                    // joins the first group whose first member aggregates with it, or starts a new
                    // group otherwise, and it is still filled individually below with fadeEdges
                    // set.
                    if (ChartRenderer.Current.CanAirspaceBeAggregated(airspace) && context.AirspaceAggregations != null)
                    {
                        addToAggregation = true;

                        // Attempt to add to an aggregation
                        var done = false;
                        foreach (var aggregation in context.AirspaceAggregations)
                        {
                            if (ChartRenderer.Current.IsAirspaceAggregateWith(aggregation.First().Airspace, airspace))
                            {
                                aggregation.Add(passedAirspace);
                                done = true;
                                break;
                            }
                        }

                        if (!done)
                        {
                            // Add a new aggregation
                            var newAggregation = new List<PassedGeometryEntity<AirspaceEntity>>();
                            newAggregation.Add(passedAirspace);
                            context.AirspaceAggregations.Add(newAggregation);
                        }
                    }

                    var points = this.GetPassedAirspaceGeometry(passedAirspace);
                    var isCircle = passedAirspace.Airspace.Geometry is CircleGeometry;
                    this.FillOrthographicAirspaceView(context, airspace, points, isCircle, false, addToAggregation);
                    // The airspace's full polygon is registered for hit testing, whether or not it
                    // was aggregated.
                    this.AddInspectionObject(points, airspace);
                }
            }

            // This local again holds the reciprocal of the field. The pen size is half of it, kept
            // at least 3 and at most MM(3); for example, a reciprocal of 10 gives 5, then the
            // MM(3) cap applies. The call passes 1 as the first pen size and this value as the
            // second.
            var milesPerPixel = 1 / this.MilesPerPixel;
            var defaultThinPenSize = Math.Min(Math.Max(milesPerPixel * 0.5f, 3), ScaledRendering.MM(3));
            if (context.AirspaceAggregations != null)
            {
                this.RenderAggregateAirspace(context, 1, defaultThinPenSize);
            }
        }

        /// <summary>
        /// Renders the aggregated airspaces.
        /// </summary>
        private void RenderAggregateAirspace(OrthographicRouteRenderingContext context, float defaultThinPenSize, float defaultFillPenSize)
        {
            // Each group's polygons are merged into one outline. If the union fails, that group is
            // skipped entirely.
            RectangleF bounds = RectangleF.Empty;
            foreach (var aggregation in context.AirspaceAggregations)
            {
                // First generate the outline of this aggregation
                var clipper = new ClipperLib.Clipper();
                var allLines = new List<List<ClipperLib.IntPoint>>();
                foreach (var passedAirspace in aggregation)
                {
                    // Add all of the lines to the aggregation shape
                    var points = this.GetPassedAirspaceGeometry(passedAirspace);
                    // The cached polygon is converted to Clipper's integer points for the union.
                    allLines.Add(ClipperBridge.PointsToIntPoints(points));                    
                }

                // Expand the lines slightly to make sure they overlap to stop the polygons containing holes
                allLines = ClipperBridge.BufferPolygons(allLines, 1);

                // Add all of the expanded lines to the clipper and merge them together
                clipper.AddPaths(allLines, ClipperLib.PolyType.ptSubject, true);
                // The union runs on the buffered paths only, as subjects with no clip paths.
                var intersectionPolygons = new List<List<ClipperLib.IntPoint>>();
                var success = clipper.Execute(ClipperLib.ClipType.ctUnion, intersectionPolygons);
                if (success)
                {
                    // The merged outline is drawn by the shared renderer using the first member's
                    // airspace style. Each merged polygon is then passed to
                    // FillOrthographicAirspaceView with doNotFill set and isCircle false.
                    AirspaceRendering.RenderAggregateAirspacePolygons(context, ChartRenderer.Current, aggregation.First().Airspace, intersectionPolygons, bounds, defaultThinPenSize, defaultFillPenSize);

                    foreach (var polygon in intersectionPolygons)
                    {
                        var points = ClipperBridge.IntPointsToPoints(polygon);
                        this.FillOrthographicAirspaceView(context, aggregation.First().Airspace, points, false, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an airspace should be drawn on this control.
        /// </summary>
        protected virtual bool ShouldDisplayAirspace(AirspaceEntity airspace)
        {
            // This is a virtual hook whose default applies the shared visibility rule, using the
            // data manager and both option sets.
            return AirspaceRendering.ShouldDisplayAirspaceInVirtualRadar(
                airspace,
                this.dataManager,
                this.mappingOptions,
                this.notamMappingOptions);
        }

		/// <summary>
		/// Gets or sets the results of the last vertical calculations.
		/// </summary>
		protected PenetrationCalculationResults Results
		{
			get
			{
				return this.results;
			}
			set
			{
				// The comparison is by reference, so reassigning the same object does nothing,
				// even if its contents have changed.
				if (value != this.results)
				{
					this.results = value;
					// The caches are rebuilt before Invalidate, so the repaint already sees the
					// terrain and geometry for the new results.
					this.CreateTerrainElevationCache();
					this.ClearAirspaceGeometryCache();
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Clears the airspace geometry cache.
        /// </summary>
        private void ClearAirspaceGeometryCache()
        {
            this.geometryCache.Clear();
        }

        /// <summary>
        /// Creates the terrain elevation cache.
        /// </summary>
        private void CreateTerrainElevationCache()
        {
            // Only the maximum-elevation list is filled; the precise list is just emptied.
            this.terrainPreciseElevations.Clear();
            this.terrainMaximumElevations.Clear();
            float baseDistance = 0;
            if (this.Results != null)
            {
                for (int i = 0; i < this.results.Parameters.Routes.Length; i++)
                {
                    for (int j = 0; j < this.results.EnrouteElevations[i].Length; j++)
                    {
                        // Each leg's distances are shifted by the total length of the earlier
                        // legs, which gives route-wide keys. For example, if leg 0 is 12 long, an
                        // entry at 3 on leg 1 gets the key 15.
                        this.terrainMaximumElevations.Add(new KeyValuePair<float, float>(baseDistance + this.results.EnrouteElevations[i][j].Distance, this.results.EnrouteElevations[i][j].MaximumElevation));
                    }

                    // This relies on EnrouteElevations having at least as many arrays as there are
                    // Routes.
                    baseDistance += (float)this.results.Parameters.Routes[i].Distance;
                }
            }
        }

        /// <summary>
        /// Gets or sets the graph bounds.
        /// </summary>
        public Rectangle GraphBounds
        {
            get
            {
                return this.graphBounds;
            }
            set
            {
                if (value != this.graphBounds)
                {
                    // These flags are computed before the field is overwritten, since they compare
                    // against the old size.
                    var heightChanged = (value.Height != this.graphBounds.Height);
                    var widthChanged = (value.Width != this.graphBounds.Width);
                    this.graphBounds = value;
                    this.OnGraphBoundsChanged(widthChanged, heightChanged);
                }
            }
        }

        /// <summary>
        /// Called on graph bounds being changed.
        /// </summary>
        protected virtual void OnGraphBoundsChanged(bool widthChanged, bool heightChanged)
        {
            // Subclasses that override this should call the base method to keep the cached
            // polygons in step with the new bounds.
            this.ClearAirspaceGeometryCache();
        }

        /// <summary>
        /// Gets or sets the number of feet per pixel on both vertical profiles.
        /// </summary>
        public float FeetPerPixel
        {
            get
            {
                return this.feetPerPixel;
            }
            set
            {
                // NaN is rejected here. No range check follows, so zero and negative values are
                // accepted.
                if (float.IsNaN(value))
                {
                    throw new ArgumentException("NaN is not a valid value for feet per pixel.");
                }

                // The change hook runs only when the value actually differs.
                if (value != this.feetPerPixel)
                {
                    this.feetPerPixel = value;
                    this.OnVerticalScaleChanged();
                }
            }
        }

        /// <summary>
        /// Called on vertical scale being changed.
        /// </summary>
        protected virtual void OnVerticalScaleChanged()
        {
            this.ClearAirspaceGeometryCache();
        }

		/// <summary>
		/// Gets or sets the number of miles per pixel on the horizontal scale.
		/// </summary>
		public float MilesPerPixel
		{
			get
			{
				return this.milesPerPixel;
			}
			set
			{
				if (float.IsNaN(value))
				{
					throw new ArgumentException("NaN is not a valid value for miles per pixel.");
				}

				// The value is clamped before the comparison, so any request beyond a limit
				// becomes that limit. A second such request therefore makes no change and fires no
				// hook.
				value = Math.Min(value, zoomOutLimit);
				value = Math.Max(value, zoomInLimit);
				if (value != this.milesPerPixel)
				{
					this.milesPerPixel = value;
					this.OnHorizontalScaleChanged();
				}
			}
        }

        /// <summary>
        /// Gets the data manager.
        /// </summary>
        public DataManager DataManager
        {
            get { return this.dataManager; }
        }

        /// <summary>
        /// Called on horizontal scale being changed.
        /// </summary>
        protected virtual void OnHorizontalScaleChanged()
        {
            // Horizontal positions of every cached polygon depend on this scale, so they are
            // discarded.
            this.ClearAirspaceGeometryCache();
        }

        /// <summary>
        /// Resets the inspection objects.
        /// </summary>
        protected void ResetInspectionObjects()
        {
            // The Add methods only append, so entries accumulate until this is called.
            this.inspectionObjects.Clear();
        }

        /// <summary>
        /// Adds an inspection object.
        /// </summary>
        protected virtual void AddInspectionObject(Rectangle bounds, object o)
        {
            // The rectangle becomes a four-corner polygon, so rectangles and airspace outlines
            // share the same point-in-polygon test.
            this.AddInspectionObject(
                new PointF[] {
                    new PointF(bounds.X, bounds.Y),
                    new PointF(bounds.Right, bounds.Y),
                    new PointF(bounds.Right, bounds.Bottom),
                    new PointF(bounds.X, bounds.Bottom)
                },
                o);
        }

        /// <summary>
        /// Adds an inspection object.
        /// </summary>
        protected virtual void AddInspectionObject(PointF[] bounds, object o)
        {
            this.inspectionObjects.Add(new KeyValuePair<PointF[], object>(bounds, o));
        }

        /// <summary>
        /// Gets the objects at the specified position.
        /// </summary>
        protected virtual IList<object> GetObjectsAt(Point position)
        {
            // The result holds every object whose polygon contains the point, in insertion order.
            // It is an empty list when nothing matches.
            var objects = new List<object>();
            foreach (var kvp in this.inspectionObjects)
            {
                if (PolygonUtilities.PointInPolygon(kvp.Key, position))
                {
                    objects.Add(kvp.Value);
                }
            }

            return objects;
        }

        /// <summary>
        /// Draws the land on the route profile,
        /// </summary>
        protected void DrawLand(Graphics context, Rectangle graphBounds)
        {
            // No land! Chances are the terrain service didn't work.
            if (this.terrainMaximumElevations.Count == 0)
            {
                return;
            }

            // The whole route's terrain is drawn as one polygon, from the first cached sample to
            // the last.
            int index1 = 0;
            int index2 = this.terrainMaximumElevations.Count - 1;
            this.DrawLandPolygon(context, this.terrainMaximumElevations, graphBounds, index1, index2, ChartRenderer.Current.VirtualRadarLandFillColor1, ChartRenderer.Current.VirtualRadarLandFillColor2, ChartRenderer.Current.VirtualRadarLandOutlineColor);
        }

        /// <summary>
        /// Draws a polygon of land terrain.
        /// </summary>
        private void DrawLandPolygon(Graphics context, List<KeyValuePair<float, float>> terrainElevations, RectangleF clippingRectangle, int startIndex, int finishIndex, Color background1, Color background2, Color borderColor)
        {
            // The polygon holds every terrain point plus two closing points on the graph's bottom
            // edge.
            var indexDifference = finishIndex - startIndex + 1;
            var polygon = new PointF[indexDifference + 2];
            var lines = new PointF[indexDifference];
            int j = 0;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            for (int k = startIndex; k <= finishIndex; k++)
            {
                var v = terrainElevations[k];
                var p = this.WorldToLocal(v.Key, v.Value);
                polygon[j] = p;
                lines[j++] = p;
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }

            var bottomY = this.graphBounds.Bottom;
            // The index j++ is evaluated before the right side, so j - 2 is the last terrain
            // point. With 3 points, polygon[3] drops from polygon[2] and polygon[4] from
            // polygon[0].
            polygon[j++] = new PointF(polygon[j - 2].X, bottomY);
            polygon[j++] = new PointF(polygon[0].X, bottomY);
            maxY = Math.Max(maxY, bottomY);

            // The fill always uses VirtualRadarLandFillColor2 from the current renderer.
            using (Brush fillBrush = new SolidBrush(ChartRenderer.Current.VirtualRadarLandFillColor2))
            {
                context.FillPolygon(fillBrush, polygon);
            }

            using (Pen borderPen = new Pen(borderColor, 1))
            {
                // The outline follows only the terrain points, so no border line is drawn along
                // the bottom edge.
                context.DrawLines(borderPen, lines);
            }
        }

        /// <summary>
        /// Returns true if the specified earth position is a turningpoint
        /// </summary>
        private bool IsEntityTurningpoint(EarthPosition earthPosition)
        {
            // Returns true when the position equals the first leg's start or any leg's finish.
            // With no legs it returns false.
            if (this.results.Parameters.Routes.Length > 0)
            {
                if (this.results.Parameters.Routes[0].Start == earthPosition)
                {
                    return true;
                }

                foreach (var route in this.results.Parameters.Routes)
                {
                    if (route.Finish == earthPosition)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Draws an entity label.
        /// </summary>
        private void DrawEntityLabel(OrthographicRouteRenderingContext context, string text, Font font, Rectangle bounds, Color color)
        {
            // This overload supplies centred text, a white glow and upward shifting.
            this.DrawEntityLabel(context, text, font, bounds, context.CentreCentreTextFormat, color, Color.White, false);
        }

        /// <summary>
        /// Draws an entity label.
        /// </summary>
        protected void DrawEntityLabel(OrthographicRouteRenderingContext context, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color, Color shadowColor, bool down)
        {
            var originalBounds = bounds;

            // Each label already placed in this context is checked once, in order. A label moved
            // by one collision is not rechecked against rectangles earlier in the list.
            foreach (Rectangle rect in context.entityLabelRectangles)
            {
                if (bounds.IntersectsWith(rect))
                {
                    if (down)
                    {
                        // A downward label moves below the blocking rectangle and is dropped once
                        // it has moved more than two label heights below where it started.
                        bounds.Y = Math.Max(bounds.Y, rect.Bottom);
                        if (bounds.Y <= originalBounds.Y + (bounds.Height * 2))
                        {
                            continue;
                        }

                        return;
                    }

                    // An upward label moves above the blocking rectangle. For example, a label 10
                    // high at Y 100 hit by a rectangle at Y 95 moves to 85; a further hit at Y 75
                    // would move it to 65, below the limit of 80, so it is dropped.
                    bounds.Y = Math.Min(bounds.Y, rect.Y - bounds.Height);
                    if (bounds.Y < originalBounds.Y - (bounds.Height * 2))
                    {
                        return;
                    }
                }
            }
            
            // The final rectangle is recorded so later labels avoid it. An empty shadow colour
            // selects plain text, and any other colour selects glowing text.
            context.entityLabelRectangles.Add(bounds);
            if (!shadowColor.IsEmpty)
            {
                InstrumentDrawingUtilities.DrawGlowingText(context.Graphics, text, font, bounds, textFormat, color, shadowColor);
            }
            else
            {
                this.DrawText(context.Graphics, text, font, bounds, textFormat, color);
            }
        }
    }
}
