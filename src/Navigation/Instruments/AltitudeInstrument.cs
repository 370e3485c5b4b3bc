/*
 * Displays either the altitude or the height above the terrain under the current position, with
 * the reading rounded to the nearest 10 after unit conversion. A corner marker is coloured by
 * vertical accuracy. NavigationData monitor events either call SetText, which rebuilds the heading
 * and reading texts together, or just repaint. A click toggles between the two modes, unless the
 * GPS needs correction; then it opens the calibration UI and the background turns dark red.
 * Dispose removes the three handlers that the constructor adds.
 */
using System;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments {

    class AltitudeInstrument
        : SimpleInstrumentBase {

        private const string AltitudeText = "ALT";
        private const string HeightText = "HGT";

        private NavigationData navigationData;
        private GpsServices gpsServices;
        private TerrainElevationProvider terrainData;
        private InstrumentOptions options;

        private AltitudeInstrumentDisplayMode displayMode;

        public AltitudeInstrument(
            NavigationData navigationData, 
            GpsServices gpsServices, 
            TerrainElevationProvider terrainData,
            InstrumentOptions options) 
            : base(options, AltitudeText, "9,999") {

                this.navigationData = navigationData;
                this.gpsServices = gpsServices;
                this.terrainData = terrainData;
                this.options = options;

                // Altitude changes rebuild the text. Vertical accuracy changes only repaint,
                // because accuracy affects just the marker colour. Position changes matter only in
                // Height mode.
                navigationData.GetAltitudeMonitor(5.0f).ValueChanged += OnDependentItemChanged;
                navigationData.GetVerticalAccuracyMonitor(5.0f).ValueChanged += OnVerticalAccuracyChanged;
                navigationData.GetPositionMonitor(0.1).ValueChanged += OnPositionChanged;

                SetText();
        }

        public override void Dispose() {
            // Passes the same monitor arguments as the constructor so that each removal mirrors
            // its subscription.
            navigationData.GetAltitudeMonitor(5.0f).ValueChanged -= OnDependentItemChanged;
            navigationData.GetVerticalAccuracyMonitor(5.0f).ValueChanged -= OnVerticalAccuracyChanged;
            navigationData.GetPositionMonitor(0.1).ValueChanged -= OnPositionChanged;
            base.Dispose();
        }

        private void OnPositionChanged(object sender, EventArgs e) {
            // An altitude reading does not depend on position, so moves are ignored in Altitude
            // mode.
            if (this.DisplayMode == AltitudeInstrumentDisplayMode.Height) {
                SetText();
            }
        }

        public AltitudeInstrumentDisplayMode DisplayMode {
            get { return displayMode; }
            set {
                if (value != displayMode) {
                    displayMode = value;
                    SetText();
                }
            }
        }

        private void OnVerticalAccuracyChanged(object sender, EventArgs e) {
            RequestRedraw();
        }

        protected internal override void NotifyClick() {
            // While the GPS needs correction, a click opens the calibration UI and leaves the mode
            // unchanged. Otherwise it flips Altitude to Height and back.
            if (gpsServices.NeedsCorrection) {
                gpsServices.ShowCalibrationUI();
            }
            else {
                DisplayMode = (DisplayMode == AltitudeInstrumentDisplayMode.Altitude) 
                    ? AltitudeInstrumentDisplayMode.Height
                    : AltitudeInstrumentDisplayMode.Altitude;
            }
        }

        protected override void DrawBackground(DrawingContext context, Rectangle bounds) {
            base.DrawBackground(context, bounds);

            // The warning background appears only once an altitude is known. The border is one
            // pixel short in width and height because GDI+ outlines cover width+1 by height+1
            // pixels; this keeps it inside bounds.
            if (!float.IsNaN(navigationData.Altitude) && gpsServices.NeedsCorrection) {
                context.Graphics.Clear(Color.DarkRed);
                using (var redPen = new Pen(Color.White)) {
                    context.Graphics.DrawRectangle(redPen, bounds.X, bounds.Y, bounds.Width-1, bounds.Height-1);
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e) {
            SetText();
        }

        private void SetText() {

            this.HeadingText = (DisplayMode == AltitudeInstrumentDisplayMode.Altitude)
                ? AltitudeText
                : HeightText;

            // The reading stays empty when altitude is NaN, when Height mode has no known
            // position, or when the terrain elevation lookup returns NaN.
            string readingText = string.Empty;

            if (!float.IsNaN(navigationData.Altitude)) {

                float reading = float.NaN;

                if (this.DisplayMode == AltitudeInstrumentDisplayMode.Height && navigationData.Position != EarthPosition.Unknown) {

                    // Height is altitude minus the terrain elevation in feet, for example 3,500 -
                    // 1,200 = 2,300. It goes negative if the altitude is below the terrain.
                    double elevation = terrainData.GetPreciseElevationFeet(navigationData.Position);

                    if (!double.IsNaN(elevation)) {
                        reading = navigationData.Altitude - (float)elevation;

                    }
                }
                else if (this.DisplayMode == AltitudeInstrumentDisplayMode.Altitude) {
                    reading = navigationData.Altitude;
                }

                if (!float.IsNaN(reading)) {

                    // Conversion happens before rounding, so the rounding applies to the converted
                    // value. Math.Round rounds halves to even: 1,234 gives 1,230, 1,235 gives
                    // 1,240 and 1,225 gives 1,220. The n0 format adds the culture's group
                    // separators.
                    reading = (float)FormattingOptions.Default.ConvertVerticalDistance(reading);

                    reading = (float)Math.Round(reading / 10.0f) * 10; // round to nearest 10

                    readingText = (reading).ToString("n0");
                }
            }

            this.ReadingText = readingText;
        }

        protected override void DrawForeground(DrawingContext context, Rectangle bounds) {
            base.DrawForeground(context, bounds);

            // The marker is a right triangle in the top-left corner with legs a quarter of the
            // height. A 40-pixel-high instrument gives the points (X+1,Y+1), (X+10,Y+1) and
            // (X+1,Y+10).
            float sideA = bounds.Height * 0.25f;

            DrawAccuracyMarker(context.Graphics,
                new PointF[] {
                    new PointF(bounds.X+1, bounds.Y+1),
                    new PointF(bounds.X + sideA, bounds.Y + 1),
                    new PointF(bounds.X + 1, bounds.Y + sideA)
                }
            );
        }

        private void DrawAccuracyMarker(Graphics graphics, PointF[] polygon) {
            if (!float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.VerticalAccuracyFeet)) {
                Color color = GetVerticalAccuracyColor(navigationData.VerticalAccuracyFeet);                

                using (Brush ragb = new SolidBrush(color)) {
                    graphics.FillPolygon(ragb, polygon);
                }
            }
        }

        /// <summary>
        /// Maps accuracy in feet to five colours using inclusive upper limits of 50, 100, 150 and
        /// 250. For example, 120 falls in the third band and gets Yellow. Anything above 250 gets
        /// Red, and so does NaN, because every comparison fails.
        /// </summary>
        public static Color GetVerticalAccuracyColor(float verticalAccuracyFeet) {
            if (verticalAccuracyFeet <= 50) {
                return ColorUtility.FromArgb(0x1e, 0x90, 0xff);
            }
            else if (verticalAccuracyFeet <= 100) {
                return ColorUtility.Lime;
            }
            else if (verticalAccuracyFeet <= 150) {
                return ColorUtility.Yellow;
            }
            else if (verticalAccuracyFeet <= 250) {
                return ColorUtility.FromArgb(0xff, 0xa5, 0x00);
            }
            else {
                return ColorUtility.Red;
            }
        }
    }
}
