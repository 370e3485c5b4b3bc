/*
 * Draws the parts of a map render pass that its callers share: the background fill, area entities
 * such as airspace, terrain, routes and ground features, and point entities such as aerodromes and
 * navigation aids. OnBeforeRender must run first in each session. It stores the per-session
 * options, primes the terrain engine, decides once how much terrain work the view needs, and
 * paints the background. The Draw methods then dispatch each entity by type to static rendering
 * helpers, using the scales set by EnsureEntityScales, and every 500 ms they may let the host show
 * a partial preview. A terrain result that is not complete clears FullAndCompleteTerrain on the
 * session, and OnAfterRender finishes the terrain layer.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System;
    using System.Collections.Generic;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.Aviation.Weather;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;

    /// <summary>
    /// Owns the terrain tile engine and terrain renderer that it creates, and releases them in
    /// Dispose.
    /// </summary>
    internal class CommonRenderer : IDisposable
    {
        /// <summary>
        /// Minimum gap, in Environment.TickCount milliseconds, between two preview opportunities
        /// during a render pass.
        /// </summary>
        private const int PREVIEWTHRESHOLD = 500;

        private DataManager dataManager;
        private IDataManagerHost dataManagerHost;
        /// <summary>
        /// Caches terrain polygons clipped to a projection; both the background coverage test and
        /// RenderTerrain read from it.
        /// </summary>
        private TerrainClippingCache terrainClippingCache;
        
        /// <summary>
        /// When false, tileEngine and terrainRendering are never created and stay null.
        /// </summary>
        private bool supportsTerrainRendering;
        /// <summary>
        /// Public switches that make RenderBackground fill with white instead of the chart's sea or
        /// land colour.
        /// </summary>
        public bool UseWhiteInsteadOfSeaColor;
        public bool UseWhiteInsteadOfLandColor;
        private TerrainTileEngine tileEngine;
        private TerrainRendering terrainRendering;
        /// <summary>
        /// These three fields are copied from each OnBeforeRender call and hold for the rest of
        /// that render session.
        /// </summary>
        private bool terrainRenderingEnabledForSession;
        private NotamMappingOptions notamMappingOptions;
        private VfrMappingOptions currentMappingOptions;
        
        /// <summary>
        /// Tick count after which AllowPreviewIfNecessary may next grant a preview. It is pushed
        /// 500 ms ahead whenever a session starts or a preview is granted.
        /// </summary>
        private int nextPreviewTime;
        /// <summary>
        /// Both scales stay at 1.0 until EnsureEntityScales sets them.
        /// </summary>
        private float waypointScale = 1.0f;
        private float textScale = 1.0f;

        /// <summary>
        /// TerrainSessionOptimization determines how much terrain rendering must be
        /// done for the current map view.
        /// 
        /// When the entire viewport is within one terrain entity, IgnoreAllTerrain is used.
        /// 
        /// When the viewport is entirely contained within the world terrain regions,
        /// DrawOutlinesOnly is used and only terrain outlines are drawn.
        /// Otherwise no optimization (NoOptimization) is employed.
        /// </summary>
        private enum TerrainSessionOptimization
        {
            NoOptimization,
            IgnoreAllTerrain,
            DrawOutlinesOnly
        }
        /// <summary>
        /// Chosen once per session by RenderBackground and read while each terrain entity is drawn.
        /// </summary>
        private TerrainSessionOptimization terrainOptimization;

        public CommonRenderer(DataManager dataManager, IDataManagerHost dataManagerHost,
            bool supportsTerrainRendering)
        {
            this.dataManager = dataManager;
            this.dataManagerHost = dataManagerHost;
            this.supportsTerrainRendering = supportsTerrainRendering;
            // With a host the tiles load asynchronously; without one they load synchronously.
            if (supportsTerrainRendering)
            {
                if (dataManagerHost != null)
                    tileEngine = TerrainTileEngine.CreateAsynchronous(dataManager, dataManagerHost);
                else
                    tileEngine = TerrainTileEngine.CreateSynchronous(dataManager);
                terrainRendering = new TerrainRendering(tileEngine);
            }

            terrainClippingCache = new TerrainClippingCache();
        }

        /// <summary>
        /// Only the terrain objects are released; they are null when terrain support was off.
        /// </summary>
        public void Dispose()
        {
            if (tileEngine != null) tileEngine.Dispose();
            if (terrainRendering != null) terrainRendering.Dispose();
        }

        #region Terrain rendering

        public TerrainTileEngine TerrainTileEngine
        {
            get { return tileEngine; }
        }

        public TerrainRendering TerrainRendering
        {
            get { return terrainRendering; }
        }

        /// <summary>
        /// Cancels pending terrain tile work when touch input begins; does nothing without terrain
        /// support.
        /// </summary>
        public void OnUserStartedTouching()
        {
            if (supportsTerrainRendering)
                tileEngine.CancelTerrainOperation();
        }

        /// <summary>
        /// Empties both terrain caches under memory pressure; without terrain support there is
        /// nothing to clear.
        /// </summary>
        public void DidReceiveMemoryWarning()
        {
            if (supportsTerrainRendering)
            {
                terrainRendering.ClearCachesAsap();
                tileEngine.ClearCache();
            }
        }

        #endregion

        /// <summary>
        /// Must run at the start of each render session, before any Draw method. It fixes the
        /// options the Draw methods read, prepares route rendering and the terrain layer, starts
        /// the preview timer and paints the background. The terrain calls here need the instance to
        /// have been built with terrain support, because tileEngine and terrainRendering exist only
        /// then.
        /// </summary>
        public void OnBeforeRender(BeforeRenderEventArgs e, bool terrainRenderingEnabledForSession,
            NotamMappingOptions notamMappingOptions, VfrMappingOptions currentMappingOptions)
        {
            this.terrainRenderingEnabledForSession = terrainRenderingEnabledForSession;
            this.notamMappingOptions = notamMappingOptions;
            this.currentMappingOptions = currentMappingOptions;

            if (terrainRenderingEnabledForSession)
            {
                tileEngine.OnBeforeRender(e.Projection);
                terrainRendering.OnBeforeRender(e);
            }
            RouteRendering.PrepareForRenderSession(e, dataManager);
            nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;

            RenderBackground(e);
        }

        /// <summary>
        /// Tells the terrain layer and the tile engine whether the job was cancelled. It is skipped
        /// when terrain was not enabled for the session or was never created.
        /// </summary>
        public void OnAfterRender(AfterRenderEventArgs e)
        {
            if (tileEngine != null && terrainRenderingEnabledForSession)
            {
                terrainRendering.OnAfterRender(e.Job.CancellationToken.Cancelled);
                tileEngine.OnAfterRender(e.Job.CancellationToken.Cancelled);
            }
        }

        /// <summary>
        /// Picks the terrain optimisation for the whole session, then paints the base layer. If the
        /// view lies inside one terrain polygon or inside the world terrain regions, the base is
        /// land: the full terrain layer when enabled, otherwise a flat land colour. A preview is
        /// then allowed at once unless the job renders ahead. In every other case the base is sea,
        /// and RenderTerrain draws the land polygons over it later.
        /// </summary>
        private void RenderBackground(BeforeRenderEventArgs e)
        {
            if (ViewportIsEntirelyWithinOneTerrainEntity(e.Projection, e.Entities))
                terrainOptimization = TerrainSessionOptimization.IgnoreAllTerrain;
            else if (RegionIsEntirelyWithinRegions(e.Projection.ClippingRegion,
                GeographyManager.WorldTerrainRegions))
                terrainOptimization = TerrainSessionOptimization.DrawOutlinesOnly;
            else
                terrainOptimization = TerrainSessionOptimization.NoOptimization;

            // Draw sea
            var seaColor = UseWhiteInsteadOfSeaColor ? ColorUtility.White : ChartRenderer.Current.SeaColor;
            var landColor = UseWhiteInsteadOfLandColor ? ColorUtility.White : ChartRenderer.Current.LandFillColor;
            if (terrainOptimization == TerrainSessionOptimization.IgnoreAllTerrain ||
                terrainOptimization == TerrainSessionOptimization.DrawOutlinesOnly)
            {
                if (terrainRenderingEnabledForSession)
                {
                    var result = terrainRendering.RenderTerrain(e.Context.Graphics, e.Projection.ClientBounds);
                    // An incomplete terrain layer clears the session's FullAndCompleteTerrain
                    // flag.
                    if (result != TerrainLayerStatus.ValidAndComplete)
                    {
                        var state = (PelroZoRenderSession)e.State;
                        state.FullAndCompleteTerrain = false;
                    }
                }
                else
                    e.Context.Graphics.Clear(landColor);
                // Preview is refused for render-ahead jobs; the timer restarts either way.
                e.AllowPreview = (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead;
                nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
            }
            else
                e.Context.Graphics.Clear(seaColor);
        }

        /// <summary>
        /// Returns true when one terrain polygon covers the whole viewport. A cheap bounding-region
        /// test picks the candidates. The cached clipped polygon is then clipped again to the view
        /// rectangle with Sutherland–Hodgman. A polygon that covers the rectangle clips to exactly
        /// its four corners at full area. Partial cover gives another vertex count or a smaller
        /// area: a 10×10 view that is half covered clips to a 5×10 box, and since 50 &lt; 100 the
        /// loop moves on.
        /// </summary>
        private bool ViewportIsEntirelyWithinOneTerrainEntity(MercatorProjection projection, 
            IEnumerable<global::Garvelix.Mapping.Entity> entities)
        {
            foreach (var entity in entities)
            {
                var terrain = entity as TerrainGeography;
                if (terrain != null && terrain.Geometry.ClippingRegion.Contains(projection.ClippingRegion))
                {
                    var geometry = terrainClippingCache.GetClippedPositions((PolygonGeometry)terrain.Geometry, projection);
                    if (geometry == null) continue;
                    var positions = geometry.GetPoints();
                    // Unrotated views are compared in world coordinates against the clipping
                    // region. Rotated views first project each vertex with WorldToLocalCore and
                    // are compared against the client bounds.
                    if (projection.Rotation == 0.0f)
                    {
                        var clippedPositions = GeometryUtilities.SutherlandHodgman(projection.ClippingRegion, positions);
                        if (clippedPositions == null || clippedPositions.Length != 4) continue;
                        var region = new EarthClippingRegion(clippedPositions);
                        if ((region.Width * region.Height) >= (projection.ClippingRegion.Width * projection.ClippingRegion.Height))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var points = new System.Drawing.PointF[positions.Length];
                        for (int i = 0; i < positions.Length; ++i)
                            points[i] = projection.WorldToLocalCore(positions[i]);

                        var localBounds = projection.GetClientBoundsInWorldCoordinates();
                        var clippedPoints = PolygonUtilities.SutherlandHodgman(localBounds, points);
                        if (clippedPoints != null && clippedPoints.Length == 4)
                        {
                            var bounds = PolygonUtilities.GetPolygonBounds(clippedPoints);
                            if ((bounds.Width * bounds.Height) >= (projection.ClientBounds.Width * projection.ClientBounds.Height))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Treats the regions as axis-aligned degree rectangles and reports whether together they
        /// cover the subject. If one region contains both the south-west and the north-east corner,
        /// the answer is true at once. Otherwise each overlapping region trims the subject through
        /// SubtractRectFromSubjectRect, in enumeration order, and the subject counts as covered if
        /// it shrinks to zero width or height. The corners are truncated to whole numbers before
        /// the containment test, so 10.6 is tested as 10.
        /// </summary>
        private bool RegionIsEntirelyWithinRegions(EarthClippingRegion subjectRegion,
            IEnumerable<EarthClippingRegion> regions)
        {
            var subjectRect = ClippingRegionToRect(subjectRegion);
            foreach (var region in regions)
            {
                var rect = ClippingRegionToRect(region);
                if (rect.Contains((int)subjectRect.X, (int)subjectRect.Y) &&
                    rect.Contains((int)subjectRect.Right, (int)subjectRect.Bottom))
                    return true;
                else if (rect.IntersectsWith(subjectRect))
                {
                    subjectRect = SubtractRectFromSubjectRect(subjectRect, rect);
                }
            }
            // A region that only overlaps a corner or sits inside the subject cannot trim it. Such
            // layouts therefore return false even when the union of the regions covers the
            // subject.
            return subjectRect.Width <= 0 || subjectRect.Height <= 0;
        }

        /// <summary>
        /// Cuts rect away from subjectRect only when the result is still one rectangle. Rect must
        /// either span the subject's full height and overhang its east or west side, or span its
        /// full width and overhang its north or south side. Example: a subject at x 0–10, y 0–10
        /// and a rect at x 5–20, y −5–15 span the height and pass the east edge, so x = max(min(10,
        /// 5), 0) = 5 and the subject becomes x 0–5. A rect that covers everything trims the
        /// subject to zero width; any other overlap returns it unchanged.
        /// </summary>
        private System.Drawing.RectangleF SubtractRectFromSubjectRect(System.Drawing.RectangleF subjectRect,
            System.Drawing.RectangleF rect)
        {
            if (rect.Y <= subjectRect.Y && rect.Bottom >= subjectRect.Bottom)
            {
                if (rect.Right >= subjectRect.Right)
                {
                    var x = Math.Max(Math.Min(subjectRect.Right, rect.X), subjectRect.X);
                    return new System.Drawing.RectangleF(subjectRect.X, subjectRect.Y,
                        x - subjectRect.X, subjectRect.Height);
                }
                else if (rect.X <= subjectRect.X)
                {
                    var x = Math.Min(Math.Max(subjectRect.X, rect.Right), subjectRect.Right);
                    return new System.Drawing.RectangleF(x, subjectRect.Y,
                        subjectRect.Right - x, subjectRect.Height);
                }
            }
            // Reached when the vertical-span case did not apply, or applied but overhung neither
            // side.
            if (rect.X <= subjectRect.X && rect.Right >= subjectRect.Right)
            {
                if (rect.Bottom >= subjectRect.Bottom)
                {
                    var y = Math.Max(Math.Min(subjectRect.Bottom, rect.Y), subjectRect.Y);
                    return new System.Drawing.RectangleF(subjectRect.X, subjectRect.Y,
                        subjectRect.Width, y - subjectRect.Y);
                }
                else if (rect.Y <= subjectRect.Y)
                {
                    var y = Math.Min(Math.Max(subjectRect.Y, rect.Bottom), subjectRect.Bottom);
                    return new System.Drawing.RectangleF(subjectRect.X, y,
                        subjectRect.Width, subjectRect.Bottom - y);
                }
            }
            return subjectRect;
        }

        /// <summary>
        /// X and Width run west to east, and Y and Height run south to north, so Bottom is the
        /// northern edge.
        /// </summary>
        private System.Drawing.RectangleF ClippingRegionToRect(EarthClippingRegion region)
        {
            return new System.Drawing.RectangleF(
                (float)region.FurthestWest,
                (float)region.FurthestSouth,
                (float)(region.FurthestEast - region.FurthestWest),
                (float)(region.FurthestNorth - region.FurthestSouth));
        }

        public float TextScale 
        {
            get { return textScale; }
        }

        /// <summary>
        /// Maps a projection scale to a size multiplier: factor = (maximumScale − scale) /
        /// (maximumScale − minimumScale), clamped to 0–1, multiplied by factor2, plus 1. With
        /// bounds 100000 and 350000 and factor2 0.33, scale 225000 gives 0.5 × 0.33 + 1 = 1.165.
        /// Scales at or below the minimum give 1.33, and scales at or above the maximum give 1.
        /// </summary>
        public static float GetScale(MercatorProjection projection, float minimumScale,
            float maximumScale, float factor2)
        {
            var factor = (maximumScale - (float)projection.Scale) / (maximumScale - minimumScale);
            factor = Math.Max(Math.Min(factor, 1.0f), 0.0f);
            factor *= factor2;
            return 1.0f + factor;
        }

        /// <summary>
        /// Uses the same curve as GetScale, with fixed bounds of 100000–350000 and 0.33, then
        /// multiplies the result separately by the text and waypoint multipliers. For example,
        /// scale 400000 with multiplier 1.5 gives 1.5. Call it before drawing: the Draw methods
        /// read waypointScale, and TextScale exposes textScale.
        /// </summary>
        public void EnsureEntityScales(MercatorProjection projection, float textSizeMultiplier, float waypointSizeMultiplier)
        {
            var minimumScale = 100000.0; 
            var maximumScale = 350000.0;
            var factor = (maximumScale - (double)projection.Scale) / (maximumScale - minimumScale);
            factor = Math.Max(Math.Min(factor, 1.0), 0.0);
            factor *= 0.33f;
            waypointScale = 1.0f + (float)factor;
            waypointScale *= waypointSizeMultiplier;

            textScale = 1.0f + (float)factor;
            textScale *= textSizeMultiplier;
        }

        /// <summary>
        /// Draws one area entity by testing its type in order and passing it to the matching
        /// helper. The first match wins, and an unmatched type draws nothing. Most helpers get
        /// waypointScale multiplied by ScaledRendering.Scale; the airway helper gets waypointScale
        /// alone.
        /// </summary>
        public void DrawTwoDimensionalEntity(RenderEntityEventArgs e, ChartRenderer renderer,
            List<List<AirspaceEntity>> airspaceBlocks, List<AirwayRawSegment> skipSegments,
            ChartFeatures features)
        {
            var scale = waypointScale * ScaledRendering.Scale;
            var entity = e.Entity;
            var geometry = (TwoDimensionalGeometry)entity.Geometry;
            if (entity is Notam)
            {
                AirspaceRendering.RenderNotam(e, (Notam)entity, renderer, geometry, scale, notamMappingOptions, dataManager, features);
                // After the last entity in a run of airspace entities, the collected airspace
                // blocks are drawn together.
                RenderAggregateAirspaceIfNecessary(e, renderer, airspaceBlocks);
            }
            else if (entity is AirspaceEntity)
            {
                AirspaceRendering.RenderAirspace(e, (AirspaceEntity)entity, renderer, geometry, scale, airspaceBlocks, features, dataManager);
                RenderAggregateAirspaceIfNecessary(e, renderer, airspaceBlocks);
            }
            else if (entity is TerrainGeography)
            {
                // Under IgnoreAllTerrain the background already shows land, so terrain polygons
                // are skipped.
                if (terrainOptimization != TerrainSessionOptimization.IgnoreAllTerrain)
                {
                    RenderTerrain(e, (TerrainGeography)entity, geometry);
                    // When the next entity is not terrain, the terrain run has ended, so a preview
                    // is offered unless the job renders ahead.
                    if ((e.EntityIndex < e.RenderList.Count - 1) &&
                        !(e.RenderList[e.EntityIndex + 1] is TerrainGeography))
                    {
                        e.AllowPreview = (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead;
                        nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
                    }
                }
            }
            else if (entity is AirwaySegmentGroupEntity)
            {
                // The cast happens before the integer division, so 4550 becomes 45.
                var lowLevelBreak = (int)currentMappingOptions.HideFeaturesAbove / 100;
                RouteRendering.RenderRouteSegment(e, 
                    (AirwaySegmentGroupEntity)entity, dataManager, skipSegments, waypointScale, lowLevelBreak);
            }
            else if (entity is Railway)
                GeographyRendering.RenderRailway(e, (Railway)entity);
            else if (entity is Road)
                GeographyRendering.RenderRoad(e, (Road)entity);
            else if (entity is River)
                GeographyRendering.RenderRiver(e, (River)entity);
            else if (entity is BuiltUpGeography)
                GeographyRendering.RenderBuiltUp(e, (BuiltUpGeography)entity);
            else if (entity is TreesGeography)
                GeographyRendering.RenderTrees(e, (TreesGeography)entity);
            else if (entity is Sand)
                GeographyRendering.RenderSand(e, (Sand)entity);
            else if (entity is NameLine)
                GeographyRendering.RenderNameLine(e, (NameLine)entity);
            else if (entity is GroundCover)
                GeographyRendering.RenderGroundCover(e, (GroundCover)entity);
            // Every entity, matched or not, gives the timer a chance to grant a preview.
            AllowPreviewIfNecessary(e);
        }

        /// <summary>
        /// Grants at most one preview per 500 ms of Environment.TickCount, and never one for
        /// render-ahead jobs.
        /// </summary>
        private void AllowPreviewIfNecessary(RenderEntityEventArgs e)
        {
            if (Environment.TickCount > nextPreviewTime &&
                (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead)
            {
                e.AllowPreview = true;
                nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this fires when the entity is last in the list or
        /// the next one is not an AirspaceEntity, that is, at the end of an airspace run. Nothing
        /// is drawn when no blocks were collected.
        /// </summary>
        private void RenderAggregateAirspaceIfNecessary(RenderEntityEventArgs e,
            ChartRenderer renderer, List<List<AirspaceEntity>> airspaceBlocks)
        {
            if ((e.EntityIndex < e.RenderList.Count - 1) &&
                !(e.RenderList[e.EntityIndex + 1] is AirspaceEntity) ||
                e.EntityIndex == e.RenderList.Count - 1)
            {
                if (airspaceBlocks != null && airspaceBlocks.Count > 0)
                    AirspaceRendering.RenderAllAggregateAirspace(e, renderer, airspaceBlocks);
            }
        }

        /// <summary>
        /// Draws one terrain polygon from its cached clipped copy. In outline mode, or without
        /// terrain support, only the coastline is stroked, with no fill. Otherwise the polygon is
        /// projected, clipped to the client bounds grown by 5 on each side so the cut edges fall
        /// outside the visible area, and filled by the terrain layer. Fewer than three points after
        /// clipping means there is no area, and nothing is drawn.
        /// </summary>
        private void RenderTerrain(RenderEntityEventArgs e, 
            TerrainGeography terrain, TwoDimensionalGeometry geometry)
        {
            var polyGeometry = terrainClippingCache.GetClippedPositions(
                (PolygonGeometry)geometry, e.Projection);
            if (polyGeometry == null) return;
            // When the view lies inside the world terrain regions, or terrain rendering is not
            // supported, only coastline outlines are drawn.
            if (terrainOptimization == TerrainSessionOptimization.DrawOutlinesOnly ||
                terrainRendering == null)
            {
                var pen = new PelroZoPen(ChartRenderer.Current.LandOutlineColor);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache,
                    e.Projection, polyGeometry, null, pen);
                return;
            }
            var points = MapDrawingUtilities.GetOrCreatePoints(e.ProjectedDataCache, e.Projection, polyGeometry);
            var bounds = e.Projection.ClientBounds;
            bounds = bounds.InflateRect(5, 5);            
            points = PolygonUtilities.SutherlandHodgman(bounds, points);
            if (points == null || points.Length < 3) return;
            var result = terrainRendering.RenderTerrain(e.Context.Graphics, points, 
                terrainRenderingEnabledForSession);
            if (result != TerrainLayerStatus.ValidAndComplete)
            {
                var state = (PelroZoRenderSession)e.State;
                state.FullAndCompleteTerrain = false;
            }
        }

        /// <summary>
        /// Draws one point entity by type; the first match wins. On rotated maps, an entity whose
        /// projected position lies outside the client bounds grown by 10 is skipped, except
        /// Aerodrome and MaximumElevationFigureEntity, which are always drawn. Aerodromes, towns,
        /// radio aids and waypoints use waypointScale; the other symbols use it multiplied by
        /// ScaledRendering.Scale.
        /// </summary>
        public void DrawPositionedEntity(RenderEntityEventArgs e, PelroZoRenderSession state)
        {
            var scale = waypointScale * ScaledRendering.Scale;
            var entity = e.Entity;
            
            var positionGeom = (PositionGeometry)entity.Geometry;
            if (e.Projection.Rotation != 0.0f && !(entity is MaximumElevationFigureEntity) && !(entity is Aerodrome))
            {
                var bounds = e.Projection.ClientBounds;
                bounds = bounds.InflateRect(10, 10);
                if (!bounds.Contains(e.Projection.WorldToLocal(positionGeom.Position)))
                {
                    return;
                }
            }

            if (entity is Aerodrome)
            {
                var aerodrome = (Aerodrome)entity;
                WindInformation wind = null;
                var appEnvironment = dataManagerHost as ApplicationEnvironment;
                // Wind is shown only when not printing, for an aerodrome with an ICAO entity, when
                // the host is an ApplicationEnvironment that holds a cached METAR observed less
                // than 3 hours ago. In every other case null is passed.
                if (aerodrome.IcaoEntity != null && !e.Printing && appEnvironment != null)
                {
                    // look up recent METAR wind for this aerodrome
                    var metar = appEnvironment.TafMetarContainer.GetCachedMetar(aerodrome.IcaoEntity);
                    if (metar != null)
                    {
                        // The age is measured against DateTime.UtcNow, so Observed is treated as a
                        // UTC time. A report 2.5 hours old passes; one 3 hours old does not.
                        if ((DateTime.UtcNow - metar.Observed).TotalHours < 3)
                        {
                            wind = metar.Wind;
                        }
                    }
                }
                AirfieldSymbolRendering.RenderAerodromeOnMap(e, aerodrome, state.ChartRenderer, positionGeom,
                    state.EntityLabellingOptions, state.AirfieldRectangles, wind, 
                    state.AirfieldDetailRenderingOptions, waypointScale);
            }
            else if (entity is Town)
                SpotEntityRendering.RenderTownOnMap(e, (Town)entity, positionGeom, waypointScale);
            else if (entity is Obstruction)
                ObstructionRendering.RenderObstructionOnMap(e, (Obstruction)entity, positionGeom, scale,
                    state.EntityLabellingOptions);
            else if (entity is RadioAid)
                RadioAidRendering.RenderRadioAid(e, (RadioAid)entity, positionGeom, 
                    state.AirfieldRectangles, waypointScale);
            else if (entity is UserWaypoint)
                SpotEntityRendering.RenderUserWaypointOnMap(e, (UserWaypoint)entity, positionGeom, waypointScale);
            else if (entity is ReportingPoint)
                SpotEntityRendering.RenderReportingPointOnMap(e, (ReportingPoint)entity, positionGeom, waypointScale);
            else if (entity is SpotElevation)
                SpotEntityRendering.RenderSpotElevationOnMap(e, (SpotElevation)entity, positionGeom, waypointScale);
            else if (entity is TunnelEntrance)
                GeographyRendering.RenderTunnelEntrance(e, (TunnelEntrance)entity, scale);
            else if (entity is MountainPass)
                GeographyRendering.RenderMountainPass(e, (MountainPass)entity, scale);
            else if (entity is RoadLabel)
                GeographyRendering.RenderRoadLabel(e, (RoadLabel)entity, state.EntityLabellingOptions, scale);
            else if (entity is NamePoint)
                GeographyRendering.RenderNamePoint(e, (NamePoint)entity, scale);
            else if (entity is InstrumentApproachFan)
                GeographyRendering.RenderInstrumentApproachFan(e, (InstrumentApproachFan)entity, scale);
            else if (entity is MaximumElevationFigureEntity)
                GeographyRendering.RenderMaximumElevationFigures(e, dataManager.MefService);
            else if (entity is PointOfInterest)
                PointOfInterestRendering.RenderPointOfInterest(e, (PointOfInterest)entity);
            AllowPreviewIfNecessary(e);
        }
    }
}
