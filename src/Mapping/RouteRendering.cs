using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	static partial class RouteRendering
	{
		/// <summary>
		/// Caches the waypoint resolved for each route position. The key is the exact
		/// EarthPosition, and a null result is stored too, so a miss is not searched again. Cleared
		/// by NotifyChartsChanged so that stale waypoints don't survive a chart change.
		/// </summary>
		private static Dictionary<EarthPosition, Waypoint> waypointPositionLookup = new Dictionary<EarthPosition,Waypoint>();

		internal static void NotifyChartsChanged()
		{
			// Must be called whenever chart data changes, otherwise route ends keep resolving to
			// waypoints from the old charts.
			waypointPositionLookup.Clear();
		}

		private class CoincidentSegment
		{
			public AirwaySegmentGroup SegmentGroup;
			public AirwayRawSegment Segment;
			public CoincidentSegment(AirwaySegmentGroup segmentGroup, AirwayRawSegment segment)
			{
				SegmentGroup = segmentGroup;
				Segment = segment;
			}
		}

		private static int vorCompassRoseSize;
		private static float magneticDeclination;
		/// <summary>
		/// Includes the 1 mm padding added in PrepareForRenderSession.
		/// </summary>
		private static Size magTrackTextSize; // The dimensions of a basic three-digit track label.
		private static bool loggedPointsException;

		public static void PrepareForRenderSession(BeforeRenderEventArgs e, Aviation.DataManager dataManager)
		{
			vorCompassRoseSize = RadioAidRendering.CalculateVorCompassRoseSize(e.Projection);

			MagneticDeclinationWarning warning;
			// Declination is taken once per render session at the map centre, for the current
			// time, and used for every track label in the session.
			magneticDeclination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)e.Projection.CentrePoint.LatitudeInDegrees, (float)e.Projection.CentrePoint.LongitudeInDegrees, 0f, out warning);

            magTrackTextSize = IndependentText.MeasureTextSingleLine(e.Context.Graphics, "999", e.ScaledFonts.SmallFont);
            // The extra 1 mm leaves a small gap on each side of the track number where the line is
            // broken.
            magTrackTextSize.Width += (int)ScaledRendering.MM(1f);
		}

        public static void RenderRouteSegment(RenderEntityEventArgs e, AirwaySegmentGroupEntity airwaySegmentGroupEntity, Aviation.DataManager dataManager,
            List<AirwayRawSegment> skipSegments, float waypointScale, int maximumDrawnFlightLevel)
		{
			AirwaySegmentGroup segmentGroup = airwaySegmentGroupEntity.SegmentGroup;
			// Relies on the enum order: every type from DiscreteAdvisoryLow through
			// OceanicTransition is treated as discrete. Inserting enum members inside that range
			// changes what is hidden.
			if (segmentGroup.Type >= AirwayType.DiscreteAdvisoryLow && segmentGroup.Type <= AirwayType.OceanicTransition)
			{
				// Don't render discrete airways.
				return;
			}

            PolylineGeometry polyline = (PolylineGeometry)airwaySegmentGroupEntity.Geometry;
            PointF[] points = MapDrawingUtilities.GetOrCreatePoints(e.ProjectedDataCache, e.Projection, polyline);
            // An empty projection means there is nothing to draw. Returning here also skips
            // setting e.Result, so the entity cannot be hit-tested.
            if (points.Length == 0)
            {
                return;
            }
            // A projected point count that differs from the geometry would make points[] and
            // Segments indexes disagree, so the entity is skipped. The exception is logged only
            // once per process to avoid flooding the crash log.
            if (points.Length != polyline.Points.Length)
            {
                if (!loggedPointsException)
                {
                    CrashReporter.LogException(new Exception("Wrong Points: " + airwaySegmentGroupEntity.SegmentGroup.Airway.Identifier + ", " + polyline.Points[0].ToPlainString()));
                    loggedPointsException = true;
                }
                return;
            }

			PelroZoPen linePen = ChartRenderer.Current.CreateAirwayPen(segmentGroup, e.Projection.EighthMile);
			PelroZoLabel nameLabelStyle;
            var identLabelStyle = ChartRenderer.Current.CreateRouteLabel(segmentGroup, out nameLabelStyle);

			// Always render a nice simple line for custom airways, or if the map is zoomed out a long way.
			if (segmentGroup.Type == AirwayType.Custom || segmentGroup.Type == AirwayType.DesignPhase || segmentGroup.Type == AirwayType.FlightPath || segmentGroup.Type == AirwayType.Route || e.Projection.Scale > 1000000)
			{
				MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, e.Projection, polyline, null, linePen);

				// Labels are only drawn at scales of 1:1,000,000 or closer. Farther out, only the
				// plain line is drawn.
				if (e.Projection.Scale <= 1000000)
				{
					if (identLabelStyle != null)
					{
						LabelJoinedRouteSegments(e, airwaySegmentGroupEntity, identLabelStyle, nameLabelStyle, points, linePen);
					}
				}
			}
			else
			{
				// Now we will go through each segment and draw a line representation of the airway.
				float routeLimitsTextMinDistance = ScaledRendering.MM(25);
				// The far-off sentinel makes sure the first segment's distance exceeds the 25 mm
				// minimum, so the first segment always gets a label.
				PointF lastLimitsTextPoint = new PointF(-9999, -9999);
				double lastForwardTrack = double.NaN;

				for (int pointIndex = 0; pointIndex < polyline.Points.Length - 1; pointIndex++)
				{
					// Find out what the bearing of this airway segment is, for orientation of text and position of reporting points.
					AirwayRawSegment airwaySegment = segmentGroup.Segments[pointIndex];
                    if (skipSegments == null || !skipSegments.Contains(airwaySegment))
                    {
						string identifier = airwaySegmentGroupEntity.SegmentGroup.Airway.Identifier;
						VerticalPosition minimumAltitude = airwaySegment.MinimumAltitude;
						VerticalPosition maximumAltitude = airwaySegment.MaximumAltitude;
						AirwayDirection airwayDirection = airwaySegment.Direction;

                        EarthPosition point1 = polyline.Points[pointIndex];
                        EarthPosition point2 = polyline.Points[pointIndex + 1];
                        double trueTrack = GreatCircle.CalculateHeading(point1, point2);
                        Waypoint waypoint1 = ResolveRouteWaypoint(dataManager.WaypointManager, point1);
                        Waypoint waypoint2 = ResolveRouteWaypoint(dataManager.WaypointManager, point2);
                        lastForwardTrack = trueTrack;

						// Determine whether we should label the track according to whether we can guarantee that connecting segments are compatible.
						bool drawStartTrack = false;
						bool drawfinishTrack = false;

						if (waypoint1 is RadioAid)
						{
							// At a navaid it's much harder to guarantee compatibility.
							drawStartTrack = true;
						}
						if (pointIndex == 0)
						{
							// The start track is labelled only when the previous group doesn't
							// continue on the same track. A missing previous group always counts
							// as different.
							if (segmentGroup.PreviousSegmentGroup == null || AreTracksDifferent(trueTrack, segmentGroup.PreviousSegmentGroup.LastSegment.TrueTrack))
							{
								drawStartTrack = true;
							}
						}

						if (waypoint2 is RadioAid)
						{
							// At a navaid it's much harder to guarantee compatibility.
							drawfinishTrack = true;
						}
						if (pointIndex == polyline.Points.Length - 2)
						{
							if (segmentGroup.NextSegmentGroup == null || AreTracksDifferent(trueTrack, segmentGroup.NextSegmentGroup.FirstSegment.TrueTrack))
							{
								drawfinishTrack = true;
							}
						}

						// Check to see if the segment is exactly coincident with any subsequent ones.
						PelroZoPen segmentLinePen = linePen;

						List<CoincidentSegment> coincidentSegments = null;
						// Only entities after this one in the render list are searched, so each
						// overlapping pair is found once, by whichever segment is drawn first.
						coincidentSegments = FindCoincidentSegments(e.RenderList, e.EntityIndex + 1, airwaySegment.StartPosition, airwaySegment.FinishPosition);

						if (coincidentSegments != null)
						{
							// If we've got some coincident segments, we want to combine their limits and direction.
							MergeCoincidentSegments(segmentGroup, airwaySegment, ref identifier, ref minimumAltitude, ref maximumAltitude, ref airwayDirection, ref segmentLinePen, coincidentSegments, skipSegments);
						}

                        // Magnetic track is true track minus declination; the backward label
                        // subtracts a further 180. Example: true 090 with declination 2 gives 088
                        // forward and -92 backward, so the formatter is relied on to bring it into
                        // range. NaN means "don't label this end".
                        RenderAirTrafficRouteSegment(e, segmentLinePen, points[pointIndex], points[pointIndex + 1], waypoint1, waypoint2, drawStartTrack ? (trueTrack - magneticDeclination) : double.NaN, drawfinishTrack ? (trueTrack - magneticDeclination - 180) : double.NaN, pointIndex == 0, pointIndex == polyline.Points.Length - 2, waypointScale);

						if (e.Projection.Scale <= 1000000)
						{
							if (identLabelStyle != null)
							{
								// We only want to label where we have space to do so, and not too often for large airways,
								// so we consider limits of whole segments of the polyline.
								var segmentNamePoint = new PointF((points[pointIndex].X + points[pointIndex + 1].X) / 2, (points[pointIndex].Y + points[pointIndex + 1].Y) / 2);

								// Labels are spaced at least 25 mm apart on screen, measured
								// between segment midpoints.
								if (PolygonUtilities.CalculateDistance(lastLimitsTextPoint, segmentNamePoint) >= routeLimitsTextMinDistance)
								{
									// Flight levels below 195 are always passed through in full,
									// even when the drawn maximum is lower.
									string limitsText = new VerticalGeometry(minimumAltitude, maximumAltitude).ToFriendlyVfrString(Math.Max(maximumDrawnFlightLevel, 195));

									// Label the airway segment.
									LabelIndividualSegment(e, airwayDirection, identLabelStyle, identifier, nameLabelStyle, limitsText, segmentNamePoint, PolygonUtilities.GetAngleBetween(points[pointIndex], points[pointIndex + 1]), linePen);
									lastLimitsTextPoint = segmentNamePoint;
								}
							}
						}
					}
				}
			}

			// Hit testing uses the full projected polyline, including segments that were skipped
			// as coincident.
			e.Result = EntityRenderResult.CreateFunction(e.Entity, HitTestRoute, points);
		}

		private static bool HitTestRoute(PointF point, object hitTestData, MercatorProjection projection, out double area)
		{
			PointF[] pointArray = (PointF[])hitTestData;

			area = 0;
			// A tap counts as a hit within half the hit-test size of any part of the line. Area is
			// always 0.
			return PolygonUtilities.DistanceToPolyline(point, pointArray) <= ScaledRendering.HitTestSize / 2;
		}

		/// <summary>
		/// Finds all route segments that occupy the same area as the specified segment.
		/// </summary>
        private static List<CoincidentSegment> FindCoincidentSegments(List<Entity> renderList, int startIndex, EarthPosition startPosition, EarthPosition finishPosition)
		{
			List<CoincidentSegment> result = null;

			for (int l = startIndex; l < renderList.Count; l++)
			{
				AirwaySegmentGroupEntity segment = renderList[l] as AirwaySegmentGroupEntity;
				if (segment != null)
				{
					foreach (AirwayRawSegment rS in segment.SegmentGroup.Segments)
					{
						// Matches in either direction, using exact position equality, so A→B and
						// B→A count as the same segment.
						if ((rS.StartPosition == startPosition && rS.FinishPosition == finishPosition) ||
							(rS.FinishPosition == startPosition && rS.StartPosition == finishPosition))
						{
							if (result == null)
							{
								result = new List<CoincidentSegment>();
							}

							result.Add(new CoincidentSegment(segment.SegmentGroup, rS));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Folds the coincident segments into the one being drawn: their identifiers are joined
		/// ("A1/B2"), the limits widen to the lowest minimum and highest maximum, and the direction
		/// stays one-way only if every segment allows the same way along this one. The coincident
		/// segments are added to skipSegments so that they are not drawn again. The pen is this
		/// segment's.
		/// </summary>
		private static void MergeCoincidentSegments(AirwaySegmentGroup segmentGroup, AirwayRawSegment airwaySegment, ref string identifier,
			ref VerticalPosition minimumAltitude, ref VerticalPosition maximumAltitude, ref AirwayDirection airwayDirection, ref PelroZoPen segmentLinePen,
			List<CoincidentSegment> coincidentSegments, List<AirwayRawSegment> skipSegments)
		{
			foreach (CoincidentSegment coincident in coincidentSegments)
			{
				string otherIdentifier = coincident.SegmentGroup.Airway.Identifier;
				if (Array.IndexOf(identifier.Split('/'), otherIdentifier) < 0)
					identifier += "/" + otherIdentifier;
				if (coincident.Segment.MinimumAltitude.GetAltitude(0) < minimumAltitude.GetAltitude(0))
					minimumAltitude = coincident.Segment.MinimumAltitude;
				if (coincident.Segment.MaximumAltitude.GetAltitude(0) > maximumAltitude.GetAltitude(0))
					maximumAltitude = coincident.Segment.MaximumAltitude;
				// A segment laid the other way round allows the opposite way along this one.
				AirwayDirection otherDirection = coincident.Segment.Direction;
				if (coincident.Segment.StartPosition != airwaySegment.StartPosition)
				{
					if (otherDirection == AirwayDirection.Forwards)
						otherDirection = AirwayDirection.Backwards;
					else if (otherDirection == AirwayDirection.Backwards)
						otherDirection = AirwayDirection.Forwards;
				}
				if (otherDirection != airwayDirection)
					airwayDirection = AirwayDirection.Both;
				if (skipSegments != null && !skipSegments.Contains(coincident.Segment))
					skipSegments.Add(coincident.Segment);
			}
		}

        private static Waypoint ResolveRouteWaypoint(Aviation.Managers.WaypointManager waypointManager, EarthPosition position)
        {
            // We can't just use FindAt because it uses a fixed geographical value.
            // We'd have to recalculate it for each zoom level.
            Waypoint foundWaypoint = waypointManager.InstrumentReportingPointManager.Find(position);
            if (foundWaypoint != null)
            {
                return foundWaypoint;
            }

            // Instrument reporting points are looked up directly every time, before this cache is
            // checked. Only the nearest-waypoint search result is cached.
            if (waypointPositionLookup.TryGetValue(position, out foundWaypoint))
            {
                return foundWaypoint;
            }

            // Searches navaids and visual reporting points within 0.1 of the position. The result
            // may be null, and it is cached either way.
            foundWaypoint = waypointManager.FindNearest(GetRouteWaypoints(waypointManager),
                position, 0.1);

            waypointPositionLookup[position] = foundWaypoint;
            return foundWaypoint;
        }

        private static IEnumerable<Waypoint> GetRouteWaypoints(Garvelix.Aviation.Managers.WaypointManager waypointManager)
        {
            // Each lock is held only while its manager is being enumerated. Because this is an
            // iterator, the lock stays taken until the caller moves past that manager's items or
            // disposes the enumerator.
            lock (waypointManager.RadioAidManager.sync)
            {
                foreach (var navaid in waypointManager.RadioAidManager)
                {
                    yield return navaid;
                }
            }
            lock (waypointManager.VisualReportingPointManager.sync)
            {
                foreach (var reportingPoint in waypointManager.VisualReportingPointManager)
                {
                    yield return reportingPoint;
                }
            }
        }

		/// <summary>
		/// Determine whether there is a big enough difference between two tracks to warrant drawing both with a labelled magnetic bearing.
		/// </summary>
		private static bool AreTracksDifferent(double track1, double track2)
		{
			if (double.IsNaN(track1) || double.IsNaN(track2))
			{
				return true;
			}

			// Tracks that differ by 1 degree or more count as different. This is a plain
			// difference, so 359.5 and 0.5 count as different.
			return Math.Abs(track1 - track2) >= 1;
		}

        /// <summary>
        /// Renders an airway segment, but with no altitude limits or altitude direction.
        /// </summary>
        /// <param name="pen">The pen to be used to draw the segment.</param>
        /// <param name="p1">The first point of the segment, in zoomed platform coordinates.</param>
        /// <param name="p2">The second point of the segment, in zoomed platform coordinates.</param>
        /// <param name="w1">The waypoint on the first end of the segment.</param>
        /// <param name="w2">The waypoint on the second end of the segment.</param>
        /// <param name="forwardTrack">The bearing forwards along this segment. Will label it if not double.NaN</param>
        /// <param name="backwardTrack">The backward bearing along this segment. Will label it if not double.NaN</param>
		/// <param name="isSegmentStart">True if this is the first segment in the route.</param>
		/// <param name="isSegmentFinish">True if this is the last segment in the route.</param>
        /// <param name="waypointScale">The waypoint scale.</param>
        private static void RenderAirTrafficRouteSegment(RenderEntityEventArgs e, PelroZoPen pen, PointF p1, PointF p2, Waypoint w1, Waypoint w2, double forwardTrack, double backwardTrack, 
			bool isSegmentStart, bool isSegmentFinish, float waypointScale)
        {
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);
            float segmentLength = PolygonUtilities.CalculateDistance(p1, p2);
            PelroZoPen crossPen = new PelroZoPen(pen.Color, 1);

            float startWaypointSize = 0;
            float endWaypointSize = 0;
            // The tick is capped at 1 mm, or a quarter mile if that is smaller, so it stays small
            // when zoomed out.
            float crossLength = Math.Min(e.Projection.QuarterMile, ScaledRendering.MM(1));

            // Shorten the line so that it stops where the waypoints are, rounded up to some nice number.
            if (w1 != null)
            {
                // The line stops 1.5 mm beyond the edge of the waypoint symbol.
                startWaypointSize = GetWaypointSize(w1, e.Projection.Scale, waypointScale) / 2f + ScaledRendering.MM(1.5f);

                // Make sure the segment isn't shorter than both waypoint circles.
                if (segmentLength > startWaypointSize * 2)
                {
                    p1 = PolygonUtilities.GetCirclePoint(p1, startWaypointSize, angle);
                    e.Context.DrawLine(crossPen, PolygonUtilities.GetCirclePoint(p1, crossLength, angle - 90), PolygonUtilities.GetCirclePoint(p1, crossLength, angle + 90));
                    segmentLength -= startWaypointSize;
                }
                else
                {
                    startWaypointSize = 0;
                }
            }
            else if (isSegmentStart)
            {
                e.Context.DrawLine(crossPen, PolygonUtilities.GetCirclePoint(p1, crossLength, angle - 90), PolygonUtilities.GetCirclePoint(p1, crossLength, angle + 90));
            }

            if (w2 != null)
            {
                endWaypointSize = GetWaypointSize(w2, e.Projection.Scale, waypointScale) / 2f + ScaledRendering.MM(1.5f);
                
                // This compares the length left over after trimming the start, so a short segment
                // may be trimmed at only one end.
                if (segmentLength > endWaypointSize * 2)
                {
                    p2 = PolygonUtilities.GetCirclePoint(p2, endWaypointSize, angle - 180);
                    e.Context.DrawLine(crossPen, PolygonUtilities.GetCirclePoint(p2, crossLength, angle - 90), PolygonUtilities.GetCirclePoint(p2, crossLength, angle + 90));
                    segmentLength -= endWaypointSize;
                }
                else
                {
                    endWaypointSize = 0;
                }
            }
            else if (isSegmentFinish)
            {
                e.Context.DrawLine(crossPen, PolygonUtilities.GetCirclePoint(p2, crossLength, angle - 90), PolygonUtilities.GetCirclePoint(p2, crossLength, angle + 90));

            }

            // Track labels are dropped unless at least four label widths of line remain, which
            // leaves room for both labels and some line between them.
            if (segmentLength < magTrackTextSize.Width * 4)
            {
                forwardTrack = double.NaN;
                backwardTrack = double.NaN;
            }

            if (double.IsNaN(forwardTrack) && double.IsNaN(backwardTrack))
            {
                // Just draw a line if we aren't drawing any magnetic track.
                e.Context.DrawLine(pen, p1, p2);
            }
            else
            {
                // Folds the angle into the range -90 to 90 so the text never reads upside down.
                float labelAngle = (float)BearingUtilities.Normalize(angle);
                if (labelAngle > 180)
                {
                    labelAngle -= 180;
                }
                labelAngle -= 90;

                PointF midPoint = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                if (double.IsNaN(forwardTrack))
                {
                    e.Context.DrawLine(pen, p1, midPoint);
                }
                else
                {
                    // We want to stop at just over 1 character width from the waypoint.
                    float stoppingDistance = Math.Min(segmentLength * 0.1f, ScaledRendering.MM(8));
                    
                    if (w1 is RadioAid && ((RadioAid)w1).IsVor)
                    {
                        // At a VOR the label is pushed out past the compass rose, measured from
                        // the already shortened end.
                        stoppingDistance = Math.Max(stoppingDistance, (vorCompassRoseSize / 2) - startWaypointSize);
                    }

                    PointF nearEndPoint = PolygonUtilities.GetCirclePoint(p1, stoppingDistance, angle);
                    // The gap in the line is one label width, the measured size of "999" plus 1
                    // mm, and the text is centred in it.
                    PointF farEndPoint = PolygonUtilities.GetCirclePoint(p1, stoppingDistance + magTrackTextSize.Width, angle);

                    e.Context.DrawLine(pen, p1, nearEndPoint);
                    e.Context.DrawLine(pen, farEndPoint, midPoint);

                    PointF middle = new PointF((nearEndPoint.X + farEndPoint.X) / 2, (nearEndPoint.Y + farEndPoint.Y) / 2);
                    IndependentText.DrawRotatedLabel(e.Context, e.LabelContext.Fonts.SmallFont, FormattingOptions.Default.FormatAngle(forwardTrack, false), middle, labelAngle, TextVAlign.Middle, pen.Color);
                }

                if (double.IsNaN(backwardTrack))
                {
                    e.Context.DrawLine(pen, midPoint, p2);
                }
                else
                {
                    float stoppingDistance = Math.Min(segmentLength * 0.1f, ScaledRendering.MM(8));

                    if (w2 is RadioAid && ((RadioAid)w2).IsVor)
                    {
                        stoppingDistance = Math.Max(stoppingDistance, (vorCompassRoseSize / 2) - endWaypointSize);
                    }

                    PointF nearEndPoint = PolygonUtilities.GetCirclePoint(p2, stoppingDistance, angle - 180);
                    PointF farEndPoint = PolygonUtilities.GetCirclePoint(p2, stoppingDistance + magTrackTextSize.Width, angle - 180);

                    e.Context.DrawLine(pen, p2, nearEndPoint);
                    e.Context.DrawLine(pen, farEndPoint, midPoint);

                    PointF middle = new PointF((nearEndPoint.X + farEndPoint.X) / 2, (nearEndPoint.Y + farEndPoint.Y) / 2);
                    
                    IndependentText.DrawRotatedLabel(e.Context, e.LabelContext.Fonts.SmallFont, FormattingOptions.Default.FormatAngle(backwardTrack, false), middle, labelAngle, TextVAlign.Middle, pen.Color);
                }
            }
        }

        private static float GetWaypointSize(Waypoint waypoint, double mapScale, float entityScale)
        {
            var radioAid = waypoint as RadioAid;
            if (radioAid != null)
            {
                return RadioAidRendering.GetRadioAidSizeNew(radioAid, mapScale) * entityScale;
            }

            var reportingPoint = waypoint as ReportingPoint;
            if (reportingPoint != null)
            {
                return SpotEntityRendering.GetReportingPointSizeNew(VisualReportingPointType.Instrument, mapScale) * entityScale;
            }

            // Waypoints of any other type get a fixed size of 10 before scaling.
            return 10 * entityScale;
        }

		private static void LabelJoinedRouteSegments(RenderEntityEventArgs e, AirwaySegmentGroupEntity route, PelroZoLabel segmentLabel, PelroZoLabel limitsLabel, PointF[] points, PelroZoPen linePen)
		{
			// Now we will go through each segment and draw a label on it.
			float routeLimitsTextMinDistance = ScaledRendering.MM(25);
			PointF lastLimitsTextPoint = new PointF(-9999, -9999);
			RectangleF clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();

			// We can't afford to format the limits string for every segment because they only change when you go 
			// through a higher point. Precalculate it.
			string limitsText;
			// The limits string is shown whenever the floor is above zero. With no floor, only a
			// finite ceiling is shown. Otherwise the limits label is left out.
			if (route.VerticalGeometry.Bottom.Value > 0)
			{
				limitsText = route.VerticalGeometry.ToFriendlyVfrString();
			}
			else if (route.VerticalGeometry.Top.Value > 0 && route.VerticalGeometry.Top != VerticalPosition.Unlimited)
			{
				limitsText = route.VerticalGeometry.Top.ToPlainString();
			}
			else
			{
				limitsText = null;
			}

			for (int pointIndex = 0; pointIndex < points.Length - 1; pointIndex++)
			{
				// If either point of the segment is in the drawable area, then do labelling.
				if (GraphicsExtensions.Contains(clientBounds, points[pointIndex]) || GraphicsExtensions.Contains(clientBounds, points[pointIndex + 1]))
				{
					// Only draw the segment if it won't overlap the last one.
					PointF segmentNamePoint = new PointF((points[pointIndex].X + points[pointIndex + 1].X) / 2, (points[pointIndex].Y + points[pointIndex + 1].Y) / 2);
					if (PolygonUtilities.CalculateDistance(lastLimitsTextPoint, segmentNamePoint) >= routeLimitsTextMinDistance)
					{

						// Label the airway segment.
						LabelIndividualSegment(e, route.SegmentGroup.Direction, segmentLabel,route.SegmentGroup.Airway.Identifier, limitsLabel, limitsText, segmentNamePoint, PolygonUtilities.GetAngleBetween(points[pointIndex], points[pointIndex + 1]), linePen);
						lastLimitsTextPoint = segmentNamePoint;
					}
				}
			}
		}

		public static void DrawDirectionalLabel(DrawingContext context, string text, PointF point, float angle, AirwayDirection direction, Font font, Color backColor, Color textColor, Color borderColor)
		{
			// The label will be drawn in a quadrilateral centred at the point, but the line will always be at the left hand side.
			Size textSize = context.MeasureText(text, font);
			// The box is made 10% shorter than the measured text and padded horizontally.
			textSize.Height = (int)(textSize.Height * 0.9);
			textSize.Width += UIElementSize.StandardPadding;

			// point1 is the corner that is half a height to the left and half a width back from
			// the centre. The corners then run along the track and across it.
			PointF point1 = PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(point, textSize.Height / 2, angle - 90), textSize.Width / 2, angle - 180);
			PointF point2 = PolygonUtilities.GetCirclePoint(point1, textSize.Width, angle);
			PointF point3 = PolygonUtilities.GetCirclePoint(point2, textSize.Height, angle + 90);
			PointF point4 = PolygonUtilities.GetCirclePoint(point1, textSize.Height, angle + 90);

			PointF[] pointList;
			// If the airway goes in both directions, draw a quadrilateral arrow. If it goes in only one direction, draw a human-readable directional arrow
			// so you can tell better which way the arrows are going.
			if (direction == AirwayDirection.Forwards)
			{
				// A forward arrow adds a point of half the box height beyond point2–point3.
				// Backwards adds one before point1–point4, and Arrowhead adds both.
				pointList = new PointF[] { point1, point2, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(point2, textSize.Height / 2, angle + 90), textSize.Height / 2, angle), point3, point4 };
			}
			else if (direction == AirwayDirection.Backwards)
			{
				pointList = new PointF[] { point1, point2, point3, point4, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(point1, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180) };
			}
			else if (direction == AirwayDirection.Arrowhead)
			{
				pointList = new PointF[] { point1, point2, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(point2, textSize.Height / 2, angle + 90), textSize.Height / 2, angle), point3, point4, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(point1, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180) };
			}
			else
			{
				pointList = new PointF[] { point1, point2, point3, point4 };
			}

			float borderThickness = Math.Max(ScaledRendering.MM(0.25f), 1);
			context.DrawPolygon(pointList, new PelroZoSolidBrush(backColor), new PelroZoPen(borderColor, borderThickness));
			// The text is turned a further 90 degrees to line up with the box, which is built
			// along the track angle.
			IndependentText.DrawRotatedLabel(context, font, text, point, angle + 90, TextVAlign.Middle, textColor, true);
		}

        private static void LabelIndividualSegment(RenderEntityEventArgs e, AirwayDirection direction, PelroZoLabel routeIdentifierStyle, string routeIdentifier, PelroZoLabel limitsStyle, string limitsText, PointF point, float angle, PelroZoPen linePen)
        {
            float limitsTextAngle = (float)BearingUtilities.Normalize(angle);

            if (limitsTextAngle > 180)
            {
                limitsTextAngle -= 180;
            }
            limitsTextAngle -= 90;

            PointF trackPosition;

            // An empty identifier draws no box. The limits are placed 2 mm from the point instead
            // of one text height.
            if (routeIdentifier.Length != 0)
            {
                // For each segment with an identifier, draw an arrow indicating direction.
                Font routeIdentifierFont = e.LabelContext.Fonts.GetFont(routeIdentifierStyle.FontStyle);

                DrawDirectionalLabel(e.Context, routeIdentifier, point, angle, direction, routeIdentifierFont, routeIdentifierStyle.ShadowColor, routeIdentifierStyle.ForeColor, routeIdentifierStyle.ForeColor);

                // Now we need to work out where to draw the forward limits text.
                Size routeIdentifierSize = e.Context.MeasureText(routeIdentifier, routeIdentifierFont);
                // The limits text is offset one identifier-height perpendicular to the track, so
                // it sits beside the identifier box.
                trackPosition = PolygonUtilities.GetCirclePoint(point, routeIdentifierSize.Height, limitsTextAngle + 180);
            }
            else
            {
                trackPosition = PolygonUtilities.GetCirclePoint(point, ScaledRendering.MM(2), limitsTextAngle + 180);
            }

            if (limitsStyle != null && limitsText != null)
            {
                Font limitsTextFont = e.LabelContext.Fonts.GetFont(limitsStyle.FontStyle);
                IndependentText.DrawRotatedLabel(e.Context, limitsTextFont, limitsText, trackPosition, limitsTextAngle, TextVAlign.Middle, limitsStyle.ForeColor);
            }
        }
    }
}
