/*
 * Draws a fading outline on the map around the geometries of the latest highlight request. The
 * overlay subscribes to the service's HighlightRequested event in its constructor. Each request
 * that has geometries replaces the current set, records the start tick and restarts a one-second
 * timer whose ticks request a redraw. Draw measures how far the fade has run through the duration
 * and lowers alpha from 255 toward 0; once the duration has passed it stops the timer and clears
 * the geometries. Dispose must be called to unsubscribe from the service and release the timer.
 */
namespace Garvelix.PelroZo.Mapping
{
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    internal class MapHighlightingOverlay : MapOverlay
    {
        private MapHighlightingService service;
        private TimeSpan duration;
        private System.Drawing.Color backgroundColor;
        private System.Drawing.Color foregroundColor;

        private IndependentTimer animationTimer;
        private int animationStartTime;
        private IEnumerable<Geometry> geometries;

        public MapHighlightingOverlay(MapHighlightingService service, TimeSpan duration, System.Drawing.Color backgroundColor, System.Drawing.Color foregroundColor)
        {
            this.service = service;
            this.duration = duration;
            this.backgroundColor = backgroundColor;
            this.foregroundColor = foregroundColor;

            Layer = 25;

            // Requesting a redraw every second makes Draw recompute the alpha even when nothing
            // else repaints the map.
            animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000.0));
            animationTimer.Tick += (sender, e) => { RequestRedraw(); };

            this.service.HighlightRequested += new EventHandler<HighlightRequestedEventArgs>(OnHighlightRequested);
        }

        public override void Dispose()
        {
            // Removal works with a fresh delegate because delegate equality compares the target
            // and the method.
            service.HighlightRequested -= new EventHandler<HighlightRequestedEventArgs>(OnHighlightRequested);
            animationTimer.Dispose();
        }

        void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
        {
            // Requests that carry only an object have null geometries and are ignored, so any
            // highlight already fading keeps running.
            if (e.HighlightGeometries != null)
            {
                this.geometries = e.HighlightGeometries;
                this.animationStartTime = Environment.TickCount;
                // Stopping before starting restarts the timer even when it is still running from
                // an earlier highlight.
                animationTimer.Stop();
                animationTimer.Start();
                RequestRedraw();
            }
        }

        protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
        {
            if (geometries != null)
            {
                // With a 2000 ms duration, 500 ms after the request percentage is 0.25 and alpha
                // below becomes (int)(255 * 0.75) = 191.
                double percentage = (Environment.TickCount - animationStartTime) / duration.TotalMilliseconds;
                // The first draw after the duration has passed ends the highlight: the timer
                // stops, the geometries are dropped and nothing is drawn in that frame.
                if (percentage >= 1.0)
                {
                    animationTimer.Stop();
                    geometries = null;
                    return;
                }
                int alpha = (int)(255.0 * (1 - percentage));

                foreach (Geometry geometry in geometries)
                {
                    // Both pen colours take the same alpha, so they fade together.
                    System.Drawing.Color transparentForeground = ColorUtility.FromArgb(alpha, backgroundColor);
                    System.Drawing.Color transparentBackground = ColorUtility.FromArgb(alpha, foregroundColor);

                    TwoDimensionalGeometry twoDimensionalGeometry = geometry as TwoDimensionalGeometry;
                    PolylineGeometry polylineGeometry = geometry as PolylineGeometry;
                    PositionGeometry positionGeometry = geometry as PositionGeometry;
                    // The outline is never wider than 1 mm, and it is thinner when WholeMile is
                    // smaller than that.
                    float pixelSize = Math.Min(projection.WholeMile, ScaledRendering.MM(1));
                    // Polylines are checked first, so a geometry that matches more than one type
                    // is drawn as a polyline; a geometry that matches none, including null, is
                    // skipped.
                    if (polylineGeometry != null)
                    {
                        PointF[] points = MapDrawingUtilities.ProjectPositions(projection, polylineGeometry.Points);
                        PelroZoPen pen = new PelroZoPen(transparentForeground, pixelSize, transparentBackground);
                        // Clipper buffers the line by 2.5 mm with round joins, and each resulting
                        // polygon is drawn around the line rather than on top of it.
                        var intPolygons = ClipperBridge.BufferPolyline(ClipperBridge.PointsToIntPoints(points), ScaledRendering.MM(2.5f), ClipperLib.JoinType.jtRound);
                        foreach (var intPolygon in intPolygons)
                        {
                            points = ClipperBridge.IntPointsToPoints(intPolygon);
                            context.DrawPolygon(points, null, pen);
                        }
                    }
                    else if (twoDimensionalGeometry != null)
                    {
                        PelroZoPen pen = new PelroZoPen(transparentForeground, pixelSize, transparentBackground);
                        MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, twoDimensionalGeometry, null, pen);
                    }
                    else if (positionGeometry != null)
                    {
                        // A position gets a circle 16 mm across with a half-alpha white fill, and
                        // a crosshair 6.4 mm across (8 mm times 0.4, on each side).
                        PointF point = WorldToLocalPlatform(projection, positionGeometry.Position);
                        float halfSize = ScaledRendering.MM(8);
                        RectangleF rectangle = new RectangleF(point.X - halfSize, point.Y - halfSize, halfSize * 2, halfSize * 2);
                        PelroZoPen pen = new PelroZoPen(transparentForeground, ScaledRendering.MM(0.5f), transparentBackground);
                        context.DrawEllipse(rectangle, new PelroZoSolidBrush(ColorUtility.FromArgb((int)(alpha * 0.5f), ColorUtility.White)), pen);
                        halfSize *= 0.4f;
                        pen = new PelroZoPen(transparentBackground, 1);
                        context.DrawLine(pen, new PointF(point.X - halfSize, point.Y), new PointF(point.X + halfSize, point.Y));
                        context.DrawLine(pen, new PointF(point.X, point.Y - halfSize), new PointF(point.X, point.Y + halfSize));
                    }
                }
            }
        }
    }
}
