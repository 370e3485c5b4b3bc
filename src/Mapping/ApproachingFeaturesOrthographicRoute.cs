/*
 * Draws a side-on profile of the route ahead, with distance along the route across and altitude
 * upward. New approaching-features results are kept only when position, altitude, vertical speed,
 * heading and speed are all valid. The whole route distance is then fitted across the graph width,
 * and an altitude window is set around the result altitude. Painting reuses a cached background
 * bitmap of sky, airspace, land, water, spot features and a range label, rebuilt only once
 * backgroundInvalid is set. The live aircraft and trajectory are drawn over it on every paint.
 * WorldToLocal and LocalToWorld link both spaces through MilesPerPixel, FeetPerPixel and
 * bottomAltitude.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Mapping
{
    internal class ApproachingFeaturesOrthographicRoute : OrthographicRouteBase
    {
        /// <summary>
        /// The gradient bitmap and the two colours it was built from are static, so all instances
        /// share one sky image; ClearGraphicsWithSky rebuilds it whenever the current renderer's
        /// sky colours differ from these.
        /// </summary>
        static Color skyColor1;
        static Color skyColor2;
        static Bitmap skyImage;

        /// <summary>
        /// Navigation changes past each monitor's threshold, and aircraft display option changes,
        /// only trigger a repaint. Renderer and rendering-quality changes also mark the background
        /// for rebuilding. New approaching-features data replaces the result set and rescales.
        /// </summary>
        public ApproachingFeaturesOrthographicRoute(ApplicationEnvironment environment)
            : base(environment.DataManager, environment.Options.InFlightWarningThresholdOptions, environment.Options.MappingOptions, environment.Options.NotamMappingOptions)
        {
            this.environment = environment;
            this.notamMappingOptions = environment.Options.NotamMappingOptions;
            this.navigationData = environment.NavigationData;
            this.navigationData.GetPositionMonitor(0.25).ValueChanged += new EventHandler(this.OnDrawingDependentItemChanged);
            this.navigationData.GetSpeedMonitor(5).ValueChanged += new EventHandler(this.OnDrawingDependentItemChanged);
            this.navigationData.GetAltitudeMonitor(10).ValueChanged += new EventHandler(this.OnDrawingDependentItemChanged);
            this.navigationData.GetVerticalSpeedMonitor(50).ValueChanged += new EventHandler(this.OnDrawingDependentItemChanged);
            environment.ApproachingFeaturesData.DataChanged += new EventHandler(this.OnPenetrationDataDataChanged);
            environment.Options.LastDisplayOptions.RenderingChanged += new EventHandler(this.OnRenderingQualityChanged);
            environment.Options.AircraftDisplayOptions.OptionsChanged += new EventHandler(this.OnDrawingDependentItemChanged);
            ChartRenderer.ChartRendererChanged += new EventHandler(this.OnChartRendererChanged);
            // The menu object lives as long as the control; ShowContextMenu clears and refills its
            // items on each call.
            this.contextMenu = new Garvelix.PelroZo.UI.MenuItem();
            // A view built in flight (after an option change) shows the results already worked out.
            this.OnPenetrationDataDataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Renderer colours are baked into the cached background, so a renderer switch has to
        /// rebuild it rather than just repaint.
        /// </summary>
        void OnChartRendererChanged(object sender, EventArgs e)
        {
            this.backgroundInvalid = true;
            this.Invalidate();
        }

        #region Airspace Rendering

        /// <summary>
        /// NOTAM areas whose radius exceeds the configured maximum are hidden here; all other
        /// airspace, and NOTAMs within the limit, fall through to the base rule.
        /// </summary>
        protected override bool ShouldDisplayAirspace(AirspaceEntity airspace)
        {
            Notam notam = airspace as Notam;
            if (notam != null)
            {
                if (notam.Radius > this.notamMappingOptions.MaximumRadius)
                {
                    return false;
                }
            }

            return base.ShouldDisplayAirspace(airspace);
        }
        #endregion

        #region Input
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focus is taken before the base handles the press, so later keyboard input goes to
            // this control.
            this.Focus();
            base.OnMouseDown(e);
        }

        protected override void ShowContextMenu(Point position)
        {
            this.contextMenu.SubItems.Clear();

            // World X includes the 1-unit lead that DrawRoute places before the results' start
            // position, so it is removed first; then the distance already flown since the results
            // were computed is removed. Example: a click at world X 11, with the aircraft 3 units
            // past the results' position, gives 11 - 1 - 3 = 7 units ahead.
            double clickedAt = this.LocalToWorld(position).X - 1;

            if (this.environment.NavigationData.Position != EarthPosition.Unknown
                && this.Results != null
                && ((InFlightParameters)this.Results.Parameters).Position != EarthPosition.Unknown)
            {
                // Calculate distance from own position to current parameters and recalculate clicked position:
                clickedAt -= GreatCircle.CalculateDistance(this.environment.NavigationData.Position, ((InFlightParameters)this.Results.Parameters).Position);
            }

            // Clicks at or behind the aircraft get no distance line. Speed is taken as distance
            // units per hour, so 7 units at 140 gives 0.05 h, shown as 3 minutes; with zero speed
            // only the distance appears. The item is disabled so it acts as a label.
            if (clickedAt > 0)
            {
                string dist = FormattingOptions.Default.FormatDistance(clickedAt);
                if (this.environment.NavigationData.Speed > 0)
                {
                    TimeSpan time = TimeSpan.FromHours(clickedAt / this.environment.NavigationData.Speed);
                    dist += ", " + FormattingOptions.Default.FormatTimeSpan(time);
                }

                Garvelix.PelroZo.UI.MenuItem distanceItem = new Garvelix.PelroZo.UI.MenuItem();
                distanceItem.Text = dist;
                distanceItem.Enabled = false;
                this.contextMenu.SubItems.Add(distanceItem);
            }

            // Each Entity under the click gets its own inspect item and other hit objects are
            // skipped, so the menu may hold only the distance line or nothing at all.
            foreach (object o in this.GetObjectsAt(position))
            {
                Entity e = o as Entity;
                if (e != null)
                {
                    this.contextMenu.SubItems.Add(new InspectMenuItem(this.environment, e));
                }
            }

            // The menu is shown at the click point converted to screen coordinates, run by a
            // looper tied to the parent control.
            MenuLooper ml = new MenuLooper(this.Parent);
            ml.StartPresentation(
                this.contextMenu,
                this.PointToScreen(new Point(position.X, position.Y)));
        }
        #endregion

        #region Options Events
        void OnRenderingQualityChanged(object sender, EventArgs e)
        {
            this.backgroundInvalid = true;
            this.Invalidate();
        }

        /// <summary>
        /// These changes only affect what is drawn over the background on each paint, so the cached
        /// bitmap is kept.
        /// </summary>
        void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
        #endregion

        #region Environment
        /// <summary>
        /// Starts true so the first paint with results builds the background bitmap.
        /// </summary>
        bool backgroundInvalid = true;
        ApplicationEnvironment environment;
        NavigationData navigationData;
        Garvelix.PelroZo.UI.MenuItem contextMenu;
        NotamMappingOptions notamMappingOptions;
        #endregion

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            Rectangle bounds = this.ClientRectangle;
            bounds.X = bounds.X;
            bounds.Width = bounds.Width;
            bounds.Y = bounds.Y;
            bounds.Height = bounds.Height;
            // Only the height is clamped: with at least 10 pixels, 3500 / Height in
            // SetVerticalScale stays finite.
            bounds.Height = Math.Max(bounds.Height, 10);

            this.GraphBounds = bounds;
        }

        /// <summary>
        /// Airspace, terrain and labels live in the cached background, so recalculating them means
        /// flagging the bitmap for rebuild on the next paint.
        /// </summary>
        void RecalculateGeometries()
        {
            this.backgroundInvalid = true;
            this.Invalidate();
        }

        protected override void OnGraphBoundsChanged(bool widthChanged, bool heightChanged)
        {
            // The horizontal scale is recomputed on any bounds change, while the altitude window
            // is reset only when the height changed.
            base.OnGraphBoundsChanged(widthChanged, heightChanged);

            this.SetHorizontalScale();
            if (heightChanged)
            {
                this.SetVerticalScale();
            }

            this.RecalculateGeometries();
        }

        /// <summary>
        /// Spreads the whole result route across the graph width, or 10 units when there are no
        /// results. Example: TotalDistance 50 over 500 pixels gives 0.1 units per pixel, so the
        /// right edge reads 50.
        /// </summary>
        void SetHorizontalScale()
        {
            float parameterRange = 10;
            if (this.Results != null)
            {
                parameterRange = (float)this.Results.Parameters.TotalDistance;
            }

            // X Axis >>
            // Calculate scaling required to fit parameters in horizontally:
            this.MilesPerPixel = parameterRange / this.GraphBounds.Width;
        }

        /// <summary>
        /// The vertical scale shows at least 3500 feet, but never finer than 32 feet per pixel,
        /// which wins once the graph is taller than about 109 pixels (3500 / 32). The bottom edge
        /// sits 2500 feet below the result altitude, or 1000 feet when climbing faster than 200; a
        /// NaN vertical speed keeps 2500. Example: 400 pixels high and level at 6000 gives bottom
        /// 3500, putting the aircraft about 78 pixels up. Below that range, e.g. 1800 feet or a NaN
        /// altitude read as 0, the bottom is fixed at -50 so sea level stays inside.
        /// </summary>
        float bottomAltitude;
        void SetVerticalScale()
        {
            float currentAltitude = this.Parameters.Altitude;
            if (float.IsNaN(currentAltitude))
            {
                currentAltitude = 0;
            }

            float aboveCurrentRange = 2500;
            if (this.Parameters.VerticalSpeed > 200)
            {
                aboveCurrentRange = 1000;
            }

            this.FeetPerPixel = Math.Max(3500F / this.GraphBounds.Height, 32);

            if (currentAltitude < aboveCurrentRange)
            {
                this.bottomAltitude = -50;
            }
            else
            {
                this.bottomAltitude = currentAltitude - aboveCurrentRange;
            }

            this.RecalculateGeometries();
        }

        /// <summary>
        /// An invalid parameter set clears Results, so Render shows the no-data flag. Valid data
        /// resets both scales, even without a size change, before the background is flagged for
        /// rebuild.
        /// </summary>
        void OnPenetrationDataDataChanged(object sender, EventArgs e)
        {
            InFlightParameters parameters = (InFlightParameters)this.environment.ApproachingFeaturesData.Results.Parameters;

            bool isValidData =
                !float.IsNaN(parameters.Altitude) &&
                !float.IsNaN(parameters.VerticalSpeed) &&
                !float.IsNaN(parameters.Heading) &&
                !float.IsNaN(parameters.Speed) &&
                parameters.Position != EarthPosition.Unknown;

            if (isValidData)
            {
                this.Results = this.environment.ApproachingFeaturesData.Results;
                this.SetHorizontalScale();
                this.SetVerticalScale();
                this.RecalculateGeometries();
            }
            else
            {
                this.Results = null;
            }
        }

        protected override void Paint(DrawingContext context)
        {
            this.Render(context);
        }

        #region Individual Drawing

        #region Main Region
        /// <summary>
        /// The background is rebuilt only when flagged, while the aircraft is drawn on every paint
        /// over a copy of it; with empty bounds or no results, the sky and the no-data flag replace
        /// both.
        /// </summary>
        void Render(DrawingContext context)
        {
            if (this.GraphBounds != Rectangle.Empty && this.Results != null)
            {
                if (this.backgroundInvalid)
                {
                    this.CreateBackground();
                    this.backgroundInvalid = false;
                }

                context.Graphics.DrawImage(this.background, 0, 0);

                // Draw aircraft:
                this.DrawRoute(context);
            }
            else
            {
                this.ClearGraphicsWithSky(context.Graphics);
                InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, this.ClientRectangle);
            }
        }

        Bitmap background;
        /// <summary>
        /// The bitmap is reused while its size matches the client area and replaced after a resize.
        /// Inspection objects are reset before the layers are redrawn. Drawing is clipped to
        /// GraphBounds and widened back to the client area afterwards, and each layer paints over
        /// the ones before it.
        /// </summary>
        void CreateBackground()
        {
            if (this.background != null)
            {
                if (this.background.Size != this.ClientRectangle.Size)
                {
                    this.background.Dispose();
                    this.background = null;
                }
            }

            if (this.background == null)
            {
                this.background = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, PixelFormat.Format24bppRgb);
            }

            this.ResetInspectionObjects();

            using (Graphics g = Graphics.FromImage(this.background))
            {
                // Clear with sky:
                this.ClearGraphicsWithSky(g);

                // Draw Route:
                using (OrthographicRouteRenderingContext context = new OrthographicRouteRenderingContext(g, this.background, false))
                {
                    // Set our clipping:
                    g.Clip = new Region(this.GraphBounds);

                    // Get drawing tools:
                    using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
                    {
                        this.DrawUnderlays(context);
                        this.DrawAirspace(context);
                        this.DrawLand(g, this.GraphBounds);

                        // Draw water in:
                        float waterTop = this.WorldToLocal(0, 0).Y;
                        if (waterTop < this.GraphBounds.Bottom)
                        {
                            using (Brush br = new SolidBrush(Color.Blue))
                            {
                                g.FillRectangle(br, this.GraphBounds.Left, waterTop, this.GraphBounds.Right, this.GraphBounds.Bottom - waterTop);
                            }
                        }

                        this.DrawSpotEntities(context, this.GraphBounds);

                        // Draw distance in at top right corner:
                        double maximumdistance = this.LocalToWorld(new PointF(this.GraphBounds.Right, 0)).X;

                        string distance = this.environment.Options.FormattingOptions.FormatDistance(maximumdistance);
                        Size textsize = IndependentText.MeasureText(g, distance, font, TextFormattingInformation.LeftCentreTextFormat);
                        IndependentText.DrawText(g, distance, font,
                            new Rectangle(this.GraphBounds.Right - textsize.Width, this.GraphBounds.Top, textsize.Width, textsize.Height),
                            TextFormattingInformation.LeftCentreTextFormat, ChartRenderer.Current.TextAnnotationColor);
                    }

                    g.Clip = new Region(this.ClientRectangle);
                }
            }
        }

        void DrawUnderlays(OrthographicRouteRenderingContext context)
        {
        }
        #endregion

        #region Sky
        void ClearGraphicsWithSky(Graphics graphics)
        {
            // The gradient is built once at 50 pixels and stretched over the whole client area, so
            // only a colour change costs a new bitmap; the old one is disposed first.
            if (skyColor1 != ChartRenderer.Current.VirtualRadarSkyColor1
                || skyColor2 != ChartRenderer.Current.VirtualRadarSkyColor2)
            {
                if (skyImage != null)
                {
                    skyImage.Dispose();
                }

                skyImage = ColorUtility.CreateLinearGradientBitmap(50, false,
                    ChartRenderer.Current.VirtualRadarSkyColor1,
                    ChartRenderer.Current.VirtualRadarSkyColor2);
                skyColor1 = ChartRenderer.Current.VirtualRadarSkyColor1;
                skyColor2 = ChartRenderer.Current.VirtualRadarSkyColor2;
            }

            graphics.DrawImage(
                skyImage,
                this.ClientRectangle,
                new Rectangle(0, 0, skyImage.Width, skyImage.Height),
                GraphicsUnit.Pixel);
        }
        #endregion

        protected override void DrawText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color)
        {
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, color);
        }

        protected override Size MeasureText(Graphics graphics, string text, Font font)
        {
            // MeasureString returns fractional sizes, and Ceiling rounds them up so text never
            // gets a box narrower than it needs.
            return graphics.MeasureString(text, font).Ceiling();
        }

        /// <summary>
        /// Decides whether the aircraft is still on the route the results describe. The bearing
        /// from the results' position to the live position must be within 5 degrees of the results'
        /// heading, or the two positions must be within 0.01 distance units. Example: result
        /// heading 090 with bearing 093 counts as aligned, while 100 does not. A missing live value
        /// or absent results returns false, which hides the aircraft.
        /// </summary>
        bool IsCurrentRouteAlignedWithResults()
        {
            if (this.Results != null
                && this.environment.NavigationData.Position != EarthPosition.Unknown
                && !float.IsNaN(this.environment.NavigationData.Altitude)
                && !float.IsNaN(this.environment.NavigationData.VerticalSpeed)
                && !float.IsNaN(this.environment.NavigationData.Speed)
                && !float.IsNaN(this.environment.NavigationData.Heading))
            {
                double heading = Garvelix.Mapping.GreatCircle.CalculateHeading(this.Parameters.Position, this.environment.NavigationData.Position);

                return BearingUtilities.AreAnglesClose(heading, this.Parameters.Heading, 5)
                    || GreatCircle.CalculateDistance(this.Parameters.Position, this.environment.NavigationData.Position) < 0.01;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Never returns null: with no results it returns an invalid parameter set, which
        /// SetVerticalScale reads without checking Results.
        /// </summary>
        InFlightParameters Parameters
        {
            get
            {
                if (this.Results != null)
                {
                    return (InFlightParameters)this.Results.Parameters;
                }
                else
                {
                    return InFlightParameters.CreateInvalid();
                }
            }
        }

        #region Aircraft
        void DrawRoute(DrawingContext context)
        {
            // The aircraft is considered on track only if it's been traveling on a bearing that is similar to that which the result set was created for.
            // In other words, if we are flying the route, the aircraft should be on track, if not, it shouldn't.

            if (this.IsCurrentRouteAlignedWithResults())
            {
                // Distance flown since the results were taken; a NaN value stops all aircraft
                // drawing.
                double distanceAlongRoute = GreatCircle.CalculateDistance(this.Parameters.Position, this.environment.NavigationData.Position);
                if (double.IsNaN(distanceAlongRoute))
                {
                    return;
                }

                // The aircraft sits 1 distance unit to the right of the results' start, the same
                // lead ShowContextMenu subtracts.
                PointF location = this.WorldToLocal(distanceAlongRoute + 1, this.environment.NavigationData.Altitude);
                
                // Calculate angle:
                double desiredAngle = 90;
                // The nose angle comes from a point one minute ahead: Speed / 60 units along and
                // VerticalSpeed feet up. Level flight gives Atan2(-dx, 0) · -180/π = 90, and a
                // path rising as many pixels as it advances gives Atan2(-100, 100) → 45. If that
                // point is less than 10 pixels ahead, the angle stays at 90.
                if (this.environment.NavigationData.Speed > 0)
                {
                    double flightMinutesAhead = this.environment.NavigationData.Speed / 60F;
                    PointF locationInFuture = this.WorldToLocal(distanceAlongRoute + 1 + flightMinutesAhead, 
                        this.environment.NavigationData.Altitude + this.environment.NavigationData.VerticalSpeed);

                    if (locationInFuture.X >= location.X + 10)
                    {
                        desiredAngle = Math.Atan2((location.X - locationInFuture.X), (location.Y - locationInFuture.Y)) * -180 / Math.PI;
                    }
                }

                double trajectoryPointMinutesAhead = double.NaN;
                // Both modes yield a distance step: either one minute of travel at current speed,
                // or one display distance unit converted back. Points fall at 2, 5 and 10 steps,
                // so 120 units per hour gives a step of 2 and points 4, 10 and 20 units ahead.
                if (this.environment.Options.AircraftDisplayOptions.TrajectoryDisplay == TrajectoryDisplayType.TimeAhead)
                {
                    trajectoryPointMinutesAhead = this.environment.NavigationData.Speed / 60F;
                }
                else if (this.environment.Options.AircraftDisplayOptions.TrajectoryDisplay == TrajectoryDisplayType.DistanceAhead)
                {
                    trajectoryPointMinutesAhead = FormattingOptions.Default.ConvertDistanceBack(1);
                }

                // Positive speed is required because CalculatePositionAhead divides by it.
                if (!double.IsNaN(trajectoryPointMinutesAhead) && trajectoryPointMinutesAhead > 0
                    && this.environment.NavigationData.Speed > 0)
                {
                    PointF firstPointAhead = this.CalculatePositionAhead(distanceAlongRoute + 1, trajectoryPointMinutesAhead * 2);
                    PointF secondPointAhead = this.CalculatePositionAhead(distanceAlongRoute + 1, trajectoryPointMinutesAhead * 5);
                    PointF thirdPointAhead = this.CalculatePositionAhead(distanceAlongRoute + 1, trajectoryPointMinutesAhead * 10);
                    float lineWidth = ScaledRendering.MMPrecise(0.5F);

                    AircraftRendering.DrawTrajectoryPoints(context, this.environment.Options.AircraftDisplayOptions,
                        location, new[] { firstPointAhead, secondPointAhead, thirdPointAhead }, lineWidth);
                }

                AircraftRendering.DrawProfileAircraft(context,this.environment.Options.AircraftDisplayOptions, location, (float)desiredAngle);
            }
        }

        PointF CalculatePositionAhead(double baseDistance, double distanceAhead)
        {
            // Turns a distance ahead into minutes at current speed and applies VerticalSpeed for
            // that long. Example: 4 units at 120 per hour is 2 minutes, so at 500 feet per minute
            // the point is 1000 feet higher.
            double minutesAhead = (distanceAhead / this.environment.NavigationData.Speed) * 60;
            double feetOffset = this.environment.NavigationData.VerticalSpeed * minutesAhead;
            double altitude = this.environment.NavigationData.Altitude + feetOffset;

            return this.WorldToLocal(baseDistance + distanceAhead, altitude);
        }
        #endregion
        #endregion

        #region Input State / Inspection

        protected override void AddInspectionObject(Rectangle bounds, object o)
        {
            // Enforce a minimum size for areas that are too small to touch comfortably:
            const double minSize = 0.33;    // 0.33 of an inch on a larger screen, correspond approximately to smallest comfortable area on an iPhone touch screen.

            // Small hit areas are grown about their centre to at least minSize inches. Example: at
            // 96 dpi minPx is 31, so a 10 × 40 area becomes 31 × 40 with X moved left by 10 (5 -
            // 15), and the height stays 40.
            int minPx = (int)(ScaledRendering.DotsPerInch * minSize);

            int w = Math.Max(bounds.Width, minPx);
            int h = Math.Max(bounds.Height, minPx);

            bounds = new Rectangle(bounds.X + bounds.Width / 2 - w / 2, bounds.Y + bounds.Height / 2 - h / 2, w, h);

            base.AddInspectionObject(bounds, o);
        }
        #endregion

        #region Input Dialogs

        /// <summary>
        /// Menu entry named after the entity's type. Activating it splits the entity's plain
        /// description into heading and message and shows them as a dismissable message on the
        /// flight display.
        /// </summary>
        class InspectMenuItem : Garvelix.PelroZo.UI.MenuItem
        {
            ApplicationEnvironment environment;
            Entity entity;

            public InspectMenuItem(ApplicationEnvironment environment, Entity entity)
            {
                this.environment = environment;
                this.entity = entity;
                this.Text = entity.ToString(EntityInformationFormattingType.Type) + " Info";
            }

            protected override void OnActivate(EventArgs e)
            {
                string heading;
                string message;
                Garvelix.PelroZo.Mapping.InspectMenuItem.StripEntityInformation(this.entity.ToString(EntityInformationFormattingType.Plain), out heading, out message);

                this.environment.Interface.FlightDisplay.ShowDismissableMessage(heading, message);
            }
        }
        #endregion

        protected override void FillOrthographicAirspaceView(
            OrthographicRouteRenderingContext context, AirspaceEntity airspace, PointF[] bounds, bool isCircle, bool doNotFill, bool fadeEdges)
        {
            // With four points the bounds are read as a box: [0] top-left, [1].X right edge, [2].Y
            // bottom edge. Boxes wholly off the client area are skipped before filling.
            if (bounds.Length == 4)
            {
                // Ensure the bounds are actually on-screen:
                if (bounds[1].X < 0 || bounds[0].X > this.ClientRectangle.Width || bounds[2].Y < 0 || bounds[0].Y > this.ClientRectangle.Height)
                {
                    return;
                }
            }

            AirspaceRendering.FillOrthographicAirspaceView(airspace, ChartRenderer.Current, context, bounds, isCircle, doNotFill, fadeEdges);

            PelroZoLabel label = ChartRenderer.Current.CreateAirspaceLabel(airspace);
            if (label == null)
            {
                return;
            }

            // Draw a label in:
            Rectangle labelBounds = Rectangle.Empty;

            string labelText = this.GetAirspaceVerticalString(((Entity)airspace).VerticalGeometry);

            // The label goes at the top-left of the visible part of the box, inset 3 pixels per
            // side and shrunk to the measured text. It is dropped when that part is narrower than
            // 4 pixels or shorter than the text. Other shapes pass an empty rectangle to
            // DrawEntityLabel.
            if (bounds.Length == 4)
            {
                // Label should go in the centre of the rectangle we've just measured:
                // Be careful if anything goes outside the viewport:
                RectangleF bounds2 = new RectangleF(bounds[0].X, bounds[0].Y, bounds[1].X - bounds[0].X, bounds[2].Y - bounds[0].Y);
                Rectangle bounds3 = Rectangle.Intersect(Rectangle.Round(bounds2), this.GraphBounds);
                if (bounds3.IsEmpty)
                {
                    // We don't really need to do anything here; if it's not in bounds, we just don't need to draw it.
                    return;
                }

                labelBounds = bounds3;
                labelBounds.Inflate(-3, 0);
                
                Size size = IndependentText.MeasureText(context.Graphics, labelText, context.Fonts.SmallFont,
                    labelBounds.Width, context.TopLeftTextFormat);

                if (labelBounds.Width < 4 || labelBounds.Height < size.Height)
                {
                    return;
                }

                labelBounds.Width = size.Width;
                labelBounds.Height = size.Height;
            }

            this.DrawEntityLabel(context, labelText, context.Fonts.SmallFont, labelBounds, context.TopLeftTextFormat,
                label.ForeColor, label.ShadowColor, true);
        }

        string GetAirspaceVerticalString(VerticalGeometry verticalGeometry)
        {
            // Airspace based at the surface or sea level shows only its top, e.g. "Unlimited";
            // otherwise bottom and top are joined as "bottom - top".
            if (verticalGeometry.Bottom == VerticalPosition.SeaLevel || verticalGeometry.Bottom == VerticalPosition.Surface)
            {
                return this.GetAirspaceTopsString(verticalGeometry);
            }
            else
            {
                return this.GetAirspaceBottomString(verticalGeometry) + " - " + this.GetAirspaceTopsString(verticalGeometry);
            }
        }

        string GetAirspaceBottomString(VerticalGeometry verticalGeometry)
        {
            if (verticalGeometry.Bottom == VerticalPosition.SeaLevel)
            {
                return "Sea Level";
            }
            else if (verticalGeometry.Bottom == VerticalPosition.Surface)
            {
                return "Surface";
            }
            else
            {
                return verticalGeometry.Bottom.ToPlainString();
            }
        }

        string GetAirspaceTopsString(VerticalGeometry verticalGeometry)
        {
            if (verticalGeometry.Top == VerticalPosition.Unlimited)
            {
                return "Unlimited";
            }
            else
            {
                return verticalGeometry.Top.ToPlainString();
            }
        }

        #region Scaling / Conversion
        public override PointF WorldToLocal(double distance, double altitude)
        {
            // Altitude is measured upward from GraphBounds.Bottom, starting at bottomAltitude, and
            // distance rightward from GraphBounds.Left. Example: with bottom 3500 at 32 ft/px,
            // 6000 feet is 78.125 pixels above the bottom; distance 10 at 0.1 units per pixel is
            // 100 pixels right of the left edge.
            float y = ((float)altitude - this.bottomAltitude) / this.FeetPerPixel;
            float x;

            y = this.GraphBounds.Bottom - y;
            x = this.GraphBounds.Left + ((float)distance / this.MilesPerPixel);

            return new PointF(x, y);
        }

        /// <summary>
        /// Converts a local, on-screen coordinate to a distance and altitude in the world.
        /// </summary>
        public PointF LocalToWorld(PointF point)
        {
            // Undoes WorldToLocal step by step, so a round trip returns the input within float
            // precision; X holds distance and Y holds altitude.
            point.X = point.X - this.GraphBounds.Left;
            point.X = point.X * this.MilesPerPixel;

            point.Y = this.GraphBounds.Bottom - point.Y;
            point.Y = point.Y * this.FeetPerPixel;
            point.Y = point.Y + this.bottomAltitude;

            return point;
        }
        #endregion
    }
}
