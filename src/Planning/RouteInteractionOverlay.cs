/*
 * Draws a trip's journeys on the map as filled route bands with turningpoint dots, and turns taps
 * and pans on them into route edits on the Trip, Journey and leg objects it was given. Each Draw
 * pass clears and refills the leg polygons and turningpoint rectangles that HitTest,
 * GetHotElementAt and the touch handlers search, so hit testing reflects the last drawn frame and
 * finds nothing before the first one. Taps build a route by snapping to nearby map waypoints and
 * extending the selected journey from the selected turningpoint. A pan that starts on a
 * turningpoint or leg shows a rubber-band preview and, when it stops, moves the point or splits
 * the leg. While a GPS device is open, dragging is unlocked only on a leg that a tap has given a
 * statistics highlight, which a timer removes after ten seconds.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Garvelix.PelroZo.Planning
{
	class RouteInteractionOverlay : MapOverlay
	{

		#region Constructors

		/// <summary>
		/// penetrationData and navigationServices may be null, and every use of them below is
		/// guarded. Each event subscribed here is removed again in Dispose, which must be called so
		/// the services stop holding and redrawing this overlay.
		/// </summary>
		public RouteInteractionOverlay(
				PlanningServices planningServices, Trip trip, DataManager dataManager,
				PenetrationData penetrationData, WarningThresholdOptions planningThresholdOptions,
				NavigationServices navigationServices, WeatherTimeService timeService)
		{
			this.planningServices = planningServices;
			this.trip = trip;
			this.dataManager = dataManager;
			this.penetrationData = penetrationData;
			this.planningThresholdOptions = planningThresholdOptions;
			this.navigationServices = navigationServices;

			this.Layer = 20;

			// Both lists are filled in draw order, so a later entry lies on top of an earlier one;
			// the lookups search them backwards for that reason.
			routeLegPolygons = new List<KeyValuePair<RhumbLineLeg, PointF[]>>();
			turningpointRectangles = new List<KeyValuePair<Turningpoint, RectangleF>>();

			// A journey change also re-checks the selection, while every other source only needs a
			// redraw.
			trip.AnyJourneyChanged += OnAnyJourneyChanged;
			planningServices.LocalFlightChanged += OnDependentItemChanged;

			if (penetrationData != null)
			{
				penetrationData.DataChanged += OnDependentItemChanged;
			}

			if (navigationServices != null)
			{
				navigationServices.GpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
				navigationServices.CourseGuard.CourseChanged += OnDependentItemChanged;
				navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged += OnDependentItemChanged;
			}
		}

		#endregion // Constructors

		#region Members

		PlanningServices planningServices;
		Trip trip;
		DataManager dataManager;
		PenetrationData penetrationData;
		WarningThresholdOptions planningThresholdOptions;
		/// <summary>
		/// The turningpoint the next tapped waypoint extends the route from; read and written
		/// through SelectedTurningpoint so that changes redraw.
		/// </summary>
		Turningpoint selectedTurningpoint;
        NavigationServices navigationServices;

		/// <summary>
		/// Screen polygon of each visible leg, widened to at least the hit-test size, rebuilt by
		/// DrawRoute on every frame.
		/// </summary>
		List<KeyValuePair<RhumbLineLeg, PointF[]>> routeLegPolygons;
		/// <summary>
		/// Screen rectangle of each drawn turningpoint, enlarged to the hit-test size, rebuilt by
		/// DrawTurningpoints on every frame.
		/// </summary>
		List<KeyValuePair<Turningpoint, RectangleF>> turningpointRectangles;

		RectangleF startInformationBounds;
		RectangleF finishInformationBounds;

		/// <summary>
		/// Drag state set by TouchPanStarted and cleared by TouchPanStopped. When a turningpoint is
		/// found under the finger, draggingLeg is not looked up, so the point takes precedence over
		/// the leg beneath it.
		/// </summary>
		RhumbLineLeg draggingLeg;
		/// <summary>
		/// The leg whose statistics or unlock hint is drawn; legHighlightType tells which, and the
		/// timer clears it.
		/// </summary>
		RhumbLineLeg highlightLeg;
		LegHighlightType legHighlightType;
		Turningpoint draggingTurningpoint;

		/// <summary>
		/// Position of the finger during a drag, snapped while moving, from which
		/// DrawDraggingHighlights draws the preview and TouchPanStopped applies the edit.
		/// </summary>
		EarthPosition targetPosition;
		/// <summary>
		/// Created on the first highlight and reused; it fires ten seconds after the latest
		/// highlight.
		/// </summary>
		IndependentTimer legHighlightTimer;

		#endregion // Members

        #region Events

        public event EventHandler<EarthPositionEventArgs> ShowInformation;

        #endregion // Events

		#region Properties

	    private EarthPosition hiddenAirfieldPosition = EarthPosition.Unknown;
        /// <summary>
        /// Position of the start or finish airfield whose information box is being dragged; Unknown
        /// means no such drag is in progress.
        /// </summary>
        private EarthPosition draggingAirfieldPosition = EarthPosition.Unknown;

		Turningpoint SelectedTurningpoint
		{
			get { return selectedTurningpoint; }
			// Redraws only on a real change, so setting the same value again costs nothing.
			set
			{
				if (value != selectedTurningpoint)
				{
					selectedTurningpoint = value;
					RequestRedraw();
				}
			}
		}

		#endregion // Properties

		#region Methods

		public override void Dispose()
		{
			// Mirrors the constructor's subscriptions with the same null checks, so each handler
			// added there is removed here.
			trip.AnyJourneyChanged -= OnAnyJourneyChanged;
			planningServices.LocalFlightChanged -= OnDependentItemChanged;

			if (penetrationData != null)
			{
				penetrationData.DataChanged -= OnDependentItemChanged;
			}

			if (navigationServices != null)
			{
				navigationServices.GpsServices.DeviceStateChanged -= OnGpsDeviceStateChanged;
				navigationServices.CourseGuard.CourseChanged -= OnDependentItemChanged;
				navigationServices.ExtendedCentrelinePlotter.SelectedApproachChanged -= OnDependentItemChanged;
			}

			base.Dispose();
		}

		protected virtual void OnShowInformation(EarthPositionEventArgs e)
		{
			if (ShowInformation != null)
			{
				ShowInformation(this, e);
			}
		}

		void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
		    // Losing or gaining the GPS device switches between planning and flight behaviour, so
		    // any half-built selection is dropped.
		    SelectedTurningpoint = null;
		    this.hiddenAirfieldPosition = EarthPosition.Unknown;
		    this.hiddenAirfieldTime = 0;
		}

		void OnAnyJourneyChanged(object sender, EventArgs e)
		{
			// The highlighted leg may no longer exist after the change, so the highlight is
			// dropped rather than kept on a stale leg.
			highlightLeg = null;

			if (SelectedTurningpoint != null)
			{
				bool found = false;

				// The break leaves only the inner loop; the remaining journeys are still scanned,
				// which changes nothing once found is true.
				foreach (Journey journey in trip.Journeys)
				{
					foreach (Turningpoint turningpoint in journey.GetWaypoints())
					{
						if (turningpoint == selectedTurningpoint)
						{
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					SelectedTurningpoint = null;
				}
			}

			// A journey with a start but no legs gets its start selected, so that the next tapped
			// waypoint extends the route from there.
			if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown &&
				trip.SelectedJourney.Legs.Count == 0 &&
				SelectedTurningpoint == null)
			{
				SelectedTurningpoint = trip.SelectedJourney.Start;
			}

			// Redraws in every case, even when the selection stayed the same.
			OnDependentItemChanged(sender, e);
		}

		#region Overrides

		/// <summary>
		/// Both a turningpoint and the leg beneath it can be returned, turningpoint first, taken
		/// from the shapes of the last drawn frame.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> list = new List<object>();

			Turningpoint turningpoint = GetTurningpointAtLocation(point);
			if (turningpoint != null)
			{
				list.Add(turningpoint);
			}

			RhumbLineLeg leg = GetLegAtLocation(point);
			if (leg != null)
			{
				list.Add(leg);
			}

			return list;
		}

		/// <summary>
		/// Priority is turningpoint, then leg, then a map waypoint within snapping distance, then
		/// whatever the base overlay reports.
		/// </summary>
		protected internal override object GetHotElementAt(PointF point)
		{
			Turningpoint turningpoint = GetTurningpointAtLocation(point);
			if (turningpoint != null)
			{
				return turningpoint;
			}

			RhumbLineLeg leg = GetLegAtLocation(point);
			if (leg != null)
			{
				return leg;
			}

			object snappedObject;
			// The trip is passed, so the snap can land on a trip turningpoint; that object is
			// returned only when it is a Waypoint.
			SnapPosition(Map, trip, LocalToWorldPlatform(Map.Projection, point), out snappedObject);

			if (snappedObject != null)
			{
				Waypoint waypoint = snappedObject as Waypoint;
				if (waypoint != null)
				{
					return waypoint;
				}
			}

			return base.GetHotElementAt(point);
		}

		public override void TouchDoubleTap(PointF point)
		{
			RhumbLineLeg leg = GetLegAtLocation(point);

			if (leg != null && leg.Journey != null)
			{
				ShowLegProperties(leg);
			}
		}

		void ShowLegProperties(RhumbLineLeg leg)
		{
		}

		/// <summary>
		/// Cases are tried in order and each one that applies ends the tap. The snap passes no
		/// trip, so only waypoints rendered on the primary map count as targets, and searchPosition
		/// is the waypoint's position or, when nothing is close enough, the raw touch position.
		/// </summary>
		public override void TouchTap(PointF point)
		{
			object snappedObject;
			EarthPosition searchPosition = SnapPosition(Map, null, LocalToWorldPlatform(Map.Projection, point), out snappedObject);
			Waypoint targetWaypoint = snappedObject as Waypoint;

			// An empty journey takes a tapped waypoint as its start and selects it, so that the
			// following taps add legs.
			if (trip.SelectedJourney.Start.Position == EarthPosition.Unknown && targetWaypoint != null)
			{
				trip.SelectedJourney.Start.Position = searchPosition;
				SelectedTurningpoint = trip.SelectedJourney.Start;
				return;
			}

			if (SelectedTurningpoint != null && targetWaypoint != null)
			{
				// ExtendRoute's result becomes the new selection, so successive waypoint taps
				// chain leg after leg; a result that is not a Turningpoint clears the selection.
				SelectedTurningpoint = RouteCreationServices.ExtendRoute(
					trip.SelectedJourney, dataManager, searchPosition, planningThresholdOptions, false) as Turningpoint;
				return;
			}

			// Tapping open map with a selection ends route building, and a journey that still has
			// only its start loses that start too.
			if (SelectedTurningpoint != null && targetWaypoint == null)
			{
				SelectedTurningpoint = null;

				if (trip.SelectedJourney.Legs.Count == 0)
				{
					trip.SelectedJourney.Start.Position = EarthPosition.Unknown;
				}

				return;
			}

			// This point is reached only with nothing selected, or with a selection but no
			// waypoint tapped, which the cases above have already handled.
			Turningpoint turningpoint = GetTurningpointAtLocation(point);

			// Select the proper current journey first
			if (turningpoint != null && turningpoint.Journey != null && (trip.SelectedJourney != turningpoint.Journey))
			{
				if (trip.Journeys.Contains(turningpoint.Journey))
				{
					trip.SelectedJourney = turningpoint.Journey;
					return;
				}
			}

			RhumbLineLeg leg = GetLegAtLocation(point);

			if (leg != null && leg.Journey != null && (trip.SelectedJourney != leg.Journey))
			{
				if (trip.Journeys.Contains(leg.Journey))
				{
					trip.SelectedJourney = leg.Journey;
					return;
				}
			}

			// Actually do what needs to be done here
			if (turningpoint != null && turningpoint.RouteStartingFrom == null)
			{
				SelectedTurningpoint = turningpoint;
			}
			else if (leg != null)
			{
				ProcessTapOnLeg(leg);
			}
			else if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(point))
			{
				OnShowInformation(new EarthPositionEventArgs(trip.SelectedJourney.Start.Position));
			}
			else if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(point))
			{
				OnShowInformation(new EarthPositionEventArgs(trip.SelectedJourney.FinishPosition));
			}
			else
			{
				if (SelectedTurningpoint != null)
				{
					SelectedTurningpoint = null;
				}

				// Same undo as above for a journey that holds nothing but a start.
				if (trip.SelectedJourney.Start.Position != EarthPosition.Unknown &&
					trip.SelectedJourney.Legs.Count == 0)
				{
					trip.SelectedJourney.Start.Position = EarthPosition.Unknown;
				}
			}
		}

		void RemoveLegHighlight()
		{
			if (legHighlightTimer != null)
			{
				legHighlightTimer.Stop();
			}

			highlightLeg = null;
			RequestRedraw();
		}

		/// <summary>
		/// Stop followed by Start restarts the countdown, so each new highlight gets the full ten
		/// seconds even if the timer was already running.
		/// </summary>
		void ShowLegHighlight(RhumbLineLeg leg, LegHighlightType highlightType)
		{
			highlightLeg = leg;
			legHighlightType = highlightType;
			RequestRedraw();

			if (legHighlightTimer == null)
			{
				legHighlightTimer = new IndependentTimer(TimeSpan.FromSeconds(10));
				legHighlightTimer.Tick += OnLegHighlightTimerTick;
			}

			legHighlightTimer.Stop();
			legHighlightTimer.Start();
		}

		/// <summary>
		/// A tap shows the leg's statistics, which in flight also unlock dragging the leg and its
		/// points; a tap on the leg showing them takes them away.
		/// </summary>
		void ProcessTapOnLeg(RhumbLineLeg leg)
		{
			// A second tap on the leg already showing its statistics turns them off; any other
			// tap, including one on a leg that only shows the unlock hint, shows the statistics.
			if (highlightLeg == leg && legHighlightType == LegHighlightType.Statistics)
			{
				RemoveLegHighlight();
			}
			else
			{
				ShowLegHighlight(leg, LegHighlightType.Statistics);
			}
		}

		void OnLegHighlightTimerTick(object sender, EventArgs e)
		{
			// Stopping on the first tick makes the timer one-shot until ShowLegHighlight starts it
			// again.
			legHighlightTimer.Stop();

			if (highlightLeg != null)
			{
				highlightLeg = null;
				RequestRedraw();
			}
		}
        
		public static EarthPosition SnapPosition(MapControl map, Trip trip, EarthPosition position)
		{
			object snappedObject;
			return SnapPosition(map, trip, position, out snappedObject);
		}

		/// <summary>
		/// Compares screen distances from the position to the centre of every rendered waypoint's
		/// hit-test bounds and, when a trip is given, to each of its turningpoints. An aerodrome
		/// within 0.15 inches wins even when another item is nearer: with an aerodrome 0.1 in away
		/// and a turningpoint 0.02 in away, the aerodrome is returned. Otherwise the nearest item
		/// within 0.15 inches wins. With nothing that close, or no primary map, the input position
		/// comes back unchanged and snappedObject stays null.
		/// </summary>
		public static EarthPosition SnapPosition(MapControl map, Trip trip, EarthPosition position, out object snappedObject)
		{
			snappedObject = null;

			if (map.PrimaryMap != null)
			{
				const float SNAPPROXIMITYINCHES = 0.15f;

				float minimumDistance = float.MaxValue;
				float minimumAerodromeDistance = float.MaxValue;

				PointF point = WorldToLocalPlatform(map.PrimaryMap.Job.Projection, position);
				EarthPosition snapPosition = EarthPosition.Unknown;
				EarthPosition aerodromeSnapPosition = EarthPosition.Unknown;

				object snapObject = null;
				Aerodrome snapAerodrome = null;

				foreach (KeyValuePair<Garvelix.Mapping.Entity, EntityRenderResult> info in map.PrimaryMap.EntityRenderResults)
				{
					Waypoint waypoint = info.Key as Waypoint;
					if (waypoint != null)
					{
						RectangleF bounds = info.Value.HitTestBounds;
						PointF positionPoint = new PointF(bounds.X + info.Value.HitTestBounds.Width / 2, info.Value.HitTestBounds.Y + info.Value.HitTestBounds.Height / 2);

						float distance = PolygonUtilities.CalculateDistance(point, positionPoint);
						if (distance < minimumDistance)
						{
							minimumDistance = distance;
							snapPosition = waypoint.Position;
							snapObject = waypoint;
						}

						// Aerodromes are tracked separately from the overall nearest so that they
						// can take priority in the threshold checks below.
						if (waypoint is Aerodrome && distance < minimumAerodromeDistance)
						{
							minimumAerodromeDistance = distance;
							aerodromeSnapPosition = waypoint.Position;
							snapAerodrome = (Aerodrome)waypoint;
						}
					}
				}

				if (trip != null)
				{
					foreach (Journey journey in trip.Journeys)
					{
						foreach (Turningpoint turningpoint in journey.GetWaypoints())
						{
							PointF positionPoint = WorldToLocalPlatform(map.Projection, turningpoint.Position);
							float distance = PolygonUtilities.CalculateDistance(point, positionPoint);

							if (distance < minimumDistance)
							{
								minimumDistance = distance;
								snapPosition = turningpoint.Position;
								snapObject = turningpoint;
							}
						}
					}
				}

	            if (minimumAerodromeDistance < Garvelix.PelroZo.Drawing.ScaledRendering.Inches(SNAPPROXIMITYINCHES))
                {
                    position = aerodromeSnapPosition;
                    snappedObject = snapAerodrome;
                }
                else if (minimumDistance < Garvelix.PelroZo.Drawing.ScaledRendering.Inches(SNAPPROXIMITYINCHES))
                    {
	                    position = snapPosition;
	                    snappedObject = snapObject;
	                }
			}

			return position;
		}

		/// <summary>
		/// All edits sit inside one bulk change on the owning trip, so listeners see a single
		/// change. A turningpoint with no journey is left alone.
		/// </summary>
		static void MoveTurningpoint(Turningpoint turningpoint, EarthPosition newPosition)
		{
			Journey ownerJourney = turningpoint.Journey;

			if (ownerJourney == null)
			{
				return;
			}

			Trip ownerTrip = ownerJourney.Trip;
			ownerTrip.BeginBulkChanges();

			// Dropping the point onto the far end of either adjacent leg collapses that leg, so
			// the turningpoint is deleted instead of moved.
			if ((turningpoint.RouteStartingFrom != null && turningpoint.RouteStartingFrom.Finish.Position == newPosition) ||
				(turningpoint.RouteFinishingAt != null && turningpoint.RouteFinishingAt.Start.Position == newPosition))
			{
				// Delete the leg we dropped the turningpoint onto
				ownerJourney.DeleteTurningpoint(turningpoint, true);

				// A journey left without legs is removed when the trip has others. Example: with
				// journeys [A, B, C] and B removed from index 1, index becomes 0, the list is [A,
				// C], and A's last leg is re-attached to C's start.
				if (ownerJourney.Legs.Count == 0 && ownerTrip.Journeys.Count > 1)
				{
					int index = ownerTrip.Journeys.IndexOf(ownerJourney);
					ownerTrip.RemoveJourney(ownerJourney);

					// Detach the previous journey from the next journey
					index--;
					if (index >= 0 && index < (ownerTrip.Journeys.Count - 1))
					{
						if (ownerTrip.Journeys.Count > 1)
						{
							ownerTrip.Journeys[index].Legs[ownerTrip.Journeys[index].Legs.Count - 1].Finish.Position =
								ownerTrip.Journeys[index + 1].Start.Position;
						}
					}
				}
			}
			else
			{
				EarthPosition oldPosition = turningpoint.Position;
				turningpoint.Position = newPosition;

				// A journey start that sits on the previous journey's last finish moves that
				// finish with it. In the recursive call the comparison with oldPosition fails,
				// because this start has already moved, so the recursion stops after one step.
				if (turningpoint == ownerJourney.Start && ownerJourney.PreviousJourney != null &&
					ownerJourney.PreviousJourney.LastLeg != null && ownerJourney.PreviousJourney.LastLeg.Finish.Position == oldPosition)
				{
					MoveTurningpoint(ownerJourney.PreviousJourney.Legs[ownerJourney.PreviousJourney.Legs.Count - 1].Finish, newPosition);
				}

				// The same link in the other direction: a journey's last finish drags the next
				// journey's start along when both sat on the same position.
				if (ownerJourney.LastLeg != null && turningpoint == ownerJourney.LastLeg.Finish && ownerJourney.NextJourney != null &&
					ownerJourney.NextJourney.Legs.Count != 0 && ownerJourney.NextJourney.Start.Position == oldPosition)
				{
					MoveTurningpoint(ownerJourney.NextJourney.Start, newPosition);
				}
			}

			ownerTrip.EndBulkChanges();
		}

		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{

		    // Ending a drag of an airfield information box changes no route; it only clears the
		    // drag state and redraws.
		    if (draggingAirfieldPosition != EarthPosition.Unknown)
            {
                if (this.hiddenAirfieldTime == 1)
                {
                    this.hiddenAirfieldTime = System.Environment.TickCount;
                    this.hiddenAirfieldPosition = draggingAirfieldPosition;
                }

		        this.draggingAirfieldPosition = EarthPosition.Unknown;
                RequestRedraw();
                return;
            }
                
			// The trip is passed here, so a drop close to another turningpoint takes its exact
			// position, which is what lets MoveTurningpoint recognise a drop onto a neighbour.
			targetPosition = SnapPosition(Map, trip, LocalToWorldPlatform(Map.Projection, finalPoint));

			Turningpoint turningpoint = draggingTurningpoint;
			RhumbLineLeg leg = draggingLeg;

			// The drag fields are cleared before the edit, so redraws triggered by the route
			// change no longer hide the dragged items or draw the preview.
			draggingTurningpoint = null;
			draggingLeg = null;

			if (turningpoint != null)
			{
				MoveTurningpoint(turningpoint, targetPosition);
			}
			else if (leg != null)
			{
				if (leg.Journey == null)
				{
					return;
				}

				// A drop on either end of the leg would create a zero-length leg, so the leg is
				// split only at a different position.
				if (targetPosition != leg.Start.Position && targetPosition != leg.Finish.Position)
				{
					SplitLeg(leg, targetPosition);
				}
			}

			RequestRedraw();
		}

		/// <summary>
		/// The new turningpoint at position becomes the old leg's finish, and a new leg built from
		/// the old finish and the old leg is inserted right after it, all inside one bulk change on
		/// the journey. Returns the new turningpoint.
		/// </summary>
		Turningpoint SplitLeg(RhumbLineLeg leg, EarthPosition position)
		{
			if (leg == null)
			{
				throw new ArgumentNullException("leg");
			}

			if (leg.Journey == null)
			{
				throw new ArgumentException("leg.Journey");
			}

			if (leg.Finish == null)
			{
				throw new ArgumentException("leg.Finish");
			}

			Journey journey = leg.Journey;

			RhumbLineLeg oldLeg = leg;
			Turningpoint oldTurningpoint = oldLeg.Finish;

			Turningpoint inbetweenTurningpoint = new Turningpoint(position);

			journey.BeginBulkChanges();

			oldLeg.Finish = inbetweenTurningpoint;
			journey.Legs.Insert(journey.Legs.IndexOf(oldLeg) + 1, new RhumbLineLeg(oldTurningpoint, oldLeg));

			journey.EndBulkChanges();

			return inbetweenTurningpoint;
		}

		public override void TouchPanMoved(PointF currentPoint, PointF delta, int numberOfTouches)
		{
            // During an airfield drag only the touch point is kept; otherwise the preview target
            // is re-snapped for every move.
            if (draggingAirfieldPosition != EarthPosition.Unknown)
            {
                this.hidingAirfieldDragDistance = currentPoint;
            }
            else
            {
                targetPosition = SnapPosition(this.Map, this.trip, LocalToWorldPlatform(Map.Projection, currentPoint));                
            }

			RequestRedraw();
		}

		/// <summary>
		/// Screen distance between the dragged airfield and the touch point where the drag began.
		/// </summary>
		private float hidingAirfieldDragStartOffset = 0f;
        private PointF hidingAirfieldDragDistance;
        private int hiddenAirfieldTime = 0;

		/// <summary>
		/// Sets up one kind of drag in this order: an airfield information box, then a
		/// turningpoint, then a non-alternate leg. Any drag starts by clearing the selection, so
		/// route extension stops.
		/// </summary>
		public override void TouchPanStarted(PointF startPoint)
		{
			SelectedTurningpoint = null;

		    if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(startPoint))
            {
                draggingAirfieldPosition = trip.SelectedJourney.Start.Position;
                this.hidingAirfieldDragStartOffset =
                    PolygonUtilities.CalculateDistance(Map.Projection.WorldToLocalPlatform(draggingAirfieldPosition), startPoint);
                return;
            }

            if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(startPoint))
            {
                draggingAirfieldPosition = trip.SelectedJourney.FinishPosition;
                this.hidingAirfieldDragStartOffset =
                    PolygonUtilities.CalculateDistance(Map.Projection.WorldToLocalPlatform(draggingAirfieldPosition), startPoint);
                return;
            }

			draggingTurningpoint = GetTurningpointAtLocation(startPoint);
			if (draggingTurningpoint != null && draggingTurningpoint.Journey != null && trip.Journeys.Contains(draggingTurningpoint.Journey))
			{
				trip.SelectedJourney = draggingTurningpoint.Journey;
			}

			// With a GPS device open, a turningpoint can be dragged only while one of its two
			// adjacent legs shows statistics; otherwise the pan is ignored, and no leg drag is
			// tried either.
			if (draggingTurningpoint != null && navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
			{
				if (highlightLeg == null || legHighlightType == LegHighlightType.UnlockHint ||
					(draggingTurningpoint.RouteStartingFrom != highlightLeg && draggingTurningpoint.RouteFinishingAt != highlightLeg))
				{
					draggingTurningpoint = null;
					return;
				}
			}

			if (draggingTurningpoint == null)
			{
				draggingLeg = GetLegAtLocation(startPoint);
				if (draggingLeg != null && draggingLeg.IsAlternate)
				{
					draggingLeg = null;
				}

				// In flight, a pan on a leg that is not already showing statistics only shows the
				// unlock hint; the user must tap the leg and then drag it.
				if (draggingLeg != null && navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
				{
					if (highlightLeg != draggingLeg || legHighlightType != LegHighlightType.Statistics)
					{
						ShowLegHighlight(draggingLeg, LegHighlightType.UnlockHint);
						draggingLeg = null;
						return;
					}
				}

				if (draggingLeg != null && draggingLeg.Journey != null && trip.Journeys.Contains(draggingLeg.Journey))
				{
					trip.SelectedJourney = draggingLeg.Journey;
				}
			}

			// Starts the preview at the unsnapped touch position; TouchPanMoved snaps it from then
			// on.
			targetPosition = LocalToWorldPlatform(Map.Projection, startPoint);
			RequestRedraw();
		}

		Turningpoint GetTurningpointAtLocation(PointF location)
		{
			// Searched from the end, so the turningpoint drawn last, which lies on top, wins when
			// rectangles overlap.
			for (int index = turningpointRectangles.Count - 1; index >= 0; index--)
			{
				KeyValuePair<Turningpoint, RectangleF> pair = turningpointRectangles[index];
				if (pair.Value.Contains(location))
				{
					return turningpointRectangles[index].Key;
				}
			}

			return null;
		}

		RhumbLineLeg GetLegAtLocation(PointF location)
		{
			// Searched from the end for the same reason as turningpoints: the leg drawn last lies
			// on top.
			for (int index = routeLegPolygons.Count - 1; index >= 0; index--)
			{
				KeyValuePair<RhumbLineLeg, PointF[]> pair = routeLegPolygons[index];
				if (PolygonUtilities.PointInPolygon(pair.Value, location))
				{
					return routeLegPolygons[index].Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Claiming a pan only over information boxes, turningpoints and non-alternate legs leaves
		/// pans elsewhere to move the map. Every tap is claimed, because TouchTap also handles taps
		/// on empty map.
		/// </summary>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			if (type == MapGestureType.Pan)
			{
				if (!startInformationBounds.IsEmpty && startInformationBounds.Contains(location))
				{
					return true;
				}

				if (!finishInformationBounds.IsEmpty && finishInformationBounds.Contains(location))
				{
					return true;
				}

				Turningpoint turningpoint = GetTurningpointAtLocation(location);
				if (turningpoint != null)
				{
					return true;
				}

				RhumbLineLeg leg = GetLegAtLocation(location);
				if (leg != null && !leg.IsAlternate)
				{
					return true;
				}

				return false;
			}

			if (type == MapGestureType.Tap)
			{
				return true;
			}
			else if (type == MapGestureType.DoubleTap)
			{
				RhumbLineLeg leg = GetLegAtLocation(location);
				return leg != null && !leg.IsAlternate;
			}

			return base.WouldLikeGesture(type, location, data);
		}

		/// <summary>
		/// Legs replaced by the drag preview return true, so DrawRoute leaves them out: the dragged
		/// leg itself, or both legs that meet at the dragged turningpoint.
		/// </summary>
		bool IsLegPartOfDrag(RhumbLineLeg leg)
		{
			if (draggingLeg != null)
			{
				return leg == draggingLeg;
			}

			return draggingTurningpoint != null &&
				(leg == draggingTurningpoint.RouteFinishingAt || leg == draggingTurningpoint.RouteStartingFrom);
		}

		#endregion // Map Event Handling

		#region Drawing Helpers

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            RequestRedraw();
        }

        bool IsCurrentLeg(RhumbLineLeg leg)
        {
            // True for the leg the course guard is flying, which gets the navigation marker.
            return navigationServices != null && navigationServices.CourseGuard.Course == leg;
        }

        bool IsHotElement(object element)
        {
            return Map != null && Map.HotElement == element;
        }

        /// <summary>
        /// In a trip of more than one journey, the selected journey gets a translucent outline
        /// twice the route width while no touch is in progress. Each visible leg is then drawn and
        /// its hit polygon recorded, even when the leg is drawn as an alternate.
        /// </summary>
        void DrawRoute(DrawingContext context, MercatorProjection projection, bool printing)
		{
			float thickness = GetRouteThickness(projection.HalfMile);

			foreach (Journey journey in this.trip.Journeys)
			{
                var touchInProgress = Map != null && Map.TouchInProgress;

			    var showTextMeasurements = this.trip.Journeys.Count > 1 && journey == this.trip.SelectedJourney &&
                                           journey.Legs.Count > 0 && !touchInProgress;
                
                if (showTextMeasurements)
                {
                    // The clipping region grows to cover every leg end, so the outline is skipped
                    // when the whole journey is off screen.
                    EarthClippingRegion ecr = new EarthClippingRegion(journey.Start.Position);
                    foreach (RhumbLineLeg leg in journey.AllLegs)
                    {
                        ecr.AddRangePoint(leg.Finish.Position);
                    }

                    if (ecr.IntersectsWith(projection.ClippingRegion))
                    {
                        PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb(100, 100, 149, 237), thickness * 2f);

                        PointF[] points = new PointF[journey.Legs.Count + 1];
                        points[0] = projection.WorldToLocalPlatform(journey.Start.Position);
                        for (int index = 0; index < journey.Legs.Count; index++)
                        {
                            points[index + 1] = projection.WorldToLocalPlatform(journey.Legs[index].Finish.Position);
                        }
                        
                        context.DrawLines(pen, points);
                    }
                }

				foreach (RhumbLineLeg leg in journey.AllLegs)
				{
					if (IsLegPartOfDrag(leg))
					{
						continue;
					}

					CourseBase route = leg.CreateCourse();
					if (route.ClippingRegion.IntersectsWith(projection.ClippingRegion))
					{
						// This flag is passed as DrawRouteSegment's dragInProgress argument, so
						// legs of unselected journeys, legs drawn during a touch and the final
						// approach leg are filled at a quarter of their opacity.
						bool needsElevationApproximation = this.trip.Journeys.Count > 1
							&& journey != this.trip.SelectedJourney;
						needsElevationApproximation = needsElevationApproximation || touchInProgress;
						needsElevationApproximation = needsElevationApproximation || IsFinalApproachLeg(leg);

						if (leg.IsAlternate)
						{
							DrawAlternateRoute(context, CreateRoutePolygon(route, projection, thickness));
						}
						else
						{
							PointF[] polygon = CreateRoutePolygon(route, projection, thickness);
							// Direction markers are drawn only at a scale of 3,000,000 or less,
							// the same limit DrawTurningpoints uses.
							DrawRouteSegment(context, polygon, IsCurrentLeg(leg),
								IsHotElement(leg), false,
								projection.Scale <= 3000000, needsElevationApproximation);

							// Statistics appear on the highlighted leg, or on every leg when
							// printing.
							if (highlightLeg == leg || printing)
							{
								DrawRouteStatistics(context, projection, leg, polygon, printing);
							}
						}

						// The hit polygon is built again at no less than the hit-test size, so
						// thin routes stay easy to touch.
						routeLegPolygons.Add(
							new KeyValuePair<RhumbLineLeg, PointF[]>(
								leg, CreateRoutePolygon(route, projection, Math.Max(thickness, ScaledRendering.HitTestSize))));
					}
				}
			} // journeys
		}

		bool IsFinalApproachLeg(RhumbLineLeg leg)
		{
			// A leg counts as final approach when it finishes at the airfield of an explicitly
			// selected approach.
			if (navigationServices != null &&
				navigationServices.ExtendedCentrelinePlotter.IsExplicitApproach &&
				navigationServices.ExtendedCentrelinePlotter.SelectedApproach.Airfield.Position == leg.Finish.Position)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes the first of the leg's statistics that fits along its centreline, in a font as
		/// high as the route is wide. In flight they give the heading rather than the time.
		/// </summary>
		void DrawRouteStatistics(DrawingContext context, MercatorProjection projection, RhumbLineLeg leg, PointF[] polygon, bool printing)
		{
			// Route polygons list one edge forward in the first half and the other edge backwards
			// in the second. With three route points, indices 0, 1, 2 run along one edge and 5, 4,
			// 3 along the other, so start is the midpoint of 0 and 5 and finish the midpoint of 2
			// and 3.
			PointF start = GetIntermediatePoint(polygon[0], polygon[polygon.Length - 1]);
			PointF finish = GetIntermediatePoint(polygon[polygon.Length / 2 - 1], polygon[polygon.Length / 2]);
			float thickness = PolygonUtilities.CalculateDistance(polygon[0], polygon[polygon.Length - 1]);
			// Planning wording applies when printing or without an open GPS device.
			bool planning = printing || navigationServices == null || !navigationServices.GpsServices.IsDeviceOpen;

			using (Font font = IndependentText.CreateFontToFitHeight(context.Graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, thickness, "0"))
			{
				foreach (string text in GetRouteStatisticsStrings(leg, planning))
				{
					if (context.MeasureText(text, font).Width <= PolygonUtilities.CalculateDistance(start, finish))
					{
						// Turned a quarter from the leg's direction, the text runs along it.
						IndependentText.DrawRotatedLabel(context, font, text, GetIntermediatePoint(start, finish),
							PolygonUtilities.GetAngleBetween(start, finish) - 90, TextVAlign.Middle, PelroZoColorTable.RouteEdgeColor, true);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Yields the full distance, time and heading text first, then shorter fallbacks: planning
		/// drops the heading, then the time, while flight drops the time, then the distance. The
		/// culture's list separator gets a trailing space, so "," becomes ", ". The values are
		/// formatted when enumeration starts.
		/// </summary>
		IEnumerable<string> GetRouteStatisticsStrings(RhumbLineLeg leg, bool planning)
		{
			RhumbLineLegFlightModel model = leg.Journey.GetRouteModelData(leg);

			string distance = FormattingOptions.Default.FormatDistance(leg.Distance, true);
			string time = FormattingOptions.Default.FormatTimeSpan(model.Time, true);
			string heading = FormattingOptions.Default.FormatAngle(model.MagneticHeading, true);

			string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

			if (!separator.EndsWith(" "))
			{
				separator += " ";
			}

			yield return distance + separator + time + separator + heading;

			if (planning)
			{
				yield return distance + separator + time;
				yield return distance;
			}
			else
			{
				yield return distance + separator + heading;
				yield return heading;
			}
		}

		/// <summary>
		/// Turningpoints are drawn, and recorded for hit tests, only at a scale of 3,000,000 or
		/// less, so at smaller scales taps and pans cannot find them. The dragged point is skipped,
		/// because DrawDraggingHighlights draws it at the target.
		/// </summary>
		void DrawTurningpoints(DrawingContext context, MercatorProjection projection)
		{
			if (projection.Scale <= 3000000)
			{
				foreach (Journey journey in trip.Journeys)
				{
					foreach (Turningpoint turningpoint in journey.GetWaypoints())
					{
						if (turningpoint != draggingTurningpoint && projection.ClippingRegion.Contains(turningpoint.Position))
						{
							Waypoint resolvedWaypoint = dataManager.WaypointManager.ResolveWaypoint(turningpoint.Position);

							RectangleF bounds = GetTurningpointBounds(turningpoint.Position, projection);
							// The landing colour marks a journey's start and last finish, and only
							// in trips of more than one journey.
							bool needsLandingColor = turningpoint == journey.Start ||
								(journey.Legs.Count != 0 && turningpoint == journey.Legs[journey.Legs.Count - 1].Finish);
                            needsLandingColor = needsLandingColor && (trip.Journeys.Count > 1);

							DrawTurningPoint(context, bounds, needsLandingColor, resolvedWaypoint != null, IsHotElement(turningpoint), 
								journey.HasAlternate && turningpoint == journey.Alternate.Finish);

                            turningpointRectangles.Add(
								new KeyValuePair<Turningpoint, RectangleF>(turningpoint, bounds.EnsureHitTestSize()));
						}
					}
				} // trip journeys
			}
		}

		/// <summary>
		/// Draws a rubber-band preview from the neighbouring positions to targetPosition, both
		/// segments faded as drags and with direction markers. For a turningpoint that starts or
		/// ends its journey, the neighbour is taken across the journey boundary: the previous
		/// journey's last leg start, or the next journey's first leg finish.
		/// </summary>
		void DrawDraggingHighlights(DrawingContext context, MercatorProjection projection)
		{
			if (draggingLeg != null || draggingTurningpoint != null)
			{
				float thickness = GetRouteThickness(projection.HalfMile);

				EarthPosition startPosition;
				EarthPosition finishPosition;
				CourseType courseType;
				bool showTurningpoint = false;

				if (draggingLeg != null)
				{
					startPosition = draggingLeg.Start.Position;
					finishPosition = draggingLeg.Finish.Position;
					courseType = draggingLeg.CourseType;
				}
				else if (draggingTurningpoint != null)
				{
					if (draggingTurningpoint.RouteFinishingAt != null)
					{
						startPosition = draggingTurningpoint.RouteFinishingAt.Start.Position;
					}
					else if (draggingTurningpoint.Journey.PreviousJourney != null &&
						draggingTurningpoint.Journey.PreviousJourney.Legs.Count != 0)
					{
						startPosition = draggingTurningpoint.Journey.PreviousJourney.Legs[draggingTurningpoint.Journey.PreviousJourney.Legs.Count - 1].Start.Position;
					}
					else
					{
						startPosition = EarthPosition.Unknown;
					}

					if (draggingTurningpoint.RouteStartingFrom != null)
					{
						finishPosition = draggingTurningpoint.RouteStartingFrom.Finish.Position;
					}
					else if (draggingTurningpoint.Journey.NextJourney != null && draggingTurningpoint.Journey.NextJourney.Legs.Count != 0)
					{
						finishPosition = draggingTurningpoint.Journey.NextJourney.Legs[0].Finish.Position;
					}
					else
					{
						finishPosition = EarthPosition.Unknown;
					}

					showTurningpoint = draggingTurningpoint == draggingTurningpoint.Journey.Start ||
						(draggingTurningpoint.Journey.Legs.Count > 0 && draggingTurningpoint == draggingTurningpoint.Journey.Legs[draggingTurningpoint.Journey.Legs.Count - 1].Finish);
					showTurningpoint = showTurningpoint && draggingTurningpoint.Journey.Trip.Journeys.Count > 1;

					courseType = draggingTurningpoint.Journey.CourseType;
				}
				else
				{
					throw new NotSupportedException();
				}

				// Preview segments use rhumb lines only for rhumb-line courses and great circles
				// for every other course type; a missing neighbour gives no segment.
				CourseBase firstCourse = (startPosition == EarthPosition.Unknown) ? null :
					(courseType != CourseType.RhumbLine) ? (CourseBase)new GreatCircle(startPosition, targetPosition) :
					new RhumbLine(startPosition, targetPosition);

				CourseBase secondCourse = (finishPosition == EarthPosition.Unknown) ? null :
					(courseType != CourseType.RhumbLine) ? (CourseBase)new GreatCircle(targetPosition, finishPosition) :
					new RhumbLine(targetPosition, finishPosition);

				if (firstCourse != null)
				{
					DrawRouteSegment(context, CreateRoutePolygon(firstCourse, projection, thickness), false, false, false, true, true);
				}

				if (secondCourse != null)
				{
					DrawRouteSegment(context, CreateRoutePolygon(secondCourse, projection, thickness), false, false, false, true, true);
				}

				// The preview dot gets the resolved inner mark when the target position resolves
				// to a known waypoint.
				bool isAerodrome = dataManager.WaypointManager.ResolveWaypoint(targetPosition) != null;
				DrawTurningPoint(context, GetTurningpointBounds(targetPosition, projection), showTurningpoint, isAerodrome, false, false);
			}
		}

	    bool IsPrinting(DrawingContext context)
	    {
	       return context.Printing;
	    }

		#endregion // Drawing Helpers

		#region Overrides

		/// <summary>
		/// The hit-test caches and information bounds are emptied first, so taps and pans after
		/// this frame only find what it drew. When a local flight centre is set, its ring replaces
		/// the route, so no legs can be hit. Drawing order puts turningpoints over legs and the
		/// drag preview on top.
		/// </summary>
		protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
		{
			routeLegPolygons.Clear();
			turningpointRectangles.Clear();

			startInformationBounds = RectangleF.Empty;
			finishInformationBounds = RectangleF.Empty;

			if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				DrawLocalFlightBoundary(context, projection, planningServices.LocalFlightCentre, planningServices.LocalFlightRadius);
			}
			else
			{
				DrawRoute(context, projection, printing);
			}

			DrawTurningpoints(context, projection);
			DrawDraggingHighlights(context, projection);

			if (Map != null)
			{
				Waypoint waypoint = Map.HotElement as Waypoint;
				if (waypoint != null)
				{
					DrawHotWaypoint(context, projection, waypoint);
				}
			}

            // The selection flag is left out of printed output.
            if (SelectedTurningpoint != null && SelectedTurningpoint.Position != EarthPosition.Unknown
                && !IsPrinting(context))
            {
                DrawHotPositionFlag(context, projection, mapFonts, SelectedTurningpoint.Position);
            }
		}

		/// <summary>
		/// Draws a ring one route-width wide outside the local flight radius. The route thickness
		/// in screen pixels is turned into an earth distance by measuring between two screen points
		/// that far apart, and that distance is added to the radius, so both must share units.
		/// </summary>
		void DrawLocalFlightBoundary(DrawingContext context, MercatorProjection projection, EarthPosition centre, double radius)
		{
			float thickness = GetRouteThickness(projection.HalfMile);
			float borderThickness = (float)GreatCircle.CalculateDistance(
				projection.LocalToWorld(new PointF(0, 0)), projection.LocalToWorld(new PointF(thickness, 0)));

			List<EarthPosition> points = new List<EarthPosition>();
			points.AddRange(new CircleGeometry(centre, radius + borderThickness).GetPoints());
			int partStartIndex = points.Count;

			EarthPosition[] circlePoints = new CircleGeometry(centre, radius).GetPoints();
			// Reversing the inner circle and starting it as a second part makes it a hole, which
			// leaves only the band between the two circles filled.
			Array.Reverse(circlePoints);
			points.AddRange(circlePoints);

			HolyPolygonGeometry geometry = new HolyPolygonGeometry(points.ToArray(), centre, new int[] { 0, partStartIndex });

			PelroZoSolidBrush fillBrush = new PelroZoSolidBrush(PelroZoColorTable.RouteFillColor);

			float penSize = Math.Max(ScaledRendering.MM(0.2f), 1);
			PelroZoPen centreLinesPen = new PelroZoPen(PelroZoColorTable.RouteEdgeColor, penSize);
			MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, geometry, fillBrush, centreLinesPen);
		}

		void DrawHotWaypoint(DrawingContext context, MercatorProjection projection, Waypoint hotWaypoint)
		{
		}

		void DrawHotPositionFlag(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, EarthPosition position)
		{
		}

		#endregion // Overrides

		#region Static Methods

		/// <summary>
		/// A square of 1.1 times the screen length of a mile, kept between 3 and 6 mm. Example: a
		/// mile of 2 mm gives 2.2 mm, which is raised to 3 mm.
		/// </summary>
		RectangleF GetTurningpointBounds(EarthPosition position, MercatorProjection projection)
		{
			float size = projection.WholeMile * 1.1f;
			size = Math.Min(size, ScaledRendering.MM(6));
			size = Math.Max(size, ScaledRendering.MM(3));

			PointF point = WorldToLocalPlatform(projection, position);
			RectangleF bounds = new RectangleF(point.X - size / 2, point.Y - size / 2, size, size);

			return bounds;
		}

		/// <summary>
		/// The landing flag picks the fill colour, hot adds a tinted overlay, and resolved adds an
		/// inner dot of half the diameter, since the bounds shrink by a quarter on each side; that
		/// dot is yellow for landing points.
		/// </summary>
		public static void DrawTurningPoint(DrawingContext context, RectangleF bounds, bool landing, bool resolved, bool hot, bool alternate)
		{
			PelroZoBrush brush = new PelroZoSolidBrush(landing ? Color.FromArgb(255, 117, 133) :
				PelroZoColorTable.RouteTurningpointFillColor);
			PelroZoPen pen = new PelroZoPen(PelroZoColorTable.RouteTurningpointStrokeColor, 1);
			context.Graphics.DrawEllipse(bounds, brush, pen);

			if (hot)
			{
				brush = new PelroZoSolidBrush(ColorUtility.InterpolateColors(PelroZoColorTable.RouteTurningpointFillColor, PelroZoColorTable.RouteTurningpointStrokeColor, 0.2f));

				context.DrawEllipse(bounds, brush, null);
			}

			if (resolved)
			{
				bounds = bounds.InflateRect(-bounds.Width * 0.25f, -bounds.Height * 0.25f);
				brush = new PelroZoSolidBrush(landing ? ColorUtility.Yellow : PelroZoColorTable.RouteTurningpointResolvedColor);

				context.DrawEllipse(bounds, brush, null);
			}
		}

		/// <summary>
		/// The alternate is a dashed straight line between the centreline midpoints at both ends,
		/// as wide as the polygon, so a curved course is drawn straight.
		/// </summary>
		public static void DrawAlternateRoute(DrawingContext context, PointF[] polygon)
		{
			PointF startPoint = GetIntermediatePoint(polygon[0], polygon[polygon.Length - 1]);
			PointF endPoint = GetIntermediatePoint(polygon[polygon.Length / 2 - 1], polygon[polygon.Length / 2]);

			float routeThickness = PolygonUtilities.CalculateDistance(polygon[polygon.Length - 1], polygon[0]);

			PelroZoPen routePen = new PelroZoPen(PelroZoColorTable.RouteAlternateColor, routeThickness) { DashStyle = PelroZoDashStyle.Dash };
			context.DrawLine(routePen, startPoint, endPoint);
		}

		public static void DrawRouteSegment(DrawingContext context, PointF[] polygon,
			bool currentlyNavigating, bool hot, bool danger, bool directionMarkers, bool dragInProgress)
		{
			DrawRouteSegment(context, polygon, currentlyNavigating, hot, danger, directionMarkers, dragInProgress, PelroZoColorTable.RouteFillColor);
		}

		/// <summary>
		/// The polygon must follow the two-halves layout from CreateRoutePolygon: its width comes
		/// from the first and last points, the edges from each half, and the centreline from pairs
		/// that mirror each other. Example fade: a fill alpha of 200 becomes 50 while dragging.
		/// </summary>
		public static void DrawRouteSegment(DrawingContext context, PointF[] polygon,
			bool currentlyNavigating, bool hot, bool danger, bool directionMarkers, bool dragInProgress, Color fillColor)
		{
			float thickness = PolygonUtilities.CalculateDistance(polygon[0], polygon[polygon.Length - 1]);

			if (hot)
			{
				fillColor = ColorUtility.InterpolateColors(fillColor, PelroZoColorTable.RouteSelectionMarkerColor, 0.6f);
			}

			if (dragInProgress)
			{
				fillColor = ColorUtility.FromArgb((int)(fillColor.A * 0.25f), fillColor);
			}

			PelroZoBrush fillBrush = new PelroZoSolidBrush(fillColor);
			context.DrawPolygon(polygon, fillBrush, null);

			Color edgeColor = PelroZoColorTable.RouteEdgeColor;
			float edgeThickness = Math.Max(ScaledRendering.MM(0.2f), 1);

			if (danger)
			{
				edgeColor = PelroZoColorTable.RouteEdgeDangerColor;
				edgeThickness = Math.Max(ScaledRendering.MM(0.4f), 2);
			}

			PelroZoPen edgePen = new PelroZoPen(edgeColor, edgeThickness);

			// A four-point polygon, such as the placeholder, has two straight edges; longer
			// polygons draw each half as a polyline.
			if (polygon.Length == 4)
			{
				context.DrawLine(edgePen, polygon[0], polygon[polygon.Length / 2 - 1]);
				context.DrawLine(edgePen, polygon[polygon.Length / 2], polygon[polygon.Length - 1]);
			}
			else
			{
				PointF[] smallHalfPolygon = new PointF[polygon.Length / 2];
				Array.Copy(polygon, 0, smallHalfPolygon, 0, polygon.Length / 2);
				context.DrawLines(edgePen, smallHalfPolygon);

				Array.Copy(polygon, polygon.Length / 2, smallHalfPolygon, 0, polygon.Length / 2);
				context.DrawLines(edgePen, smallHalfPolygon);
			}

			if (currentlyNavigating)
			{
				PelroZoPen currentPen = new PelroZoPen(PelroZoColorTable.RouteSelectionMarkerColor, thickness * 0.4f);

				// Midpoints of points that mirror each other across the band give the centreline,
				// e.g. indices 0 and 5, 1 and 4, 2 and 3 for six points.
				PointF[] currentPoints = new PointF[polygon.Length / 2];
				for (int index = 0; index < currentPoints.Length; index++)
				{
					currentPoints[index] = GetIntermediatePoint(polygon[index], polygon[polygon.Length - 1 - index]);
				}

				context.DrawLines(currentPen, currentPoints);
			}

			if (directionMarkers)
			{
				PelroZoPen markerPen = new PelroZoPen(PelroZoColorTable.RouteDirectionMarkerColor, thickness * 0.2f);

				// One chevron per segment of the first edge: its tip lies halfway between the
				// segment midpoint and a point one route-width away at right angles, and its arms
				// reach 1.2 route-widths back at 135 degrees either side of the segment's
				// direction.
				for (int index = 0; index < polygon.Length / 2 - 1; index++)
				{
					PointF modelPointA = polygon[index];
					PointF modelPointB = polygon[index + 1];

					double angle = PolygonUtilities.GetAngleBetween(modelPointA, modelPointB);

					modelPointA = new PointF((modelPointA.X + modelPointB.X) / 2, (modelPointA.Y + modelPointB.Y) / 2);
					PointF directionalPointA = PolygonUtilities.GetCirclePoint(modelPointA, thickness, angle + 90);
					PointF directionalPointB = new PointF((directionalPointA.X + modelPointA.X) / 2, (directionalPointA.Y + modelPointA.Y) / 2);

					PointF[] directionMarker = new PointF[3];
					directionMarker[0] = PolygonUtilities.GetCirclePoint(directionalPointB, thickness * 1.2, angle - 135);
					directionMarker[1] = directionalPointB;
					directionMarker[2] = PolygonUtilities.GetCirclePoint(directionalPointB, thickness * 1.2, angle + 135);

					context.DrawLines(markerPen, directionMarker);
				}
			}
		}

		static PointF GetIntermediatePoint(PointF point1, PointF point2)
		{
			return new PointF((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
		}

		/// <summary>
		/// The route is drawn 0.8 times the screen length of half a mile, kept between 1.75 and 2.5
		/// mm. Example: half a mile of 1 mm gives 0.8 mm, which is raised to 1.75 mm.
		/// </summary>
		public static float GetRouteThickness(float halfMileThickness)
		{
			float minimumThickness = ScaledRendering.MM(1.75f);
			float maximumThickness = ScaledRendering.MM(2.5f);

			float thickness = Math.Min(Math.Max(halfMileThickness * 0.8f, minimumThickness), maximumThickness);

			return thickness;
		}

		/// <summary>
		/// A one-pixel square far from the visible area, with four points so that the half-length
		/// indexing in the drawing code still works while nothing visible is drawn.
		/// </summary>
		static readonly PointF[] dummyPolygon = new PointF[]
			{
				new PointF(10000, 10000), new PointF(10001, 10000),
				new PointF(10001, 10001), new PointF(10000, 10001)
			};

		/// <summary>
		/// Samples the course, clips it to the visible region, and offsets each screen point half
		/// the thickness to the left and to the right of the local heading. Left points fill the
		/// first half in order and right points fill the second half backwards, so n samples give
		/// 2n points forming a closed band. The placeholder is returned when the clip keeps fewer
		/// than two points.
		/// </summary>
		public static PointF[] CreateRoutePolygon(CourseBase course, MercatorProjection transform, float thickness)
		{
			// To avoid global polygons when routing over the dateline out of projection
			if (GeometryUtilities.CrossesDateline(course.Start, course.Finish) &&
				(transform.CentrePoint.LongitudeInDegrees >= -90) && (transform.CentrePoint.LongitudeInDegrees <= 90))
			{
				return dummyPolygon;
			}

			EarthPosition[] clippedRoutePoints = course.GetPositions(0.1);
			clippedRoutePoints = GeometryUtilities.ClipPolyline(transform.ClippingRegion, clippedRoutePoints);

			if (clippedRoutePoints.Length < 2)
			{
				return dummyPolygon;
			}

			PointF[] source = new PointF[clippedRoutePoints.Length];
			double[] gcInitialCourse = new double[clippedRoutePoints.Length];
			for (int index = 0; index < clippedRoutePoints.Length; index++)
			{
				source[index] = WorldToLocalPlatform(transform, clippedRoutePoints[index]);

				// A great circle's heading changes along its length, so each sample uses the
				// heading from itself to the finish; the last sample, which lies at the finish,
				// uses the heading from the sample before it. A rhumb line keeps one heading
				// throughout.
				if (course is GreatCircle)
				{
					if (index == clippedRoutePoints.Length - 1)
					{
						gcInitialCourse[index] = GreatCircle.CalculateHeading(
							clippedRoutePoints[index - 1], course.Finish);
					}
					else
					{
						gcInitialCourse[index] = GreatCircle.CalculateHeading(
							clippedRoutePoints[index], course.Finish);
					}
				}
				else
				{
					gcInitialCourse[index] = course.Heading;
				}
			}

			PointF[] newPointArray = new PointF[clippedRoutePoints.Length * 2];
			for (int index = 0; index < clippedRoutePoints.Length; index++)
			{
				// Subtracting the map rotation turns the true heading into a screen direction
				// before the sides are offset.
				float pointHeading = (float)gcInitialCourse[index] - transform.Rotation;
				newPointArray[index] = PolygonUtilities.GetCirclePoint(source[index], thickness / 2, pointHeading - 90);
				newPointArray[newPointArray.Length - 1 - index] = PolygonUtilities.GetCirclePoint(
					source[index], thickness / 2, pointHeading + 90);
			}

			return newPointArray;
		}

		#endregion // Static Methods

		#endregion // Methods

	}

}
