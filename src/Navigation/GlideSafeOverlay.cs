namespace Garvelix.PelroZo.Navigation
{
    using System;
    using System.Drawing;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;

    /// <summary>
    /// While flying, draws a dashed outline of the reachable glide area around the aircraft. The
    /// outline is cached as pixel offsets relative to the aircraft.
    /// </summary>
    internal class GlideSafeOverlay : MapOverlay
    {
        /// <summary>
        ///   The glide safe object.
        /// </summary>
        private GlideSafe glideSafe;
        
        /// <summary>
        ///   Global position data.
        /// </summary>
        private NavigationData navigationData;

        /// <summary>
        ///   Global situation data.
        /// </summary>
        private SituationService situationService;

        /// <summary>
        ///   The glide safety projection, in local platform pixels relative to aircraft position.
        /// </summary>
        private PointF[] glideProjection;


        /// <summary>
        ///   Initializes a new instance of the GlideSafeOverlay class.
        /// </summary>
        /// <param name="glideSafe">
        ///   Glide safety data.
        /// </param>
        /// <param name="navigationData">
        ///   Global position data.
        /// </param>
        /// <param name="situationService">
        ///   Global situation data.
        /// </param>
        public GlideSafeOverlay(GlideSafe glideSafe, NavigationData navigationData, SituationService situationService)
        {
            this.glideSafe = glideSafe;
            this.navigationData = navigationData;
            this.situationService = situationService;

            glideSafe.GlideProjectionChanged += OnGlideProjectionChanged;
            // The position monitor is looked up again with the same 0.2 argument on dispose. The
            // unsubscribe only takes effect if that returns the same monitor.
            navigationData.GetPositionMonitor(0.2).ValueChanged += OnDependentItemChanged;
            situationService.IsFlyingChanged += OnDependentItemChanged;

            Layer = 32;
            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
        }


        /// <summary>
        ///   Releases the resources held by the object. Must only be called once, at the end of the lifetime of
        ///   the object.
        /// </summary>
        public override void Dispose()
        {
            glideSafe.GlideProjectionChanged -= OnGlideProjectionChanged;
            navigationData.GetPositionMonitor(0.2).ValueChanged -= OnDependentItemChanged;
            situationService.IsFlyingChanged -= OnDependentItemChanged;

            base.Dispose();
        }


        /// <summary>
        ///   Called when the overlay has been added to a map.
        /// </summary>
        protected internal override void OnAddedToMap()
        {
            base.OnAddedToMap();

            // Zoom and rotation change the pixel offsets, so they drop the cache. Plain position
            // changes only redraw and reuse the offsets.
            Map.Projection.ScaleChanged += OnGlideProjectionChanged;
            Map.Projection.RotationChanged += OnGlideProjectionChanged;
        }


        /// <summary>
        ///   Called when the overlay has been removed from its associated map.
        /// </summary>
        protected internal override void OnRemovedFromMap()
        {
            Map.Projection.ScaleChanged -= OnGlideProjectionChanged;
            Map.Projection.RotationChanged -= OnGlideProjectionChanged;

            base.OnRemovedFromMap();
        }


        /// <summary>
        ///   An event handler for changes in the glide safety projection.
        /// </summary>
        /// <param name="sender">
        ///   Standard event handler parameter.
        /// </param>
        /// <param name="e">
        ///   Standard event handler parameter.
        /// </param>
        private void OnGlideProjectionChanged(object sender, EventArgs e)
        {
            // Setting this to null forces a recalculation of the offsets on the next draw.
            glideProjection = null;
            RequestRedraw();
        }


        /// <summary>
        ///   An event handler for changes in items that the rendering of this value depends upon.
        /// </summary>
        /// <param name="sender">
        ///   Standard event handler parameter.
        /// </param>
        /// <param name="e">
        ///   Standard event handler parameter.
        /// </param>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            RequestRedraw();
        }


        /// <summary>
        ///   Draws the overlay.
        /// </summary>
        /// <param name="context">
        ///   The drawing context.
        /// </param>
        /// <param name="projection">
        ///   The current visible map projection.
        /// </param>
        /// <param name="mapFonts">
        ///   The font collection.
        /// </param>
        /// <param name="printing">
        ///   Whether the map is being drawn for printing.
        /// </param>
        protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
        {
            // Show for flights only, and not for silly scales.
            if (situationService.IsFlying && projection.Scale <= 1500000)
            {
                this.DrawGlideProjection(context, projection);
            }
        }


        /// <summary>
        ///   Draws the glide projection.
        /// </summary>
        /// <param name="graphics">
        ///   The drawing context.
        /// </param>
        /// <param name="projection">
        ///   The current map projection.
        ///   </param>
        private void DrawGlideProjection(DrawingContext graphics, MercatorProjection projection)
        {
            // Calculate the pixel positions of the projection.
            if (glideProjection == null && glideSafe.GlideProjection != null && navigationData.Position != EarthPosition.Unknown)
            {
                // Offsets are stored relative to the aircraft. A small position change then only
                // translates the outline, and the great-circle work is done only after a
                // projection, zoom or rotation change.
                PointF airPos = WorldToLocalPlatform(projection, navigationData.Position);
                this.glideProjection = new PointF[glideSafe.GlideProjection.Length];
                for (int i = 0; i < this.glideProjection.Length; i++)
                {
                    // Each projection entry is a distance and eventual bearing from the aircraft.
                    // It is projected with great-circle maths from the position current at the
                    // time of calculation.
                    PointF point = WorldToLocalPlatform(projection, GreatCircle.CalculatePosition(navigationData.Position, glideSafe.GlideProjection[i].EventualBearing, glideSafe.GlideProjection[i].Distance));
                    this.glideProjection[i] = new PointF(point.X - airPos.X, point.Y - airPos.Y);
                }
            }

            if (this.glideProjection != null && navigationData.Position != EarthPosition.Unknown)
            {
                // The aircraft's current pixel position is recomputed on every draw, so the cached
                // outline follows the aircraft.
                PointF aircraftPos = WorldToLocalPlatform(projection, navigationData.Position);
                PointF[] realPoints = new PointF[this.glideProjection.Length];

                for (int i = 0; i < realPoints.Length; i++)
                {
                    realPoints[i] = new PointF(aircraftPos.X + this.glideProjection[i].X, aircraftPos.Y + this.glideProjection[i].Y);
                }

                PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb(0, 255, 255), ScaledRendering.MM(1))
                {
                    DashStyle = PelroZoDashStyle.Dash,
                    OutlineColor = ColorUtility.Black
                };

                graphics.DrawPolygon(realPoints, null, pen);
            }
        }
    }
}
