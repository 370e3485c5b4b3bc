/*
 * Shows how far the heading is off the great-circle bearing to the current course's finish. It
 * draws a left or right arrow with the difference in steps of 5, an up arrow when on course, or a
 * no-data flag. Position, heading, course and option changes all lead to CalculateFields, which
 * stores the reading and repaints only when it changes. DrawBackground computes drawingBounds, a
 * box sized for four data-font digits at the bottom centre. DrawForeground draws inside that box,
 * so the background pass must run first.
 */
using System;
using System.Drawing;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments {

    class CourseCorrectionIndicator
        : InstrumentBase {
               
        private CourseGuard courseGuard;
        private NavigationData navigationData;
        private InstrumentOptions options;

        /// <summary>
        /// NaN means no reading, and DrawForeground then shows the no-data flag.
        /// </summary>
        private float reading = float.NaN;
        /// <summary>
        /// Written by DrawBackground and read by DrawForeground. It stays empty until the first
        /// background pass.
        /// </summary>
        private RectangleF drawingBounds;

        public CourseCorrectionIndicator(CourseGuard courseGuard, NavigationData navigationData, InstrumentOptions options) {
            this.courseGuard = courseGuard;
            this.navigationData = navigationData;
            this.options = options;

            navigationData.GetPositionMonitor(0.25).ValueChanged += OnDependentItemChanged;
            navigationData.GetHeadingMonitor(1f/0.5f).ValueChanged += OnDependentItemChanged;
            courseGuard.CourseChanged += OnDependentItemChanged;
            options.OptionsChanged += OnDependentItemChanged;

            CalculateFields();
        }

        public override void Dispose() {
            navigationData.GetPositionMonitor(0.25).ValueChanged -= OnDependentItemChanged;
            navigationData.GetHeadingMonitor(1f/0.5f).ValueChanged -= OnDependentItemChanged;
            courseGuard.CourseChanged -= OnDependentItemChanged;
            options.OptionsChanged -= OnDependentItemChanged;
            base.Dispose();
        }

        protected override void DrawBackground(DrawingContext context, Rectangle bounds) {
            
            using (Font dataFont = options.CreateDataFont()) {

                Size size = context.Graphics.MeasureText(
                    "0000",
                    dataFont,
                    TextFormattingInformation.CentreCentreTextFormat);

                // The box is centred horizontally and sits on the bottom edge. For example, bounds
                // with X=0 and Width=100 and a 40x20 text size give X=30 and Y=Bottom-20.
                drawingBounds = new RectangleF {
                    X = bounds.X + ((bounds.Width) / 2 - size.Width / 2),
                    Y = bounds.Bottom - size.Height,
                    Width = size.Width,
                    Height = size.Height
                };

            }

            PelroZoBrush backgroundBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(175, ColorUtility.Black));
            context.DrawRectangle(drawingBounds, backgroundBrush, null);

            // Only the left, top and right edges are drawn, so the box is open along the bottom.
            PelroZoPen borderPen = new PelroZoPen(PelroZoColorTable.InstrumentMagentaLineColor);
            context.DrawLines(borderPen, new PointF[] {
                new PointF(drawingBounds.X, drawingBounds.Bottom), 
                new PointF(drawingBounds.X, drawingBounds.Y),
                new PointF(drawingBounds.Right, drawingBounds.Y),
                new PointF(drawingBounds.Right, drawingBounds.Bottom)
            });
        }

        protected override void DrawForeground(DrawingContext context, Rectangle bounds) {
            if (float.IsNaN(reading)) {
                InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, Rectangle.Round(drawingBounds));
            }
            else if (reading == 0) {
                SizeF arrowSize = new SizeF(drawingBounds.Width * 0.3f, drawingBounds.Height * 0.6f);

                RectangleF arrowRectangle = new RectangleF(
                    (float)Math.Round(drawingBounds.X + drawingBounds.Width / 2 - arrowSize.Width / 2),
                    (float)Math.Round(drawingBounds.Y + drawingBounds.Height / 2 - arrowSize.Height / 2),
                    arrowSize.Width,
                    arrowSize.Height);

                InstrumentDrawingUtilities.DrawUpArrow(context.Graphics, arrowRectangle);
            }
            else {
                using (Font dataFont = options.CreateDataFont()) {
                    // Values of 95 or more are clamped to 95, and the number is then omitted so
                    // only the arrow shows. For example, -130 becomes 95 and draws a bare right
                    // arrow, while 45 draws a left arrow followed by 45.
                    int integerReading = Math.Abs((int)Math.Round(reading));
                    integerReading = Math.Min(integerReading, 95);

                    string turnText = integerReading.ToString(CultureInfo.InvariantCulture);

                    Size turnSize = context.Graphics.MeasureText(
                            turnText,
                            dataFont,
                            TextFormattingInformation.CentreCentreTextFormat);

                    // The arrow is 80% of the box height and 70% as wide as it is tall, with a gap
                    // of 10% of the box height. A 20-pixel box gives a 16 by 11.2 arrow and a
                    // 2-pixel gap. The arrow, gap and text are centred together as one group.
                    SizeF arrowSize = new SizeF {
                        Height = drawingBounds.Height * 0.8f
                    };
                    arrowSize.Width = arrowSize.Height * 0.7f;

                    float spacerWidth = drawingBounds.Height * 0.10f;

                    float arrowXPosition = (float)Math.Round(drawingBounds.X + drawingBounds.Width / 2 - (arrowSize.Width + spacerWidth + turnSize.Width) / 2);

                    RectangleF arrowRectangle = new RectangleF(
                        arrowXPosition,
                        (float)Math.Round(drawingBounds.Y + drawingBounds.Height / 2 - arrowSize.Height / 2),
                        arrowSize.Width,
                        arrowSize.Height);

                    // A positive difference draws the left arrow and a negative one the right
                    // arrow.
                    if (reading > 0) {
                        InstrumentDrawingUtilities.DrawLeftArrow(context.Graphics, arrowRectangle);
                    }
                    else {
                        InstrumentDrawingUtilities.DrawRightArrow(context.Graphics, arrowRectangle);
                    }

                    if (integerReading != 95) {
                        arrowXPosition = arrowXPosition + arrowSize.Width + spacerWidth;

                        context.Graphics.DrawText(
                            turnText,
                            dataFont,
                            Rectangle.Round(new RectangleF(
                                arrowXPosition,
                                drawingBounds.Y,
                                turnSize.Width,
                                drawingBounds.Height)),
                            TextFormattingInformation.CentreCentreTextFormat,
                            ColorUtility.White,
                            ColorUtility.Black);
                    }
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e) {
            CalculateFields();
        }

        private void CalculateFields() {
            
            float newReading = float.NaN;

            // The reading stays NaN when there is no course, no known position or no heading.
            if (courseGuard.Course != null && navigationData.Position != EarthPosition.Unknown && !float.IsNaN(navigationData.Heading)) {
                float courseBearing = (float)GreatCircle.CalculateHeading(navigationData.Position, courseGuard.Course.Finish.Position);
                newReading = (float)BearingUtilities.GetDifference(courseBearing, navigationData.Heading);
                // The int cast truncates toward zero, so 13.7 gives 10, -13.7 gives -10, and
                // anything strictly between -5 and 5 gives 0.
                newReading = (int)(newReading / 5) * 5; // truncate to a multiple of 5
            }

            // The reading is stored and a repaint requested only when AreNumbersDifferent, with a
            // tolerance of 1, reports a change.
            if (AreNumbersDifferent(newReading, reading, 1)) {

                this.reading = newReading;
                RequestRedraw();

            }

        }
        
        /// <summary>
        /// Sized for four data-font digits, but never smaller than HitTestSize wide or three
        /// quarters of HitTestSize high.
        /// </summary>
        public override Size GetRequiredSize(Graphics graphics) {
            using (Font dataFont = options.CreateDataFont()) {

                Size size = graphics.MeasureText(
                    "0000", 
                    dataFont, 
                    TextFormattingInformation.CentreCentreTextFormat);

                size.Width = Math.Max(size.Width, (int)ScaledRendering.HitTestSize);
                size.Height = Math.Max(size.Height, (int)(ScaledRendering.HitTestSize*0.75));

                return size;

            }
        }
    }
}
