/*
 * Implements a WinForms map view that keeps a live Mercator projection, renders map bitmaps for
 * it, and paints them with layered overlays on top. Projection changes, entity changes and async
 * render completions all funnel into InvalidateMap, which sets pendingRender and schedules a
 * repaint. On each paint, either a synchronous render replaces primaryMap, or the last bitmaps are
 * redrawn shifted or stretched while a new async job is queued. Touch gestures pan the projection
 * directly and then start a timed, eased animation toward a target projection driven by
 * momentumTimer. Hit testing and gesture routing consult the rendered entity results and the
 * overlays, which are kept sorted by layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    internal class MapControl : DoubleBufferedControl
    {
        public MapControl(bool asynchronous)
        {
            // The strategy chosen here and the asynchronous flag given to the renderer below come
            // from the same argument, so paint-time rendering and renderer behaviour stay in step.
            renderingStrategy = asynchronous
                ? MapRenderingStrategy.Asynchronous
                : MapRenderingStrategy.Synchronous;

            projection = new MercatorProjection(ScaledRendering.DotsPerInch);
            // The projection starts with the control's current client rectangle;
            // UpdateClientBounds keeps it in step on later resizes and paints.
            projection.ClientBounds = ClientRectangle;
            // All three projection change events share one handler, so any change to area, scale
            // or rotation requests a re-render unless ignoreProjectionChanges is set.
            projection.VisibleAreaChanged += OnProjectionChanged;
            projection.ScaleChanged += OnProjectionChanged;
            projection.RotationChanged += OnProjectionChanged;
        
            renderer = new MapRenderer(new MapDataManager(), asynchronous);
            // Completion is raised by the renderer and marshalled back to the UI thread in
            // OnAsyncRenderCompleted.
            renderer.AsyncRenderCompleted += OnAsyncRenderCompleted;

            // Assigning through the property, rather than relying on the instance given to the
            // renderer above, runs the setter, which hooks MappedEntitiesChanged on the new
            // manager.
            MapData = new MapDataManager();

            // Ticks every 20 ms while an animation runs; each tick moves the live projection one
            // step toward finishProjection.
            momentumTimer = new IndependentTimer(TimeSpan.FromMilliseconds(20));
            momentumTimer.Tick += OnMomentumTimerTick;

            // Only its tick handler is shown here: that handler turns the timer off, clears
            // TouchInProgress and requests a fresh render.
            zoomTimer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
            zoomTimer.Tick += OnZoomTimerTick;

            overlays = new List<MapOverlay>();
            EnableGestures = true;
        }

        /// <summary>
        /// Raised when the user momentarily "taps" on the map background without panning or zooming.
        /// </summary>
        public event EventHandler TapOnMapBackground;

        /// <summary>
        /// Raised when a touch interaction begins or ends.
        /// </summary>
        public event EventHandler TouchInProgressChanged;

        /// <summary>
        /// Raised after a user interaction pans the map.
        /// </summary>
        public event EventHandler UserPanned;

        /// <summary>
        /// Raised after a user interaction zooms the map.
        /// </summary>
        public event EventHandler UserZoomed;

        public event EventHandler<MapRenderAheadEventArgs> RenderAhead;
        public event EventHandler<MapFontsEventArgs> CreateOverlayFonts;

        protected virtual void OnCreateOverlayFonts(MapFontsEventArgs e)
        {
            if (CreateOverlayFonts != null)
            {
                CreateOverlayFonts(this, e);
            }
        }

        /// <summary>
        /// Starts true so the first paint always produces a map; it is cleared once a render has
        /// been started for the current projection.
        /// </summary>
        private bool pendingRender = true;

        private float minScale = 2000;
        private float maxScale = 15000000;
        
        
        public float MinScale
        {
            get { return minScale; }
            set { minScale = value; }
        }

        public float MaxScale
        {
            get { return maxScale; }
            set { maxScale = value; }
        }
	


        private MapRenderer renderer;

        public MapRenderer Renderer
        {
            get { return renderer; }
        }

        /// <summary>
        /// Getter and setter both go through the renderer, so the renderer's manager is the single
        /// source of map data.
        /// </summary>
        public MapDataManager MapData
        {
            get { return renderer.MapData; }
            set
            {
                // Skipping identical assignments avoids detaching and reattaching the same handler
                // and avoids a needless repaint.
                if (value != renderer.MapData)
                {
                    // The old manager is unhooked before the swap so that it no longer triggers
                    // InvalidateMap on this control.
                    if (MapData != null)
                    {
                        MapData.MappedEntitiesChanged -= OnMappedEntitiesChanged;
                    }

                    renderer.MapData = value;

                    // Invalidate only repaints; it does not set pendingRender, so the repaint
                    // itself does not request a new render.
                    Invalidate();
                    
                    if (MapData != null)
                    {
                        MapData.MappedEntitiesChanged += OnMappedEntitiesChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the map manager gets refreshed data about map entities.
        /// </summary>
        private void OnMappedEntitiesChanged(object sender, EventArgs e)
        {
            InvalidateMap();
        }


        /// <summary>
        /// Gets or sets whether the user is allowed to use rotation gestures to rotate the map.
        /// </summary>
        /// <remarks>
        /// Rotation is currently always disabled; the setter has no effect.
        /// </remarks>
        public bool AllowUserRotate
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        private MercatorProjection projection;

        /// <summary>
        /// Gets the actual spatial projection of the map.
        /// </summary>
        /// <remarks>
        /// Note that the map may be animating to a different projection.
        /// </remarks>
        public MercatorProjection EffectiveProjection
        {
            get 
            { 
                // While animating, this returns the destination, so async renders started from
                // paint target where the map will end up rather than an intermediate frame.
                if (momentumTimer.IsEnabled)
                {
                    return finishProjection;
                }
                else
                {
                    return Projection;
                }
            }
        }

        /// <summary>
        /// When true, OnProjectionChanged does not mark the map for re-rendering.
        /// </summary>
        private bool ignoreProjectionChanges;

        /// <summary>
        /// primaryMap is the bitmap for the most recent normal render job; renderAheadMap holds the
        /// latest job flagged RenderAhead and is drawn underneath as a backdrop.
        /// </summary>
        private MapRenderResult primaryMap;
        private MapRenderResult renderAheadMap;

        private List<MapOverlay> overlays;
        
        private MapRenderingStrategy renderingStrategy;

        private object hotElement;
        
        

        /// <summary>
        /// Pixel offset of the projection when a pan started; each pan move adds its cumulative
        /// translation to this value.
        /// </summary>
        private PointF startDragPoint;

        #region Animation

        private MercatorProjection startProjection;
        private MercatorProjection finishProjection;

        private IndependentTimer momentumTimer;

        /// <summary>
        /// animationStart holds Environment.TickCount at the start; animationDuration is in
        /// milliseconds.
        /// </summary>
        private int animationStart;
        private int animationDuration;

        /// <summary>
        /// Gets whether the control is animating from one projection to another for any reason.
        /// </summary>
        public bool IsAnimating
        {
            get { return momentumTimer.IsEnabled; }
        }

        /// <summary>
        /// Starts an animation to a given projection.
        /// </summary>
        /// <param name="targetProjection">The target projection.</param>
        /// <param name="duration">The duration of the animation, in milliseconds.</param>
        public bool AnimateTo(MercatorProjection targetProjection, int duration)
        {
            // A target with an empty client area cannot be animated to or rendered, so the call
            // reports false and leaves the state untouched.
            if (targetProjection.ClientBounds.Width <= 0 || targetProjection.ClientBounds.Height <= 0)
            {
                return false;
            }
            
            // Returning false when nothing would change lets callers such as TouchPanStopped fall
            // back to ending the touch themselves.
            if (MercatorProjection.AreProjectionsEqual(targetProjection, Projection))
            {
                return false;
            }

            // A running animation is cut off where it stands; the new one starts from the
            // projection as it is now.
            if (momentumTimer.IsEnabled)
            {
                momentumTimer.Stop();
            }

            // The start is cloned so that later per-tick edits to Projection do not move the
            // animation's starting point.
            startProjection = Projection.Clone();
            finishProjection = targetProjection;

            animationStart = Environment.TickCount;
            animationDuration = duration;
            
            momentumTimer.Start();

            // Rendering the destination now means its bitmap can be ready by the time the
            // animation ends. For example, bounds 800.4 by 600 give a 801 by 600 pixel job,
            // because Math.Ceiling rounds up.
            if (renderer.Asynchronous)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    Size pixelSize = new Size((int)Math.Ceiling(finishProjection.ClientBounds.Width), (int)Math.Ceiling(finishProjection.ClientBounds.Height));
                    
                    StartAsyncRender(graphics, finishProjection, pixelSize, MapRenderJobFlags.None);
                }
            }

            return true;
        }

        public bool AnimateTo(EarthPosition position, int duration)
        {
            // Only the centre changes; scale and rotation are kept from the current projection.
            MercatorProjection target = Projection.Clone();

            target.CentrePoint = position;

            return AnimateTo(target, duration);
        }

        private void FinishAnimation()
        {
            if (IsAnimating)
            {
                // The three property writes below go through the projection's change events to
                // InvalidateMap, which sets pendingRender. Restoring the saved value keeps those
                // writes from queuing another render, since the destination was already rendered
                // when the animation began, while the Invalidate they trigger still repaints.
                bool didPendingRender = pendingRender;

                momentumTimer.Stop();

                // Copying the final values straight in makes sure the animation ends exactly on
                // target, whatever the last tick produced.
                Projection.PixelsPerMile = finishProjection.PixelsPerMile;
                Projection.CentrePoint = finishProjection.CentrePoint;
                Projection.Rotation = finishProjection.Rotation;

                pendingRender = didPendingRender;


                // The end of an animation also ends the touch interaction that a pan fling began.
                TouchInProgress = false;
            }
        }

        private void OnMomentumTimerTick(object sender, EventArgs e)
        {
            int elapsedMilliseconds = Environment.TickCount - animationStart;

            // Once the duration has passed, the projection snaps to the target instead of being
            // interpolated past it.
            if (elapsedMilliseconds > animationDuration)
            {
                FinishAnimation();
                return;
            }

            // The flag is saved and restored around the projection edits so that intermediate
            // frames only repaint existing bitmaps and do not start renders.
            bool didPendingRender = pendingRender;

            float factor = (float)elapsedMilliseconds / (float)animationDuration;
            // Sine easing makes the motion fast at first and slow at the end. At half the duration
            // the linear 0.5 becomes sin(π/4) ≈ 0.707.
            factor = (float)Math.Sin(factor * Math.PI / 2);

            // Distance and heading are taken between the fixed start and finish centres, so every
            // tick moves along the same great-circle path, advanced by factor.
            double earthDistance = GreatCircle.CalculateDistance(startProjection.CentrePoint, finishProjection.CentrePoint);
            double bearingChange = GreatCircle.CalculateHeading(startProjection.CentrePoint, finishProjection.CentrePoint);
            double rotationChange = BearingUtilities.GetDifference(startProjection.Rotation, finishProjection.Rotation);

            // Rotation differences under one degree are not animated; FinishAnimation still
            // applies the exact final rotation.
            if (Math.Abs(rotationChange) >= 1)
            {
                Projection.Rotation = startProjection.Rotation + (float)rotationChange * factor;
            }
            
            // Scale is interpolated linearly with the eased factor. For example, from 100 to 200
            // pixels per mile at factor 0.707 it gives about 170.7.
            Projection.PixelsPerMile = startProjection.PixelsPerMile + (finishProjection.PixelsPerMile - startProjection.PixelsPerMile) * factor;
            Projection.CentrePoint = GreatCircle.CalculatePosition(startProjection.CentrePoint, bearingChange, earthDistance * factor);
            
            pendingRender = didPendingRender;
        }

        #endregion

        private IndependentTimer zoomTimer;

        private void DisposeRenderAheadMap()
        {
            if (renderAheadMap != null)
            {
                renderAheadMap.Dispose();
                renderAheadMap = null;
            }
        }

        /// <summary>
        /// The renderer may raise this off the UI thread; BeginInvoke queues the swap onto the
        /// control's thread, where painting reads the bitmaps.
        /// </summary>
        private void OnAsyncRenderCompleted(object sender, AsyncRenderCompletedEventArgs e)
        {
            BeginInvoke(new EventHandler(
                delegate
                {
                    MapRenderResultArrived(e.Result);
                }));
        }

        private void MapRenderResultArrived(MapRenderResult result)
        {
            // Render-ahead and primary results are kept in separate slots, and the previous bitmap
            // in the matching slot is disposed before being replaced.
            if ((result.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
            {
                DisposeRenderAheadMap();

                renderAheadMap = result;
            }
            else
            {
                if (primaryMap != null)
                {
                    primaryMap.Dispose();
                }

                primaryMap = result;
            }

            Invalidate();
        }

        private void OnMapDependentItemChanged(object sender, EventArgs e)
        {
            InvalidateMap();
        }

        private void OnProjectionChanged(object sender, EventArgs e)
        {
            if (!ignoreProjectionChanges)
            {
                InvalidateMap();
            }
        }

        private void OnTerrainTilesChanged(object sender, EventArgs e)
        {
            InvalidateMap();
        }

        /// <summary>
        /// This is the single entry point for "the data or view changed": the next paint renders
        /// anew instead of reusing the current bitmap.
        /// </summary>
        public void InvalidateMap()
        {
            pendingRender = true;

            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="UserZoomed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnUserZoomed(EventArgs e)
        {
            if (UserZoomed != null)
            {
                UserZoomed(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="UserPanned"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnUserPanned(EventArgs e)
        {
            if (UserPanned != null)
            {
                UserPanned(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="TouchInProgressChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnTouchInProgressChanged(EventArgs e)
        {
            if (TouchInProgressChanged != null)
            {
                TouchInProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="TapOnMapBackground"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnTapOnMapBackground(EventArgs e)
        {
            if (TapOnMapBackground != null)
            {
                TapOnMapBackground(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Use ToArray so that the list can be modified while removing the overlays.
                foreach (MapOverlay overlay in overlays.ToArray())
                {
                    RemoveOverlay(overlay);
                    
                    overlay.Dispose();
                }

                momentumTimer.Dispose();

                renderer.Dispose();

                DisposeRenderAheadMap();
                
                if (primaryMap != null)
                {
                    primaryMap.Dispose();
                    primaryMap = null;
                }
            }

            base.Dispose(disposing);
        }

        public MapHitTestResults HitTest(PointF projectionPoint, bool enlargeRectangles)
        {
            MapHitTestResults results = new MapHitTestResults();

            if (PrimaryMap != null)
            {
                List<EntityRenderResult> entityResultList = new List<EntityRenderResult>();
                List<double> entityResultSizeList = new List<double>();

                // The click point goes from live-projection pixels to world coordinates, then into
                // the pixel space of the projection the bitmap was rendered with. This matters
                // because the hit-test shapes were recorded in that rendered space, which differs
                // from the live view during a pan or animation.
                PointF worldPoint = PrimaryMap.Job.Projection.WorldToLocal(Projection.LocalToWorld(projectionPoint));

                foreach (KeyValuePair<Garvelix.Mapping.Entity, EntityRenderResult> item in PrimaryMap.EntityRenderResults)
                {
                    EntityRenderResult entityResult = item.Value;

                    // Each entity is tested with the first hit-test data it has: a custom
                    // function, then a polygon, then a bounding rectangle. Each test also yields a
                    // size used to rank overlapping hits.
                    double size;
                    if (entityResult.HitTestFunction != null)
                    {
                        if (entityResult.HitTestFunction(
                            worldPoint, entityResult.HitTestData, PrimaryMap.Job.Projection, out size))
                        {
                            entityResultList.Add(entityResult);
                            entityResultSizeList.Add(size);
                        }
                    }
                    else if (entityResult.HitTestPolygon != null)
                    {
                        if (IsPointInPolygon(entityResult.HitTestPolygon, worldPoint))
                        {
                            entityResultList.Add(entityResult);
                            entityResultSizeList.Add(PolygonUtilities.AreaOfPolygon(entityResult.HitTestPolygon));
                        }
                    }
                    else if (entityResult.HitTestBounds != RectangleF.Empty)
                    {
                        // With enlargeRectangles set, small bounds are grown by
                        // ScaledRendering.EnsureHitTestSize before testing, which makes tiny
                        // markers easier to hit.
                        bool hit = enlargeRectangles
                            ? GraphicsExtensions.Contains(ScaledRendering.EnsureHitTestSize(entityResult.HitTestBounds), worldPoint)
                            : GraphicsExtensions.Contains(entityResult.HitTestBounds, worldPoint);

                        if (hit)
                        {
                            entityResultList.Add(entityResult);
                            entityResultSizeList.Add(entityResult.HitTestBounds.Width * entityResult.HitTestBounds.Height);
                        }
                    }
                }

                EntityRenderResult[] entityResultArray = entityResultList.ToArray();

                // Sorting the results by their sizes puts the smallest hit first. A 10 by 20
                // rectangle (size 200) therefore follows a polygon of area 50, so small items on
                // top of large areas win.
                Array.Sort(entityResultSizeList.ToArray(), entityResultArray);

                results.EntityResults.AddRange(entityResultArray);
            }

            // Overlays are asked in list order, which is ascending layer order; their results are
            // appended after entity results without further ranking.
            foreach (MapOverlay overlay in overlays)
            {
                // VisibleWhenNoTouch overlays take hits only while no touch is in progress,
                // matching when they are drawn (RenderOverlays also hides them while animating).
                if (overlay.Visibility == MapOverlayVisibility.Visible
                    || (overlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !TouchInProgress))
                {
                    IEnumerable<object> overlayResults = overlay.HitTest(projectionPoint, enlargeRectangles);
                    if (overlayResults != null)
                    {
                        results.OverlayResults.AddRange(overlayResults);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Expects at least one point, since points[0] is read first. The array may hold several
        /// rings joined end to end, each closed by repeating its own first point.
        /// </summary>
        private static bool IsPointInPolygon(PointF[] points, PointF point)
        {
            // Determine whether the shape is closed.

            PointF firstPoint = points[0];
            bool shapeIsClosed = false;
            
            // Only interior indices are checked, so a single ring that closes on its last point
            // still counts as not containing repeats.
            for (int index = 1; index < points.Length - 1; index++)
            {
                if (points[index] == firstPoint)
                {
                    shapeIsClosed = true;
                    break;
                }
            }

            if (!shapeIsClosed)
            {
                return PolygonUtilities.PointInPolygon(points, point);
            }

            List<PointF> activeArea= new List<PointF>();

            PointF activeAreaStart = firstPoint;

            // Walks the points, starting a new ring whenever the current one is empty and closing
            // it when its start point appears again. For A,B,C,A,D,E,F,D this tests [A,B,C,A] and
            // then [D,E,F,D], returning true on the first ring that contains the point.
            for (int index = 0; index < points.Length; index++)
            {
                activeArea.Add(points[index]);

                if (activeArea.Count == 1)
                {
                    activeAreaStart = points[index];
                }
                else if (points[index] == activeAreaStart)
                {
                    if (PolygonUtilities.PointInPolygon(activeArea.ToArray(), point))
                    {
                        return true;
                    }

                    activeArea.Clear();
                }
            }

            // Points left after the last closed ring form an open tail, which is still tested as
            // its own polygon.
            if (activeArea.Count != 0)
            {
                if (PolygonUtilities.PointInPolygon(activeArea.ToArray(), point))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Gets the collection of overlays that are displayed and interactive on the map.
        /// </summary>
        public IEnumerable<MapOverlay> Overlays
        {
            get { return overlays; }
        }

        /// <summary>
        /// Adds another overlay to the map.
        /// </summary>
        /// <param name="overlay">The overlay to add.</param>
        public void AddOverlay(MapOverlay overlay)
        {
            overlays.Add(overlay);

            // Map is assigned before OnAddedToMap so the overlay can already reach the control
            // from inside that callback.
            overlay.Map = this;

            overlay.OnAddedToMap();
            
            OverlaysChanged();
        }
        
        public void RemoveOverlay(MapOverlay overlay)
        {
            if (overlays.Contains(overlay))
            {
                overlays.Remove(overlay);

                // OnRemovedFromMap runs while Map is still set; the reference is cleared only
                // afterwards.
                overlay.OnRemovedFromMap();

                overlay.Map = null;

                OverlaysChanged();
            }
        }

        internal void OverlaysChanged()
        {
            // Sorting by Layer ascending means RenderOverlays draws higher layers last, on top,
            // and DetermineGestureRecipient, walking backwards, offers gestures to the topmost
            // first.
            overlays.Sort(
                delegate(MapOverlay s1, MapOverlay s2)
                {
                    return s1.Layer.CompareTo(s2.Layer);
                });

            Invalidate();
        }

        #region Hot Element Support

        public object HotElement
        {
            get { return hotElement; }
            set
            {
                if (value != hotElement)
                {
                    object lastHotElement = hotElement;

                    hotElement = value;

                    if (hotElement != lastHotElement)
                    {
                        // Refresh repaints synchronously, so hover highlighting updates at once
                        // instead of waiting for the next queued paint.
                        Refresh();
                    }
                }
            }
        }

        public MapRenderResult PrimaryMap
        {
            get { return primaryMap; }
        }

        #endregion

        public MercatorProjection Projection
        {
            get { return projection; }
        }

        #region Pan/Zoom

        public void PanHorizontal(double miles)
        {
            // Sixty miles are taken as one degree of arc. At latitude 60°, panning 60 miles gives
            // 1 degree times |cos 60°| = 0.5, so the longitude moves by 0.5 degrees.
            double angleChangeDegrees = miles / 60;
            double longitudeAngleChange = angleChangeDegrees * Math.Abs(Math.Cos(Projection.CentrePoint.LatitudeInRadians));
            Projection.CentrePoint = new EarthPosition(
                Projection.CentrePoint.LongitudeInDegrees + longitudeAngleChange, 
                Projection.CentrePoint.LatitudeInDegrees);
        }

        public void PanVertical(double miles)
        {
            // For example, 30 miles moves the centre 0.5 degrees north; negative miles move it
            // south.
            double angleChangeDegrees = miles / 60;
            Projection.CentrePoint = new EarthPosition(
                Projection.CentrePoint.LongitudeInDegrees,
                Projection.CentrePoint.LatitudeInDegrees + angleChangeDegrees);
        }

        public void ZoomTo(EarthClippingRegion region, double borderMiles)
        {
            // NaN is the sentinel for "no cap on zoom-in" in the overload below.
            ZoomTo(region, borderMiles, double.NaN);
        }

        public void ZoomTo(EarthClippingRegion region, double borderMiles, double maximumPixelsPerMile)
        {
            // A projection is built to fit the region plus its border at the current control size;
            // only its centre and scale are copied below, so the current rotation is kept.
            MercatorProjection newProjection = MercatorProjection.CreateProjectionFor(
                region,
                borderMiles,
                new SizeF(ClientRectangle.Size.Width, ClientRectangle.Size.Height),
                ScaledRendering.DotsPerInch);

            if (!double.IsNaN(maximumPixelsPerMile))
            {
                // Caps zoom-in so that a tiny region does not zoom past maximumPixelsPerMile; a
                // looser fit is never raised to meet it.
                newProjection.PixelsPerMile = Math.Min(newProjection.PixelsPerMile, maximumPixelsPerMile);
            }

            Projection.CentrePoint = newProjection.CentrePoint;
            Projection.PixelsPerMile = newProjection.PixelsPerMile;

            OnZoomChanged();
        }

        public static double[] FixedZoomSizes
        {
            // A new array is built on each read, so callers changing one copy never affect later
            // reads.
            get { return new double[] { 0.15, 0.59, 1.11, 3, 5.61, 9.03, 14.55, 25.78, 45.67, 100, 350, 750 }; }
        }

        protected virtual void OnZoomChanged()
        {
            
        }

        public void ZoomInSmooth()
        {
            // Dividing Scale by 1.1 zooms in by about 9 percent per call: 11000 becomes 10000.
            Projection.Scale /= 1.1;

            OnZoomChanged();
        }

        public void ZoomOutSmooth()
        {
            Projection.Scale *= 1.1;
            
            OnZoomChanged();
        }

        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
          base.OnKeyPress(e);
        }

        #region Panning And Zooming

        private void OnZoomTimerTick(object sender, EventArgs e)
        {
            // The timer acts as a one-shot: the first tick turns it off, ends the touch state and
            // asks for a full re-render.
            zoomTimer.IsEnabled = false;
            TouchInProgress = false;

            InvalidateMap();
        }

        public override ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF startPoint, object data)
        {
            // Overlays are walked from the highest layer downward; the first one that wants the
            // gesture gets it, and otherwise the map itself handles it.
            for (int index = overlays.Count - 1; index >= 0; index--)
            {
                MapOverlay overlay = overlays[index];

                if (overlay.WouldLikeGesture(type, startPoint, data))
                {
                    return overlay;
                }
            }
            
            return this;
        }
        
        private bool touchInProgress;

        /// <summary>
        /// Gets whether the user is currently interacting with the control with a touch-based gesture.
        /// </summary>
        /// <remarks>
        /// There can be cases when this isn't accurate (e.g. a browser implementing gestures doesn't tell us what
        /// the user's fingers are doing, or in the case of devices with no multitouch, the fingers are on the screen
        /// even when the control isn't being used currently).
        /// </remarks>
        public bool TouchInProgress
        {
            get { return touchInProgress; }
            private set
            {
                // The event fires only on a real change, so repeated writes of the same value stay
                // silent.
                if (value != touchInProgress)
                {
                    touchInProgress = value;
                    
                    OnTouchInProgressChanged(EventArgs.Empty);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A new press cancels the pending zoom timer and ends the touch state straight away
            // instead of waiting for that timer.
            if (zoomTimer.IsEnabled)
            {
                zoomTimer.IsEnabled = false;
                TouchInProgress = false;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Hot-element tracking is done only while hovering, with no button pressed, so drags
            // do not change it.
            if (e.Button == MouseButtons.None)
            {
                GetHotElement(new Point(e.X, e.Y));
            }
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            // Stopping the timer, rather than calling FinishAnimation, freezes the map where the
            // animation was, so a new drag picks up from what is on screen.
            momentumTimer.Stop();
            
            startDragPoint = Projection.PixelOffset;

            TouchInProgress = true;
        }

        public override void TouchPanMoved(PointF currentPoint, PointF translation, int numberOfTouches)
        {
            bool didPendingRender = pendingRender;
            
            // The offset is the start offset plus the total translation since the pan began, not
            // an increment. Start (10,5) with translation (30,-20) gives (40,-15).
            Projection.PixelOffset = new PointF(
                startDragPoint.X + translation.X,
                startDragPoint.Y + translation.Y);

            // Restoring the flag means dragging only shifts the existing bitmaps on screen; a real
            // render is requested when the pan ends.
            pendingRender = didPendingRender;

            OnUserPanned(EventArgs.Empty);
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            // Damps the release velocity, so the fling travels 35 percent of the pixels-per-second
            // value.
            float momentumFactor = 0.35f;

            velocity.X *= momentumFactor;
            velocity.Y *= momentumFactor;

            // The new centre is the point opposite the scaled velocity from the view's middle. In
            // an 800 by 600 view, velocity (1000,0) becomes 350, giving local point (50,300), so
            // the content keeps drifting the way the finger moved.
            EarthPosition newPosition = Projection.LocalToWorld(new PointF(
                Projection.ClientBounds.X + Projection.ClientBounds.Width / 2 - velocity.X,
                Projection.ClientBounds.Y + Projection.ClientBounds.Height / 2 - velocity.Y));

            // When no animation starts (same position or empty bounds), the touch is ended here
            // and a render is requested; otherwise FinishAnimation ends it.
            if (!AnimateTo(newPosition, 500))
            {
                TouchInProgress = false;
                InvalidateMap();
            }
        }

        public override void TouchTap(PointF point)
        {
            OnTapOnMapBackground(EventArgs.Empty);
        }

        public override void TouchDoubleTap(PointF point)
        {
            // Recentres on the tapped point over one second without changing the zoom level.
            AnimateTo(Projection.LocalToWorld(point), 1000);
        }

        #endregion

        private void GetHotElement(Point location)
        {
            HotElement = null;
        }

        private void UpdateClientBounds()
        {
            // A zero-sized control (for example while minimised) leaves the projection alone, so
            // it never gets empty bounds.
            if (Width >= 1 && Height >= 1)
            {
                if (ClientRectangle.Width != projection.ClientBounds.Width 
                    || ClientRectangle.Height != projection.ClientBounds.Height)
                {
                    // Updating both animation endpoints keeps an animation that is running across
                    // a resize interpolating between projections of the current size.
                    if (IsAnimating)
                    {
                        startProjection.ClientBounds = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                        finishProjection.ClientBounds = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                    }
                    
                    projection.ClientBounds = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            UpdateClientBounds();
        }

        private void RenderOverlays(DrawingContext context, MapFonts mapFonts)
        {
            foreach (MapOverlay overlay in overlays)
            {
                // VisibleWhenNoTouch overlays are hidden during touches and animations, so frames
                // while moving draw only the map and the always-visible layers.
                if (overlay.Visibility == MapOverlayVisibility.Visible)
                {
                    overlay.Draw(context, Projection, mapFonts, false);
                }
                else if (overlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch
                    && !TouchInProgress && !IsAnimating)
                {
                    overlay.Draw(context, Projection, mapFonts, false);
                }
            }
        }

        protected override void Paint(DrawingContext context)
        {
            // Bounds are synced before each paint, so the projection matches the size actually
            // being painted even if no resize event came first.
            UpdateClientBounds();

            PaintCore(context);
        }

        private void PaintCore(DrawingContext context)
        {
            if (ClientRectangle.Width < 1 || ClientRectangle.Height < 1)
            {
                return;
            }

            context.Graphics.Clear(BackColor);

            if (renderingStrategy == MapRenderingStrategy.Synchronous)
            {
                RenderMapsSynchronous(context);
            }
            else
            {
                RenderMapsAsynchronous(context);
            }

            // Subscribers may supply fonts; otherwise a default set is made. Either way the fonts
            // are disposed once this paint has finished with them.
            MapFontsEventArgs e = new MapFontsEventArgs();
            OnCreateOverlayFonts(e);

            if (e.MapFonts == null)
            {
                e.MapFonts = new MapFonts();
            }

            RenderOverlays(context, e.MapFonts);

            e.MapFonts.Dispose();
        }

        private void RenderMapsSynchronous(DrawingContext context)
        {
            // A render is done when one was requested, or, while the view is at rest, when the
            // current bitmap no longer covers the view. During touches and animations only an
            // explicit request triggers one.
            if (pendingRender || (!TouchInProgress && !IsAnimating && IsMapRedrawNeeded(Projection, primaryMap.Job.Projection)))
            {
                pendingRender = false;
            
                if (primaryMap != null)
                {
                    primaryMap.Dispose();
                }
                
                // A clone is passed so the job's recorded projection stays fixed while the live
                // projection keeps changing; RenderMapResult relies on that difference.
                primaryMap = renderer.RenderSynchronous(context.Graphics, Projection.Clone(), MapRenderJobFlags.None);
            }

            RenderMapResult(context, primaryMap);
        }

        private void RenderMapsAsynchronous(DrawingContext context)
        {
            if (renderAheadMap != null)
            {
                // The render-ahead bitmap is drawn first, as a backdrop that fills areas the
                // primary bitmap does not cover during movement, or while the primary no longer
                // matches the view.
                bool isAchievingRequiredSmoothness = TouchInProgress || IsAnimating;

                bool isRenderingPrimaryMap = primaryMap != null && IsMapRedrawNeeded(Projection, primaryMap.Job.Projection);
                
                if (isAchievingRequiredSmoothness || isRenderingPrimaryMap)
                {
                    // Save and Restore keep any graphics-state changes from drawing the backdrop
                    // out of the primary map's drawing.
                    context.Save();
                    {
                        RenderMapResult(context, renderAheadMap);
                    }
                    context.Restore();
                }
            }

            if (primaryMap != null)
            {
                RenderMapResult(context, primaryMap);
            }

            // Immediately after RenderMapResult paints the map, we can start to render to replace it.

            if (pendingRender)
            {
                // The pixel size of the job is rounded up from the effective projection's bounds,
                // so a fractional width still gets full coverage.
                Size pixelSize = new Size(
                    (int)Math.Ceiling(EffectiveProjection.ClientBounds.Width),
                    (int)Math.Ceiling(EffectiveProjection.ClientBounds.Height));

                // Clearing the flag before starting the job means changes that arrive while it
                // runs set it again and queue a follow-up render.
                pendingRender = false;
    
                StartAsyncRender(context.Graphics, EffectiveProjection, pixelSize, MapRenderJobFlags.None);
            }
        }

        private void StartAsyncRender(Graphics graphics, MercatorProjection projection, Size pixelSize, MapRenderJobFlags flags)
        {
            renderer.RenderAsync(graphics, projection, pixelSize, flags);
        }

        private bool ProjectionsMatch(MercatorProjection p1, MercatorProjection p2)
        {
            // Compares exactly, with no tolerance; the centre point is not compared directly, only
            // through PixelOffset.
            return p1.Rotation == p2.Rotation
                && p1.PixelsPerMile == p2.PixelsPerMile
                && p1.PixelOffset == p2.PixelOffset
                && p1.ClientBounds == p2.ClientBounds;
        }

        #region Rendering Ahead

        protected virtual void OnRenderAhead(MapRenderAheadEventArgs e)
        {
            if (RenderAhead != null)
            {
                RenderAhead(this, e);
            }
        }

        #endregion

        #region Rendering

        private void RenderMapResult(DrawingContext context, MapRenderResult result)
        {
            // The four corners of the rendered job's client area are mapped into the live
            // projection's pixels, which shows how the old bitmap now sits on screen after pans,
            // zooms or rotation.
            PointF availableTopLeft = Projection.LocalFromLocal(result.Job.Projection, new PointF(result.Job.Projection.ClientBounds.X, result.Job.Projection.ClientBounds.Y));
            PointF availableTopRight = Projection.LocalFromLocal(result.Job.Projection, new PointF(result.Job.Projection.ClientBounds.Right, result.Job.Projection.ClientBounds.Y));
            PointF availableBottomLeft = Projection.LocalFromLocal(result.Job.Projection, new PointF(result.Job.Projection.ClientBounds.X, result.Job.Projection.ClientBounds.Bottom));
            PointF availableBottomRight = Projection.LocalFromLocal(result.Job.Projection, new PointF(result.Job.Projection.ClientBounds.Right, result.Job.Projection.ClientBounds.Bottom));

            // This branch applies when the mapped image is still axis-aligned, with the top edge
            // level and the left edge vertical after rounding, and not mirrored.
            if (Math.Round(availableTopLeft.Y) == Math.Round(availableTopRight.Y) && Math.Round(availableTopLeft.X) == Math.Round(availableBottomLeft.X)
                && availableTopRight.X > availableTopLeft.X)
            {
                // Fast path for a pure pan: the bitmap is drawn 1:1 at its new offset. After a 40
                // pixel pan to the right, the top-left corner is (40,0).
                if (Math.Round(availableTopRight.X - availableTopLeft.X) == result.Job.Projection.ClientBounds.Width
                    && Math.Round(availableTopRight.X - availableTopLeft.X) == result.Layer.Width)
                {
                    if (Math.Round(availableBottomLeft.Y - availableTopLeft.Y) == result.Job.Projection.ClientBounds.Height)
                    {
                        context.Graphics.DrawImage(result.Layer, (int)availableTopLeft.X, (int)availableTopLeft.Y);
                        return;
                    }
                }

                // Otherwise the bitmap is stretched into the mapped rectangle. After a 2x zoom,
                // for example, an 800 pixel wide image fills a 1600 pixel wide area.
                context.Graphics.DrawImage(
                    result.Layer,
                    Rectangle.Round(new RectangleF(availableTopLeft.X, availableTopLeft.Y, availableTopRight.X - availableTopLeft.X, availableBottomLeft.Y - availableTopLeft.Y)),
                    new Rectangle(0, 0, result.Layer.Width, result.Layer.Height),
                    GraphicsUnit.Pixel);
                
                return;
            }

            // Need to rotate and resize, So if the buffers aren't an exact match, draw something to show redrawing is taking place.

            float rotationAngle = PolygonUtilities.GetAngleBetween(availableTopLeft, availableTopRight) - 90;
            
            rotationAngle = -rotationAngle;

            // For a rotated image, the centre is the mean of the four mapped corners and the size
            // is the length of the top and left edges, measured in live pixels.
            PointF centre = new PointF((availableTopLeft.X + availableTopRight.X + availableBottomLeft.X + availableBottomRight.X) / 4, (availableTopLeft.Y + availableTopRight.Y + availableBottomLeft.Y + availableBottomRight.Y) / 4);
            SizeF size = new SizeF(PolygonUtilities.CalculateDistance(availableTopLeft, availableTopRight), PolygonUtilities.CalculateDistance(availableTopLeft, availableBottomLeft));
            
            DrawImage(context.Graphics, centre, size, rotationAngle, result.Layer);
        }

        /// <summary>
        /// Shows a centred "Redrawing Map..." message in a colour 150 steps darker than the chart's
        /// sea colour, drawn over the whole client rectangle.
        /// </summary>
        private void DrawImage(Graphics graphics, PointF centre, SizeF size, float rotation, Image image)
        {
            // Draw Text:

            using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraHuge, FontStyle.Bold))
            {
                Color color = ColorUtility.AdjustColorBrightness(ChartRenderer.Current.SeaColor, -150);

                IndependentText.DrawText(
                    graphics,
                    "Redrawing Map...",
                    font,
                    ClientRectangle,
                    TextFormattingInformation.CentreCentreTextFormat,
                    color);
            }
        }
        #endregion

        #region Helpers

        private bool IsMapRedrawNeeded(MercatorProjection currentProjection, MercatorProjection availableMap)
        {
            // Any change in rotation or scale means the old bitmap cannot be reused as is.
            if (availableMap.Rotation != currentProjection.Rotation)
            {
                return true;
            }
            else if (availableMap.PixelsPerMile != currentProjection.PixelsPerMile)
            {
                return true;
            }

            // Both views are compared as world-coordinate rectangles, rounded to whole units, so
            // that tiny floating-point drift does not trigger renders.
            Rectangle availableWorldRectangle = Rectangle.Round(availableMap.GetClientBoundsInWorldCoordinates());
            Rectangle requiredWorldRectangle = Rectangle.Round(currentProjection.GetClientBoundsInWorldCoordinates());

            // The result is true when the rendered area does not fully contain the required area.
            // For example, a 10 pixel pan shifts the required rectangle past the edge of the
            // rendered one, so a redraw is needed.
            bool doesAvailableContainRequired = !availableWorldRectangle.Contains(requiredWorldRectangle);

            return doesAvailableContainRequired;
        }

        #endregion
    }
}
