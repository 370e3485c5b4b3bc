using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System.Drawing;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation {
	// Renders the plan view of the aircraft.
	internal class AircraftOverlay : MapOverlay {

		private GpsServices gpsServices;
		private NavigationData navigationData;
		private AircraftDisplayOptions options;
		private bool precise;

		// A rectangle for the visible arrow pointing to the aircraft in off screen mode
		private bool allowArrowClick;
		private Rectangle arrowBounds;

		// A click zone that covers the area where the aircraft is drawn
		private Rectangle aircraftBounds;

		private EarthPosition lastPosition = EarthPosition.Unknown;

		private PointF trajectoryPoint;
		private double movementThreshold;

		// Dragging parameters
		// 0: not dragging
		// 1: dragging aircraft, 2: dragging trajectory
		private int draggingMode;
		private List<PointF> draggingPositions;
		private PointF draggingPosition;

		public AircraftOverlay(GpsServices gpsServices, NavigationData navigationData, AircraftDisplayOptions options, bool precise, bool allowArrowClick) {
			this.gpsServices = gpsServices;
			this.options = options;
			this.navigationData = navigationData;
			this.precise = precise;
			this.allowArrowClick = allowArrowClick;

			draggingPositions = new List<PointF>();

			Layer = 40;

			// Access raw position and speed data.
			navigationData.PositionSource.ValueChanged += OnRawPositionChanged;

			// Access heading, speed and behind Threshold data with sensible attack and decay values.
			navigationData.GetHeadingMonitor(precise ? 1 : 2).ValueChanged += OnDrawingDependentItemChanged;
			navigationData.GetSpeedMonitor(precise ? 2 : 5).ValueChanged += OnDrawingDependentItemChanged;
			navigationData.GetHorizontalAccuracyMonitor(25).ValueChanged += OnDrawingDependentItemChanged;
		}

		public override void Dispose() {

			navigationData.PositionSource.ValueChanged -= OnRawPositionChanged;

			// The monitor arguments must match the ones used in the constructor, or the handlers
			// would stay attached to different monitors.
			navigationData.GetHeadingMonitor(precise ? 1 : 2).ValueChanged -= OnDrawingDependentItemChanged;
			navigationData.GetSpeedMonitor(precise ? 2 : 5).ValueChanged -= OnDrawingDependentItemChanged;
			navigationData.GetHorizontalAccuracyMonitor(25).ValueChanged -= OnDrawingDependentItemChanged;

			base.Dispose();
		}

		private void OnRawPositionChanged(object sender, EventArgs e) {
			// A change between known and unknown always needs a redraw, whatever the distance,
			// because the symbol appears or disappears.
			bool postionUsedAboutToChange = ((navigationData.Position == EarthPosition.Unknown) && (lastPosition != EarthPosition.Unknown)) ||
				((navigationData.Position != EarthPosition.Unknown) && (lastPosition == EarthPosition.Unknown));

			// Only moves of at least one threshold are taken as the new reference; smaller moves
			// are ignored and the reference is not updated, so slow drift builds up until it
			// crosses the threshold.
			if (postionUsedAboutToChange || (GreatCircle.CalculateDistance(lastPosition, navigationData.Position) >= movementThreshold)) {
				lastPosition = navigationData.Position;
				OnDrawingDependentItemChanged(sender, e);
			}
		}

		// Notification that tapping on the aircraft symbol is a request to look at GPS Status page.
		protected virtual void OnAircraftClick(EventArgs e) {
			if (AircraftClick != null) {
				AircraftClick(this, e);
			}
		}

		public event EventHandler AircraftClick;

		// notification that aircraft is being displays off screen and an arrow is being drawn.
		protected virtual void OnGetArrowBounds(GetFollowBoundsEventArgs e) {
			if (GetArrowBounds != null) {
				GetArrowBounds(this, e);
			}
		}

		public event EventHandler<GetFollowBoundsEventArgs> GetArrowBounds;

		// Notification that some dragging completed so that simulator needs new data.
		protected virtual void OnSimulatorManipulated(EventArgs e) {
			if (SimulatorManipulated != null) {
				SimulatorManipulated(this, e);
			}
		}

		public event EventHandler SimulatorManipulated;

		// record the positions touch pans for later recording in the completed event
		public override void TouchPanStarted(PointF startPoint) {

			draggingPositions.Clear();
			// If neither the symbol nor the trajectory handle was hit, draggingMode is left as it
			// was and is only reset when the pan stops.
			if (GraphicsExtensions.Contains(aircraftBounds, startPoint)) {
				draggingMode = 1;
			}
			else if (PolygonUtilities.CalculateDistance(startPoint, trajectoryPoint) <= (ScaledRendering.HitTestSize / 2)) {
				draggingMode = 2;
			}

			draggingPosition = startPoint;
			RequestRedraw();
		}

		// complete changes to dragged aircraft
		public override void TouchPanMoved(PointF currentPoint, PointF delta, int numberOfTouches) {
			if (currentPoint != draggingPosition) {
				draggingPosition = currentPoint;

				if (draggingMode == 1) {
					// remember last touch points so that heading can be calculated when dragging completes
					draggingPositions.Add(draggingPosition);
					// Only the last 20 points are kept, so heading reflects recent motion rather
					// than the whole path.
					while (draggingPositions.Count > 20) {
						draggingPositions.RemoveAt(0);
					}
				}
				RequestRedraw();
			}
		}

		// finish off the dragging of the window or clear any dragging state.
		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches) {

			// The cast assumes a simulator provider; WouldLikeGesture only claims pans when the
			// provider is a GpsSimulator.
			GpsSimulator simulator = (GpsSimulator) gpsServices.GpsProvider;

			if (draggingMode == 1) {
				// Set the position
				EarthPosition draggedPosition = LocalToWorldPlatform(Map.Projection, draggingPosition);
				// Heading comes from the oldest and newest of the kept touch points, so it follows
				// the direction of the last part of the drag.
				if (draggingPositions.Count >= 2) {
					// Set the heading
					simulator.Aircraft.Heading = (float) (PolygonUtilities.GetAngleBetween(draggingPositions[0], draggingPositions[draggingPositions.Count - 1]) + Map.Projection.Rotation);
				}
				simulator.Aircraft.Position = draggedPosition;
			}
			else if (draggingMode == 2) {
				// calculate heading
				simulator.Aircraft.Heading =
					(float) (PolygonUtilities.GetAngleBetween(Map.Projection.WorldToLocalPlatform(navigationData.Position), finalPoint) + Map.Projection.Rotation);

				// calculate speed, do not adjust for wind
				double distanceMiles = GreatCircle.CalculateDistance(navigationData.Position, Map.Projection.LocalToWorldPlatform(finalPoint));
				// Speed is the dragged distance divided by 10 and scaled by 60, the same tenth
				// used for the trajectory spacing, capped at 500; e.g. a drag covering 2 miles
				// gives 2 / 10 * 60 = 12.
				simulator.Aircraft.Speed = Math.Min((float) (distanceMiles / 10) * 60, 500);
				// Wind adjustment is switched off so the aircraft moves at exactly the speed the
				// drag chose.
				simulator.Aircraft.AdjustForWind = false;
			}

			// notification that we have completed the gesture
			OnSimulatorManipulated(EventArgs.Empty);

			draggingMode = 0;
			RequestRedraw();
		}

		protected virtual void OnArrowClick(EventArgs e) {
			if (ArrowClick != null) {
				ArrowClick(this, e);
			}
		}

		public event EventHandler ArrowClick;

		// tap on symbol must hit test either the arrow or the aircraft
		public override void TouchTap(PointF point) {
			Point location = new Point((int) Math.Round(point.X), (int) Math.Round(point.Y));
			// The arrow is tested first, so it takes the tap when both areas overlap.
			if (arrowBounds.Contains(location)) {
				OnArrowClick(EventArgs.Empty);
			} else if (HitTestAircraft(point)) {
				OnAircraftClick(EventArgs.Empty);
			} else {
				base.TouchTap(point);
			}
		}

		// Method sued by the overlay to determine if the map control would like a gesture
		// to be passed to it
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data) {
			Point ilocation = new Point((int) Math.Round(location.X), (int) Math.Round(location.Y));

			if (type == MapGestureType.Tap) {
				if (arrowBounds.Contains(ilocation)) {
					return true;
				}
				if (HitTestAircraft(location)) {
					return true;
				}
			} else if (type == MapGestureType.Pan) {
				// this is purely for dragging the simulators aircraft presently!
				if (gpsServices.GpsProvider is GpsSimulator) {

					if (aircraftBounds.Contains(ilocation)) {
						// dragging aircraft
						return true;
					}
					if (PolygonUtilities.CalculateDistance(trajectoryPoint, location) <= (ScaledRendering.HitTestSize / 2)) {
						// dragging trajectory for speed and heading
						return true;
					}
				}
			}

			return base.WouldLikeGesture(type, location, data);
		}

		// Hit tests the aircraft
		private bool HitTestAircraft(PointF location) {
			// Empty bounds mean the symbol was not drawn on the last pass, so a tap cannot hit it.
			if (aircraftBounds != Rectangle.Empty) {
				Point dataCenter = new Point(aircraftBounds.X + (aircraftBounds.Width / 2), aircraftBounds.Y + (aircraftBounds.Height / 2));
				// The hit area is a circle of half the bounds width around the symbol centre, so
				// the rectangle's corners do not count.
				if (PolygonUtilities.CalculateDistance(dataCenter, location) <= (int) (aircraftBounds.Width * 0.5)) {
					return true;
				}
			}
			return false;
		}

		// Notification the non position dependencies for this part of the map display have changed.
		private void OnDrawingDependentItemChanged(object sender, EventArgs e) {

			RequestRedraw();
		}

		// Draw the overlay.
		protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing) {

			RectangleF clientArea = projection.GetClientBoundsInPlatformCoordinates();
			float pixelSize = ScaledRendering.MMPrecise(0.3f);
			// The threshold is the ground distance covered by about 0.3 mm on screen at the
			// current zoom, so position updates smaller than that do not trigger redraws.
			movementThreshold = GreatCircle.CalculateDistance(projection.LocalToWorldPlatform(new PointF(clientArea.X, clientArea.Y)),
				projection.LocalToWorldPlatform(new PointF(clientArea.X + pixelSize, clientArea.Y + pixelSize)));

			// default values to empty for later conditional true
			aircraftBounds = Rectangle.Empty;
			arrowBounds = Rectangle.Empty;

			// cannot draw symbol or arrow if position unknown
			if (navigationData.Position == EarthPosition.Unknown) {
				return;
			}

			// position is either last known or where user is dragging
			EarthPosition aircraftPosition = draggingMode == 1 ? projection.LocalToWorldPlatform(draggingPosition) : navigationData.Position;
			PointF symbolPoint = WorldToLocalPlatform(projection, aircraftPosition);

			// heading is either last value obtained or last user chosen
			float heading;
			if (draggingMode == 1) {
				if (draggingPositions.Count >= 2) {
					heading = PolygonUtilities.GetAngleBetween(draggingPositions[0], draggingPositions[draggingPositions.Count - 1]) + projection.Rotation;
				}
				else {
					heading = (float) navigationData.Heading;
				}
			}
			else if (draggingMode == 2) {
				heading = (float) (PolygonUtilities.GetAngleBetween(symbolPoint, draggingPosition) + projection.Rotation);
			}
			else {
				heading = navigationData.Heading;
			}

			// Cleared so the trajectory handle is at the empty point whenever no trajectory is
			// drawn.
			trajectoryPoint = PointF.Empty;
			// Draw trajectory only if heading known or trajectory being dragged.
			if (!Single.IsNaN(navigationData.Heading) || draggingMode == 2) {

				// What distance do we draw the waypoints at?

				double trajectoryDistance = double.NaN;
				if (draggingMode == 2) {
					// Distance varies depending on how far we have dragged.
					trajectoryDistance = GreatCircle.CalculateDistance(aircraftPosition, projection.LocalToWorldPlatform(draggingPosition)) / 10;
				}
				else if (options.TrajectoryDisplay == TrajectoryDisplayType.TimeAhead) {
					trajectoryDistance = (navigationData.Speed) / 60;
				}
				else if (options.TrajectoryDisplay == TrajectoryDisplayType.DistanceAhead) {
					trajectoryDistance = FormattingOptions.Default.ConvertDistanceBack(1);
				}

				if (!double.IsNaN(trajectoryDistance) && trajectoryDistance > 0) {

					// Points are placed at 2, 5 and 10 times the base distance; with TimeAhead the
					// base is the distance covered in one minute, so the points mark 2, 5 and 10
					// minutes ahead.
					PointF trajectoryPoint1 = projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition, heading, trajectoryDistance * 2));
					PointF trajectoryPoint2 = projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition, heading, trajectoryDistance * 5));
					PointF trajectoryPoint3 = projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition, heading, trajectoryDistance * 10));

					// Trajectory dot size is 4% of the symbol size in pixels.
					float size = options.SymbolSizeInches * ScaledRendering.DotsPerInch * 0.04f;
					// At 15 or below, and when speed is unknown, only the first two points are
					// drawn, and the outermost drawn point becomes the drag handle.
					if (!Single.IsNaN(navigationData.Speed) && navigationData.Speed <= 15.0f) {
						AircraftRendering.DrawTrajectoryPoints(context, options, symbolPoint, new PointF[] { trajectoryPoint1, trajectoryPoint2 }, size);
						trajectoryPoint = trajectoryPoint2;
					}
					else {
						AircraftRendering.DrawTrajectoryPoints(context, options, symbolPoint, new PointF[] { trajectoryPoint1, trajectoryPoint2, trajectoryPoint3 }, size);
						trajectoryPoint = trajectoryPoint3;
					}
				}
			}

			// Draw symbol if position is visible
			if (GraphicsExtensions.Contains(clientArea, projection.WorldToLocalPlatform(aircraftPosition))) {

				// Draw symbol for current position inset in viewing window.

				AircraftDisplayOptions modifiedOptions = options;

				// The heading is true, so the map rotation is removed to draw it in screen terms.
				AircraftRendering.DrawPlanAircraft(context, modifiedOptions, symbolPoint, heading - projection.Rotation);
				aircraftBounds = new Rectangle((int) Math.Round(symbolPoint.X), (int) Math.Round(symbolPoint.Y), 0, 0);
				// The rectangle extends half the symbol size in inches times DPI on each side of
				// the centre, giving a square one full symbol size wide.
				aircraftBounds.Inflate((int) (options.SymbolSizeInches * ScaledRendering.DotsPerInch * 0.5), (int) (options.SymbolSizeInches * ScaledRendering.DotsPerInch * 0.5));
			}

			// Determine the bounds over which an off screen aircraft symbol would be placed
			GetFollowBoundsEventArgs args = new GetFollowBoundsEventArgs(Rectangle.Round(clientArea));
			OnGetArrowBounds(args);
			RectangleF trimmedArea = args.FollowBounds;

			// if point is within area then no arrow is required
			if (!GraphicsExtensions.Contains(trimmedArea, (int) Math.Round(symbolPoint.X), (int) Math.Round(symbolPoint.Y))) {
				arrowBounds = DrawArrowToAircraft(context, trimmedArea, symbolPoint);
			}
		}

		// Draws an arrow that points to the current location of the aircraft if it is off screen
		private Rectangle DrawArrowToAircraft(DrawingContext context, RectangleF screenArea, PointF aircraftPosition) {

			Rectangle intersection = Rectangle.Empty;

			PointF centrePoint = new PointF(screenArea.X + (screenArea.Width / 2), screenArea.Y + (screenArea.Height / 2));

			PointF[] polygon = new PointF[] {
					new PointF(screenArea.X, screenArea.Y),
					new PointF(screenArea.Right, screenArea.Y),
					new PointF(screenArea.Right, screenArea.Bottom),
					new PointF(screenArea.X, screenArea.Bottom) };

			// is the viewing area outside the ownship symbol
			// iterate the polygon relevant to the rectange of the view area
			// find where the displayed area intersect the ownship symbol outside bounds
			// offset in window by the radius of the ownship symbol.
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++) {

				PointF p1 = polygon[i];
				PointF p2 = polygon[j];

				PointF intersect;
				// The first edge crossed by the line from the centre to the aircraft gives where
				// the arrow tip sits.
				if (PolygonUtilities.DoLinesIntersect(p1, p2, centrePoint, aircraftPosition, out intersect)) {

					return DrawArrowToAircraft(context, centrePoint, intersect, aircraftPosition);
				}
			}

			// not visible (should not get here)
			return intersection;
		}

		// Draw the arrow once the intersection has been detected.
		private Rectangle DrawArrowToAircraft(DrawingContext context, PointF centrePoint, PointF intersection, PointF aircraftPoint) {

			// start with the around the arrow tip
			// later expand to include line and polyline content
			arrowBounds = new Rectangle((int) intersection.X, (int) intersection.Y, 0, 0);

			// angle in degrees
			float angle = PolygonUtilities.GetAngleBetween(centrePoint, intersection);

			// Draw the arrow pointing out from the intersect
			float radius = options.SymbolSizeInches * ScaledRendering.DotsPerInch;
			// The vertices sit at angles 135 to 225 degrees from the outward direction, so the tip
			// points toward the aircraft and the body folds back into the screen.
			PointF[] arrow = new PointF[] {
				PolygonUtilities.GetCirclePoint(intersection,  radius, angle + 190),
				PolygonUtilities.GetCirclePoint(intersection, radius * 0.5, angle + 200),
				PolygonUtilities.GetCirclePoint(intersection, radius * 0.65, angle + 225 ),
				intersection,
				PolygonUtilities.GetCirclePoint(intersection, radius * 0.65,  angle + 135 ),
				PolygonUtilities.GetCirclePoint(intersection, radius * 0.5,  angle + 160 ),
				PolygonUtilities.GetCirclePoint(intersection,  radius, angle + 170 )
			};

			// Draw border in outline colour
			float lineThickness = radius / 22;
			// create pens to use for the draw
			PelroZoPen pen = new PelroZoPen(options.OutlineColor, lineThickness);
			PelroZoPen docPen = new PelroZoPen(options.FillColor, lineThickness * 2.5f);

			// Without solid fill a wide fill-colour stroke gives a halo, and the thin outline
			// stroke is then drawn on top.
			if (!options.SolidFill) {
				context.DrawPolygon(arrow, null, docPen);
			}
			else {
				context.DrawPolygon(arrow, new PelroZoSolidBrush(options.FillColor), null);
			}
			context.DrawPolygon(arrow, null, pen);

			// arrow to be hit tested within its entire area, not merely at the vertices
			foreach (PointF point in arrow) {
				// The union of all vertices makes a rectangle that covers the whole arrow.
				arrowBounds = Rectangle.Union(arrowBounds, new Rectangle((int) point.X, (int) point.Y, 0, 0));
			}

			// draw distance to location just outside the tip
			string distanceText = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(Map.Projection.LocalToWorldPlatform(aircraftPoint), Map.Projection.LocalToWorldPlatform(intersection)));

			using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular)) {

				Size stringSize = context.MeasureText(distanceText, font);

				// The text is centred 1.2 radii back from the tip, behind the arrow body.
				PointF centreTextPoint = PolygonUtilities.GetCirclePoint(intersection, radius * 1.2, angle + 180);

				// enlarge in direction of text path as approximation to account for angle for text compensation
				int textOffset = (int) (Math.Sin(angle * ((float) Math.PI / 180)) * stringSize.Width * 0.5);
				centreTextPoint.X = centreTextPoint.X - textOffset;

				// position baseline above or below arrow depending on the sign 
				int verticalOffset = (int) (Math.Cos(angle * ((float) Math.PI / 180)) * stringSize.Height * 0.5);
				centreTextPoint.Y = centreTextPoint.Y + verticalOffset;

				Rectangle bounds = new Rectangle((int) centreTextPoint.X - stringSize.Width / 2, (int) centreTextPoint.Y - stringSize.Height / 2, stringSize.Width, stringSize.Height);

				// draw distance text half way between bounds of screen area and ownship symbol area.
				context.DrawText(distanceText, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, options.OutlineColor, options.FillColor);
			}

			return arrowBounds;
		}
	}
}
