namespace Garvelix.PelroZo.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;

    /// <summary>
    /// Draws extended runway centrelines and tappable runway labels for the implicit airfield,
    /// highlighting the selected approach runway. The label polygons from the last Draw are kept so
    /// taps can be mapped back to runway ends.
    /// </summary>
    internal class ApproachServicesOverlay : MapOverlay
    {
        /// <summary>
        ///   The approach services that this overlay displays.
        /// </summary>
        private ApproachServices approachServices;

        /// <summary>
        ///   A list of points and associated runways with runway labels.
        /// </summary>
        private List<KeyValuePair<PointF[], RunwayEnd>> runwayLabels;


        /// <summary>
        ///   Initializes a new instance of the ApproachServicesOverlay class.
        /// </summary>
        /// <param name="approachServices">
        ///   The approach services that ths overlay displays.
        /// </param>
        public ApproachServicesOverlay(ApproachServices approachServices)
        {
            this.approachServices = approachServices;

            // Hidden while the map is being touched, so the label polygons used for hit testing
            // only exist between touches.
            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
            Layer = 31;

            // Each change that affects what is drawn only requests a redraw; the label polygons
            // are rebuilt inside Draw, not here.
            approachServices.ImplicitAirfieldChanged += OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged += OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged += OnDrawingDependentItemChanged;

            runwayLabels = new List<KeyValuePair<PointF[], RunwayEnd>>();
        }


        /// <summary>
        ///   Releases the resources held by the object. Must only be called once, at the end of the lifetime of
        ///   the object.
        /// </summary>
        public override void Dispose()
        {
            // These must match the subscriptions made in the constructor, or the services keep
            // this overlay alive and keep asking it to redraw after disposal.
            approachServices.ImplicitAirfieldChanged -= OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged -= OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged -= OnDrawingDependentItemChanged;

            base.Dispose();
        }


        /// <summary>
        ///   An event handler for drawing-dependent item changed events, such as the services' ImplicitAirfield, 
        ///   SelectedApproach, and Options properties.
        /// </summary>
        /// <param name="sender">
        ///   Standard event handler parameter.
        /// </param>
        /// <param name="e">
        ///   Standard event handler parameter.
        /// </param>
        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            RequestRedraw();
        }


        /// <summary>
        ///   An event raised when the user touches a runway end label.
        /// </summary>
        public event EventHandler<RunwayEventArgs> RunwayTouched;

        /// <summary>
        ///   Raises the RunwayTouched event.
        /// </summary>
        /// <param name="e">
        ///   The runway event arguments for the event.
        /// </param>
        protected virtual void OnRunwayTouched(RunwayEventArgs e)
        {
            // Reading the delegate once more between the check and the call could race with an
            // unsubscribe on another thread; the shown code reads it twice.
            if (RunwayTouched != null)
            {
                RunwayTouched(this, e);
            }
        }


        /// <summary>
        ///   Draws the overlay.
        /// </summary>
        /// <param name="context">
        ///   The drawing context.
        ///   </param>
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
            // Cleared on every draw so hit testing and label collision only ever see the labels
            // from the current frame. If nothing qualifies below, taps find no runway.
            runwayLabels.Clear();

            // Draw implicit airfield extensions.
            if (approachServices.ImplicitAirfield != null && projection.Scale >= 100000 && projection.Scale <= 1000000)
            {
                EarthClippingRegion airfieldLocationRegion = new EarthClippingRegion(approachServices.ImplicitAirfield.Position);
                // Four range points at the cardinal bearings give a box that covers the whole
                // circle of that radius around the airfield.
                foreach (int bearing in new int[] { 0, 90, 180, 270 })
                {
                    airfieldLocationRegion.AddRangePoint(GreatCircle.CalculatePosition(
                        approachServices.ImplicitAirfield.Position, 
                        bearing, 
                        approachServices.Options.ApproachToolsDistance));
                }

                if (projection.ClippingRegion.IntersectsWith(airfieldLocationRegion))
                {
                    DrawExtendedCentrelines(context, projection, approachServices.ImplicitAirfield);
                }
            }

            // Draw selected approach extensions.
            if (approachServices.SelectedApproach != null && projection.Scale >= 25000 && projection.Scale <= 500000)
            {
                // To save processing, only process if within ~5nm.
                EarthClippingRegion approachLocationRegion = new EarthClippingRegion(approachServices.SelectedApproach.Airfield.Position);
                // Runway length is in metres and 1852 converts it to nautical miles. For example,
                // a 1200 m runway gives 1200 / 1852 * 3 ≈ 1.94 nm, so the 5 nm minimum applies. A
                // 4000 m runway gives about 6.48 nm.
                double radius = Math.Max(5.0, approachServices.SelectedApproach.Runway.Runway.Length / 1852d * 3); // 3x length, 5nm min
                foreach (int bearing in new int[] { 0, 90, 180, 270 })
                {
                    approachLocationRegion.AddRangePoint(GreatCircle.CalculatePosition(approachServices.SelectedApproach.Airfield.Position, bearing, radius));
                }

                // The selected-approach aids are drawn only for circuit approaches; other approach
                // types pass this test and then draw nothing here.
                if (projection.ClippingRegion.IntersectsWith(approachLocationRegion))
                {
                    CircuitApproach circuitApproach = approachServices.SelectedApproach as CircuitApproach;

                    if (circuitApproach != null)
                    {
                        DrawCircuitApproachAids(context, projection, circuitApproach);
                    }
                }
            }
        }


        /// <summary>
        ///   Gets the world co-ordinate of the threshold for a runway end.
        /// </summary>
        /// <param name="airfield">
        ///   The airfield owning the runway.
        /// </param>
        /// <param name="runway">
        ///   The runway end.
        /// </param>
        /// <returns>
        ///   The world co-ordinate of the threshold for the runway end.
        /// </returns>
        private EarthPosition GetThresholdPosition(Aerodrome airfield, RunwayEnd runway)
        {
            // Callers must filter out runways whose bearing is NaN first. DrawExtendedCentrelines
            // does this, so the exception marks a broken precondition rather than bad data.
            double trueBearing = runway.GetTrueBearing();
            if (double.IsNaN(trueBearing))
            {
                throw new InvalidOperationException();
            }

            EarthPosition startPosition = runway.ThresholdPosition;
            // When no surveyed threshold is known, a point one runway length from the airfield
            // reference position, back along the approach bearing, is used instead.
            if (startPosition == EarthPosition.Unknown)
            {
                startPosition = GreatCircle.CalculatePosition(
                    airfield.Position,
                    trueBearing - 180,
                    runway.Runway.Length / 1852d); // Conservative
            }
            return startPosition;
        }


        /// <summary>
        ///   Draws the (extended) centrelines for the given airfield.
        /// </summary>
        /// <param name="graphics">
        ///   The drawing context.
        /// </param>
        /// <param name="projection">
        ///   The current visible map projection.
        /// </param>
        /// <param name="airfield">
        ///   The airfield.
        ///   </param>
        private void DrawExtendedCentrelines(DrawingContext graphics, MercatorProjection projection, Aerodrome airfield)
        {
            // Runway ends are processed in list order, and each label is added to runwayLabels
            // before the next one is placed. Earlier runways therefore keep their label position
            // and later ones are pushed outward.
            foreach (RunwayEnd runway in airfield.RunwayEnds)
            {
                double trueBearing = runway.GetTrueBearing();
                // Runway ends with no usable bearing are skipped silently rather than aborting the
                // whole draw.
                if (double.IsNaN(trueBearing))
                {
                    continue;
                }

                // If an extended centreline is explicitly active for different runway, don't draw this one.
                // Note the circuit active runway/approach runway are never allowed to differ.
                if (approachServices.IsExplicitApproach && approachServices.SelectedApproach.Runway != runway)
                {
                    continue;
                }

                EarthPosition startPosition = GetThresholdPosition(airfield, runway);

                // The pixels-per-nautical-mile value is measured as the on-screen distance to a point
                // 1 nm along the runway bearing, which accounts for the local Mercator scale and
                // the zoom.
                PointF thresholdPosition = projection.WorldToLocalPlatform(startPosition);
                PointF nmPosition = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(startPosition, trueBearing, 1.0));
                float pixelsPerMile = PolygonUtilities.CalculateDistance(thresholdPosition, nmPosition);

                // Zero means inactive, and DrawMapExtendedRunway relies on that exact value to
                // pick the inactive style.
                float activeCentrelineLength = 0f;
                if (approachServices.SelectedApproach != null && approachServices.SelectedApproach.Runway == runway)
                {
                    activeCentrelineLength = pixelsPerMile * (float)approachServices.Options.ApproachToolsDistance;
                }

                // The drawing angle points away from the runway along the approach side (bearing
                // minus 180) and is corrected for map rotation. For example, a bearing of 270 on
                // an unrotated map gives 90.
                PointF[] polygon = DrawMapExtendedRunway(graphics, thresholdPosition, (float)(trueBearing - 180 - projection.Rotation), pixelsPerMile, activeCentrelineLength, runway.Identifier, runwayLabels);
                // Only the label polygon is stored, so taps on the centreline itself, away from
                // the label, are not recognised.
                runwayLabels.Add(new KeyValuePair<PointF[], RunwayEnd>(polygon, runway));
            }
        }


        /// <summary>
        ///   Draws a single (possibly active) extended centreline.
        /// </summary>
        /// <param name="graphics">
        ///   The drawing context.
        /// </param>
        /// <param name="thresholdPosition">
        ///   The pixel position of the runway threshold.
        /// </param>
        /// <param name="angle">
        ///   The angle of the runway
        /// </param>
        /// <param name="pixelsPerMile">
        ///   The pixels per mile at the current zoom.
        /// </param>
        /// <param name="activeCentrelineLength">
        ///   The length of the active centreline in pixels, or zero if the centreline is not active.
        /// </param>
        /// <param name="text">
        ///   The runway label.
        /// </param>
        /// <param name="existingLabels">
        ///   A list of labels and associated runways already drawn with this method. Used for collision
        ///   detection between labels.
        /// </param>
        /// <returns>
        ///   The points of the polygon, used for collision detection with finger presses.
        /// </returns>
        private static PointF[] DrawMapExtendedRunway(DrawingContext graphics, PointF thresholdPosition, float angle, float pixelsPerMile, float activeCentrelineLength, string text, List<KeyValuePair<PointF[], RunwayEnd>> existingLabels)
        {
            using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Bold))
            {
                Size textSize = graphics.MeasureText(text, font);
                // The label box is enlarged to at least the hit-test size, so short identifiers
                // remain tappable with a finger. The height minimum is 70% of that size.
                textSize.Width = Math.Max(textSize.Width, (int)ScaledRendering.HitTestSize);
                textSize.Height = Math.Max(textSize.Height, (int)(ScaledRendering.HitTestSize * 0.7));
                
                // Don't bother with something down to the nearest mile, because it will actually
                // be inconsistent depending on the runway's length!
                float labelDistance = pixelsPerMile * 5f;
                
                PointF labelPosition = PointF.Empty;
                PointF[] polygon = null;

                // Try to avoid conflicts with other labels by pushing the label away a bit.
                while (true)
                {
                    labelPosition = PolygonUtilities.GetCirclePoint(
                        thresholdPosition,
                        labelDistance,
                        angle);
                    polygon = CreateLabelPolygon(labelPosition, angle, textSize);

                    // Only the four outer corners of the eight-point polygon are used (0, 3, 4,
                    // 7), and they are rounded to whole pixels. This is the rectangle before its
                    // corners are chamfered.
                    if (!LabelConflicts(
                        new Point[] { 
                            polygon[0].Round(), 
                            polygon[3].Round(), 
                            polygon[4].Round(), 
                            polygon[7].Round() }, 
                        existingLabels))
                    {
                        break;
                    }

                    // This loop ends only when a free spot is found. Because the label keeps
                    // moving along a straight ray, it eventually clears the finite set of earlier
                    // labels.
                    labelDistance += textSize.Width * 1.1f;
                }

                // For extended centreline, draw active extended centreline. Otherwise, inactive.
                float lineWidth = ScaledRendering.MM(0.5f);
                if (activeCentrelineLength != 0)
                {
                    // The active centreline is drawn as a long thin arrow. It runs from the
                    // half-width at the threshold to two barbs 2.5 degrees either side of the line
                    // at activeCentrelineLength, with a notch one mile back on the axis.
                    PointF[] linePolygon = new PointF[] 
                    {
                        PolygonUtilities.GetCirclePoint(thresholdPosition, lineWidth / 2, angle - 90),
                        PolygonUtilities.GetCirclePoint(thresholdPosition, activeCentrelineLength, angle - 2.5f),
                        PolygonUtilities.GetCirclePoint(thresholdPosition, activeCentrelineLength - pixelsPerMile, angle),
                        PolygonUtilities.GetCirclePoint(thresholdPosition, activeCentrelineLength, angle + 2.5f),
                        PolygonUtilities.GetCirclePoint(thresholdPosition, lineWidth / 2, angle + 90)
                    };

                    float outlineWidth = Math.Max(1f, ScaledRendering.MMPrecise(0.3f));
                    PelroZoPen lineOutlinePen = new PelroZoPen(PelroZoColorTable.RunwayCentrelineActiveForeColor, outlineWidth) { OutlineColor = PelroZoColorTable.RunwayCentrelineActiveBackColor };

                    // Drawn as an outline only, with no fill. The extra line from the threshold to
                    // the notch point gives a visible centre stroke.
                    graphics.DrawPolygon(linePolygon, null, lineOutlinePen);
                    graphics.DrawLine(lineOutlinePen, thresholdPosition, linePolygon[2]);
                    
                    // Draw label.
                    Color labelFillColor = ColorUtility.FromArgb(220, 189, 237, 58);
                    Color labelOutlineColor = ColorUtility.AdjustColorBrightness(labelFillColor, -100);

                    graphics.DrawPolygon(
                        polygon, 
                        new PelroZoSolidBrush(labelFillColor),
                        new PelroZoPen(labelOutlineColor));
                }
                else
                {
                    // In the inactive style, the connector from the threshold and the label
                    // outline form a single polygon. The line is lineWidth wide at the threshold
                    // and widens to connectorLength where it meets the label.
                    float connectorLength = ScaledRendering.MM(2f);
                    PointF[] linePolygon = new PointF[] {
                        PolygonUtilities.GetCirclePoint(thresholdPosition, lineWidth / 2, angle - 90),
                        PolygonUtilities.GetCirclePoint(labelPosition, connectorLength / 2, angle - 90),
                        polygon[0],
                        polygon[1],
                        polygon[2],
                        polygon[3],
                        polygon[4],
                        polygon[5],
                        polygon[6],
                        polygon[7],
                        PolygonUtilities.GetCirclePoint(labelPosition, connectorLength / 2, angle + 90),
                        PolygonUtilities.GetCirclePoint(thresholdPosition, lineWidth / 2, angle + 90),
                    };

                    Color labelFillColor = ColorUtility.FromArgb(160, ColorUtility.White);
                    Color labelOutlineColor = ColorUtility.AdjustColorBrightness(labelFillColor, -100);

                    graphics.DrawPolygon(
                        linePolygon, 
                        new PelroZoSolidBrush(labelFillColor),
                        new PelroZoPen(labelOutlineColor));
                }

                // Draw label text.
                PointF textPosition = PolygonUtilities.GetCirclePoint(labelPosition, textSize.Width / 2, angle);
                IndependentText.DrawRotatedLabel(graphics, font, text, textPosition, angle - 90, TextVAlign.Middle, ColorUtility.Black, true);
                
                return polygon;
            }
        }


        /// <summary>
        ///   Creates a raw polygon array for a runway label polygon.
        /// </summary>
        /// <param name="extendedThresholdPosition">
        ///   The position, in pixels, of the base left corner (extended threshold) of the label.
        /// </param>
        /// <param name="angle">
        ///   The extended centreline angle.
        /// </param>
        /// <param name="labelSize">
        ///   The text size that the polygon should fit to.
        /// </param>
        /// <returns>
        ///   An array of 8 points, with the first four
        ///   being the base, extended threshold, threshold end of the rectangle.
        /// </returns>
        private static PointF[] CreateLabelPolygon(PointF extendedThresholdPosition, float angle, Size labelSize)
        {
            // The label runs a full label width along the centreline, starting from
            // extendedThresholdPosition (its base end nearest the threshold) toward
            // thresholdPosition.
            PointF thresholdPosition = PolygonUtilities.GetCirclePoint(
                extendedThresholdPosition,
                labelSize.Width,
                angle);

            float virtualPadding = UIElementSize.StandardPadding;

            PointF extendedThresholdPaddedPosition = PolygonUtilities.GetCirclePoint(
                extendedThresholdPosition,
                virtualPadding,
                angle);

            PointF thresholdPaddedPosition = PolygonUtilities.GetCirclePoint(
                thresholdPosition,
                virtualPadding,
                angle + 180);

            // Points go round the rectangle with each corner cut by virtualPadding, giving an
            // octagon. Corner points use half the height minus the padding, and the side points
            // use the full half height. Indices 0, 3, 4 and 7 are the chamfer points used for
            // collision checks.
            PointF[] polygon = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(
                    extendedThresholdPosition,
                    labelSize.Height / 2 - virtualPadding,
                    angle - 90),
                
                PolygonUtilities.GetCirclePoint(
                    extendedThresholdPaddedPosition,
                    labelSize.Height / 2,
                    angle - 90),
                
                PolygonUtilities.GetCirclePoint(
                    thresholdPaddedPosition,
                    labelSize.Height / 2,
                    angle - 90),
                
                PolygonUtilities.GetCirclePoint(
                    thresholdPosition,
                    labelSize.Height / 2 - virtualPadding,
                    angle - 90),
                
                PolygonUtilities.GetCirclePoint(
                    thresholdPosition,
                    labelSize.Height / 2 - virtualPadding,
                    angle + 90),
                
                PolygonUtilities.GetCirclePoint(
                    thresholdPaddedPosition,
                    labelSize.Height / 2,
                    angle + 90),

                PolygonUtilities.GetCirclePoint(
                    extendedThresholdPaddedPosition,
                    labelSize.Height / 2,
                    angle + 90),

                PolygonUtilities.GetCirclePoint(
                    extendedThresholdPosition,
                    labelSize.Height / 2 - virtualPadding,
                    angle + 90)
            };
            return polygon;
        }


        /// <summary>
        ///   Determines whether the bounding box specified conflicts with
        ///   any of the previous label positions, to prevent overlap.
        /// </summary>
        /// <param name="polygon">
        ///   The proposed label polygon.
        /// </param>
        /// <param name="existingLabels">
        ///   All previous label positions, as generated by CreateLabelPolygon.
        /// </param>
        /// <returns>
        ///   Whether a conflict occurs between the label and any of the previous
        ///   polygons.
        /// </returns>
        private static bool LabelConflicts(Point[] polygon, List<KeyValuePair<PointF[], RunwayEnd>> existingLabels)
        {
            foreach (KeyValuePair<PointF[], RunwayEnd> label in existingLabels)
            {
                // Earlier labels are reduced to the same four rounded chamfer points as the
                // candidate, so both sides of the rectangle test are built in the same way.
                Point[] existingLabelPolygon = new Point[] { label.Key[0].Round(), label.Key[3].Round(), label.Key[4].Round(), label.Key[7].Round() };
                if (PolygonUtilities.CheckRectRectIntersection(polygon, existingLabelPolygon))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        ///   Draws auxillary aids for a circuit approach.
        /// </summary>
        /// <param name="context">
        ///   The drawing context for the map.
        /// </param>
        /// <param name="projection">
        ///   The current map projection.
        /// </param>
        /// <param name="circuitApproach">
        ///   The circuit approach.
        /// </param>
        private void DrawCircuitApproachAids(DrawingContext context, MercatorProjection projection, CircuitApproach circuitApproach)
        {
        }


        /// <summary>
        ///   Draws an arrow showing one corner of the circuit around the airfield.
        /// </summary>
        /// <param name="context">
        ///   The drawing context.  
        /// </param>
        /// <param name="origin">
        ///   The origin of the circuit, in local platform co-ordinates.
        /// </param>
        /// <param name="angle">
        ///   The angle of the runway.
        /// </param>
        /// <param name="arrowRadius">
        ///   The distance from origin to arrow tip.
        /// </param>
        /// <param name="arrowThickness">
        ///   The thickness of the arrow.
        /// </param>
        /// <param name="circuitAngle">
        ///   The angle turned through by the circuit corner.
        /// </param>
        private void DrawCircuitCorner(DrawingContext context, PointF origin, float angle, float arrowRadius, float arrowThickness, float circuitAngle)
        {
            // The tip position steps back radius along the reversed runway angle and then radius
            // again at angle minus circuitAngle. This places the arc origin so that the arc passes
            // by the circuit corner.
            PointF arrowTipLocation = PolygonUtilities.GetCirclePoint(origin, arrowRadius, angle + 180);
            arrowTipLocation = PolygonUtilities.GetCirclePoint(arrowTipLocation, arrowRadius, angle - circuitAngle);
            DrawCurvedArrow(
                context,
                arrowTipLocation,
                arrowRadius,
                arrowThickness,
                arrowThickness,
                angle,
                angle + circuitAngle,
                0,
                new PelroZoSolidBrush(ColorUtility.White),
                new PelroZoPen(ColorUtility.Black));
        }


        /// <summary>
        ///   Draws a straight arrow.
        /// </summary>
        /// <param name="context">
        ///   The drawing context.
        /// </param>
        /// <param name="fillBrush">
        ///   The fill brush.
        /// </param>
        /// <param name="basePoint">
        ///   The position of the arrow tail.
        /// </param>
        /// <param name="tipPoint">
        ///   The position of the arrow tip.
        /// </param>
        /// <param name="shaftThickness1">
        ///   The two thicknesses along the arrow shafts.
        /// </param>
        /// <param name="shaftThickness2">
        ///   The two thicknesses along the arrow shafts.
        /// </param>
        /// <param name="capWidth">
        ///   The thickness of the arrow cap.
        /// </param>
        /// <param name="capLength">
        ///   The length of the arrow cap.
        /// </param>
        /// <param name="pen">
        ///   The border pen.
        /// </param>
        private static void DrawStraightArrow(
            DrawingContext context, 
            PelroZoBrush fillBrush,
            PointF basePoint, 
            PointF tipPoint, 
            float shaftThickness1, 
            float shaftThickness2, 
            float capWidth, 
            float capLength, 
            PelroZoPen pen)
        {
            float angle = PolygonUtilities.GetAngleBetween(basePoint, tipPoint);
            float length = PolygonUtilities.CalculateDistance(basePoint, tipPoint);

            // Adjust the cap length if the arrow is too small.
            // This is important, because if it's left too big,
            // it will go over the edge to the other side of the circuit arrows!
            capLength = Math.Min(capLength, length * 0.5f);

            PointF capBasePoint = PolygonUtilities.GetCirclePoint(tipPoint, capLength, angle + 180);
            // The shaft midpoint lies halfway between the tail and the cap base. From there the
            // shaft keeps shaftThickness2, so the shaft tapers only over its first half.
            PointF shaftMidPoint = PolygonUtilities.GetCirclePoint(basePoint, PolygonUtilities.CalculateDistance(basePoint, capBasePoint) / 2, angle);
            PointF[] arrowPolygon = new PointF[] {
                PolygonUtilities.GetCirclePoint(basePoint, shaftThickness1 / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(shaftMidPoint, shaftThickness2 / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(capBasePoint, shaftThickness2 / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(capBasePoint, capWidth, angle - 90),
                tipPoint,      
                PolygonUtilities.GetCirclePoint(capBasePoint, capWidth, angle + 90),
                PolygonUtilities.GetCirclePoint(capBasePoint, shaftThickness2 / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(shaftMidPoint, shaftThickness2 / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(basePoint, shaftThickness1 / 2, angle + 90),
            };

            context.DrawPolygon(arrowPolygon, fillBrush, pen);
        }


        /// <summary>
        /// Draws a curved arrow.
        /// </summary>
        /// <param name="context">
        ///   The drawing context.
        /// </param>
        /// <param name="origin">
        ///   The origin of the curved arc.
        /// </param>
        /// <param name="radius">
        ///   The radius to the arrow tail.
        /// </param>
        /// <param name="startThickness">
        ///   The starting (tail) thickness of the arrow.
        /// </param>
        /// <param name="finishThickness">
        ///   The finishing (tip) thickness of the arrow.
        /// </param>
        /// <param name="startAngle">
        ///   The angle of the arrow tail.
        /// </param>
        /// <param name="finishAngle">
        ///   The angle of the arrow tip.
        /// </param>
        /// <param name="straightExtension">
        ///   The extension of the straight section - used for adding extensions to the back where the arrow meets the arc.
        /// </param>
        /// <param name="brush">
        ///   The fill brush.
        /// </param>
        /// <param name="pen">
        ///   The border pen.
        /// </param>
        public static void DrawCurvedArrow(DrawingContext context, PointF origin, float radius, float startThickness, float finishThickness, float startAngle, float finishAngle, float straightExtension, PelroZoBrush brush, PelroZoPen pen)
        {
            float angle = (float)BearingUtilities.GetDifference(startAngle, finishAngle);
            // One point is placed per 10 degrees of sweep, rounded up. For example, 95 degrees
            // gives 10 points per side and an array of 25, leaving 5 slots for the head. A sweep
            // under 10 degrees gives a single point per side, where frac divides zero by zero and
            // comes out NaN.
            int pointsPerSide = (int)Math.Ceiling(Math.Abs(angle) / 10f);
            PointF[] points = new PointF[pointsPerSide * 2 + 5];

            // Direction is taken from the raw angles rather than from the bearing difference, so a
            // sweep across north can disagree with the sign of the angle used for the head.
            bool clockwise = finishAngle > startAngle;
            for (int a = 0; a < pointsPerSide; a++)
            {
                float frac = (float)a / (float)(pointsPerSide - 1);
                float pointAngle = startAngle + (finishAngle - startAngle) * frac;
                points[a] = PolygonUtilities.GetCirclePoint(origin, GetCurvedArrowRadius(radius, startThickness, finishThickness, frac, clockwise, false), pointAngle);
                // The outer edge is written from the end of the array backwards, so the polygon
                // runs out along one edge, round the head, and back along the other without
                // crossing itself.
                points[points.Length - 1 - a] = PolygonUtilities.GetCirclePoint(origin, GetCurvedArrowRadius(radius, startThickness, finishThickness, frac, clockwise, true), pointAngle);
            }

            PointF finish = PolygonUtilities.GetCirclePoint(origin, radius, finishAngle);
            // The head points along the tangent at finishAngle, on the side given by the sign of
            // the sweep.
            float extendAngle = finishAngle + (angle > 0 ? 90 : -90);

            if (straightExtension > 0)
            {
                finish = PolygonUtilities.GetCirclePoint(finish, straightExtension, extendAngle);
            }

            // The five head points are the shaft edge, the barb at 1.5 times the thickness, the
            // tip 2.5 times the thickness ahead, the other barb, and the other shaft edge.
            points[pointsPerSide] = PolygonUtilities.GetCirclePoint(finish, finishThickness / 2, extendAngle - 90);
            points[pointsPerSide + 1] = PolygonUtilities.GetCirclePoint(finish, finishThickness * 1.5f, extendAngle - 90);
            points[pointsPerSide + 2] = PolygonUtilities.GetCirclePoint(finish, finishThickness * 2.5f, extendAngle);
            points[pointsPerSide + 3] = PolygonUtilities.GetCirclePoint(finish, finishThickness * 1.5f, extendAngle + 90);
            points[pointsPerSide + 4] = PolygonUtilities.GetCirclePoint(finish, finishThickness / 2, extendAngle + 90);
            context.DrawPolygon(points, brush, pen);
        }


        /// <summary>
        ///   Gets the radius of the left or right extremes of a curved arrow
        ///   at a given point.
        /// </summary>
        /// <param name="radius">
        ///   The plain radius of the arrow.
        /// </param>
        /// <param name="startThickness">
        ///   The thickness of the start of the arrow.
        /// </param>
        /// <param name="finishThickness">
        ///   The thickness of the end of the arrow.
        /// </param>
        /// <param name="percentage">
        ///   The percentage of distance along the arrow.
        /// </param>
        /// <param name="clockwise">
        ///   Whether the arrow is clockwise or anti-clockwise.
        /// </param>
        /// <param name="inner">
        ///   Whether it is the left or right (inner/outer) of the arrow.
        ///   Radius would desribe the middle, this determines whether
        ///   the left or right (inner/outter on a curve) is returned based
        ///   on the direction of the arrow.
        /// </param>
        /// <returns>
        ///   The radius of the specified extreme at the given location of the arrow.
        /// </returns>
        private static float GetCurvedArrowRadius(float radius, float startThickness, float finishThickness, float percentage, bool clockwise, bool inner)
        {
            // Thickness changes linearly from start to finish along the arrow. Each edge is half
            // that thickness either side of the centre radius, and the sides swap when the arrow
            // runs anticlockwise.
            float thickness = startThickness + ((finishThickness - startThickness) * percentage);
            float rightSide;
            float leftSide;

            if (clockwise)
            {
                rightSide = radius + (thickness / 2);
                leftSide = radius - (thickness / 2);
            }
            else
            {
                rightSide = radius - (thickness / 2);
                leftSide = radius + (thickness / 2);
            }

            if (inner)
            {
                return leftSide;
            }
            else
            {
                return rightSide;
            }
        }


        /// <summary>
        ///   Enquires the runway end from an extended centreline polygon.
        /// </summary>
        /// <param name="location">
        ///   The gesture location.
        /// </param>
        /// <returns>
        ///   The associated runway, or null if not found.
        /// </returns>
        private RunwayEnd GetRunwayFromPoint(PointF location)
        {
            PointF[] ignored;
            return GetRunwayFromPoint(location, out ignored);
        }

        /// <summary>
        ///   Enquires the runway end from an extended centreline polygon.
        /// </summary>
        /// <param name="location">
        ///   The gesture location.
        /// </param>
        /// <param name="labelPolygon">
        ///   The location of the polygon that could be found, if any.
        /// </param>
        /// <returns>
        ///   The associated runway, or null if not found.
        /// </returns>
        private RunwayEnd GetRunwayFromPoint(PointF location, out PointF[] labelPolygon)
        {
            labelPolygon = null;
            // When labels overlap, the first match in draw order wins.
            foreach (KeyValuePair<PointF[], RunwayEnd> polygon in runwayLabels)
            {
                if (PolygonUtilities.PointInPolygon(polygon.Key, location))
                {
                    labelPolygon = polygon.Key;
                    return polygon.Value;
                }
            }
            return null;
        }


        /// <summary>
        ///   Determines whether a given touch gesture requires the overlay's attention.
        /// </summary>
        /// <param name="type">
        ///   The gesture type.
        /// </param>
        /// <param name="location">
        ///   The location of the gesture.
        /// </param>
        /// <param name="data">
        ///   Additional stylus information.
        /// </param>
        /// <returns>
        ///   Whether or not the overlay would like the gesture.
        /// </returns>
        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            // Only taps on a current label are claimed; every other gesture falls through to the
            // base overlay.
            if (type == MapGestureType.Tap && GetRunwayFromPoint(location) != null)
            {
                return true;
            }

            return base.WouldLikeGesture(type, location, data);
        }


        /// <summary>
        ///   Handles a touch screen tap on a runway label.
        /// </summary>
        /// <param name="point">
        ///   The pixel position of the click in the map.
        /// </param>
        public override void TouchTap(PointF point)
        {
            PointF[] polygon;
            RunwayEnd runwayEnd = GetRunwayFromPoint(point, out polygon);
            if (runwayEnd == null)
            {
                return;
            }

            OnRunwayTouched(new RunwayEventArgs(runwayEnd, polygon));
        }
    }

    /// <summary>
    ///   An EventArgs implementation for a runway being touched.
    /// </summary>
    internal class RunwayEventArgs : EventArgs
    {
        /// <summary>
        ///   The runway that was touched.
        /// </summary>
        private RunwayEnd runway;

        /// <summary>
        ///   The label polygon that was associated with the runway.
        /// </summary>
        private PointF[] polygon;


        /// <summary>
        ///   Initializes a new instance of the RunwayEventArgs class.
        /// </summary>
        /// <param name="runway">
        ///   The runway end that was touched.
        /// </param>
        /// <param name="polygon">
        ///   The polygon that was associated with the runway end.
        /// </param>
        public RunwayEventArgs(RunwayEnd runway, PointF[] polygon)
        {
            this.runway = runway;
            this.polygon = polygon;
        }


        /// <summary>
        ///   Gets the runway end that was touched.
        /// </summary>
        public RunwayEnd Runway
        {
            get { return runway; }
        }


        /// <summary>
        ///   Gets the polygon associated with the runway label that was touched.
        /// </summary>
        public PointF[] Polygon
        {
            get { return polygon; }
        }
    }
}
