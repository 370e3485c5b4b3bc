 using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;


namespace Garvelix.PelroZo.Navigation {
  /// <summary>
  /// Watches the current position and informs the rest of the program when the current
  /// leg (aka 'course') changes, or when the aircraft goes/returns off course.
  /// </summary>
	class CourseGuard
	{
		/// <summary>
		/// Raised after the new course is stored and its status has been recalculated, so handlers
		/// see both.
		/// </summary>
		public event EventHandler CourseChanged;
    public event EventHandler CourseStatusChanged;
    public event EventHandler TrackingWaypointChanged;

    private Trip trip;
    private GpsServices gpsServices;
    private NavigationData navigationData;
		private RhumbLineLeg course;
		private NavigationOptions options;
		private SituationService situationService;

		/// <summary>
		/// Keyed by leg reference. A leg reached twice keeps only its latest time, and the map is
		/// emptied each time IsFlying turns true.
		/// </summary>
		private Dictionary<RhumbLineLeg, DateTime> atas;
    private Waypoint trackingWaypoint;
    /// <summary>
    /// NaN when the tracking waypoint was set without a radial.
    /// </summary>
    double trackingRadial;
		/// <summary>
		/// Off-course zone uses OffCourseThreshold and on-course zone uses OnCourseThreshold. Going
		/// off and coming back are tested against different polygons, so status does not flicker at
		/// one boundary.
		/// </summary>
		EarthPosition[] courseOffPolygon;
		EarthPosition[] courseOnPolygon;
		CourseStatus courseStatus;
		/// <summary>
		/// Latched flag. It is set when the aircraft leaves courseOffPolygon and cleared only on
		/// re-entering courseOnPolygon or on a course change.
		/// </summary>
		bool goneOffCourse;
    double advisedTrack;
    double distanceOffTrack;



		public CourseGuard( Trip trip, GpsServices gpsServices, NavigationData navigationData, NavigationOptions options, SituationService situationService )
		{
      this.trip = trip;
      this.gpsServices = gpsServices;
			this.navigationData = navigationData;
			this.options = options;
			this.situationService = situationService;

			atas = new Dictionary<RhumbLineLeg, DateTime>();

			trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
      gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
			// Position and heading monitors fire only past these change thresholds (0.2 and 2),
			// which limits how often the leg is re-chosen.
			navigationData.GetPositionMonitor( 0.2 ).ValueChanged += OnPositionChanged;
			navigationData.GetHeadingMonitor( 2f ).ValueChanged += OnHeadingChanged;
			situationService.IsFlyingChanged += OnIsFlyingChanged;
		}

		protected virtual void OnTrackingWaypointChanged( EventArgs e )
		{
			if ( TrackingWaypointChanged != null )
				TrackingWaypointChanged( this, e );
		}

		/// <summary>
		/// The waypoint that the user has most recently selected, or null if none is selected.
		/// </summary>
		public Waypoint TrackingWaypoint
		{
			get { return trackingWaypoint; }
		}

		/// <summary>
		/// The radial associated with TrackingWaypoint, or double.NaN if no radial was given.
		/// </summary>
		public double TrackingRadial
		{
			get { return trackingRadial; }
		}

		/// <summary>
		/// Clears any tracking waypoint, noting the fact that the user has expressed a desire
		/// for none.
		/// </summary>
		public void ClearTrackingWaypoint()
		{
			if ( trackingWaypoint != null )
			{
				trackingWaypoint = null;
				OnTrackingWaypointChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Specify a tracking waypoint, with no radial. This informs anything watching tracking waypoint,
		/// such as the map or radials page.
		/// </summary>
		/// <param name="waypoint">the waypoint to track</param>
		public void SetTrackingWaypoint( Waypoint waypoint )
		{
			trackingWaypoint = waypoint;
			// NaN marks "no radial", so the same property serves both overloads.
			trackingRadial = Double.NaN;
			OnTrackingWaypointChanged( EventArgs.Empty );
		}

		/// <summary>
		/// Specify a tracking waypoint and associated radial. (A radial is a waypoint plus a bearing to an aircraft
		/// that is relative to it.) This supports the concept of the user saying 'keep telling me what my distance
		/// and bearing is from this point'.
		/// </summary>
		/// <param name="waypoint">the waypoint that our radial will moves with reference to</param>
		/// <param name="radialTrue">the true bearing from the waypoint to the aircraft</param>
		public void SetTrackingWaypoint( Waypoint waypoint, double radialTrue )
		{
			trackingWaypoint = waypoint;
			trackingRadial = radialTrue;
			OnTrackingWaypointChanged( EventArgs.Empty );
		}


    /// <summary>
    /// When the GPS device is closed, set the current course to null - we will not be going anywhere.
    /// </summary>
    private void OnGpsDeviceStateChanged( object sender, EventArgs e )
    {
      if ( !gpsServices.IsDeviceOpen )
      {
        // Clearing the course also sets status to NoCourse through OnCourseChanged.
        Course = null;
				ClearTrackingWaypoint();
      }
    }

    /// <summary>
    /// When the aircraft starts flying, clear our list of ATAs so that the new flight starts afresh.
    /// </summary>
    private void OnIsFlyingChanged( object sender, EventArgs e )
    {
      if ( situationService.IsFlying )
        atas.Clear();
    }


		/// <summary>
		/// Given a position and the direction of travel of an aircraft, determine what leg it 
		/// is most likely on. The legs used are the current itinerary leg set.
		/// </summary>
		/// <param name="position">the aircraft position</param>
		/// <param name="heading">the aircraft direction of travel</param>
		/// <returns>the leg that the aircraft is most likely on</returns>
		private RhumbLineLeg GetNavigatingLeg( EarthPosition position, float heading )
		{
			// Assumes SelectedJourney is non-null. An empty AllLegs gives a null course.
			return GetNavigatingLeg( trip.SelectedJourney.AllLegs, position, heading );
		}

		/// <summary>
		/// Given a position and the direction of travel of an aircraft, determine what leg it 
		/// is most likely on.
		/// </summary>
		/// <param name="position">the aircraft position</param>
		/// <param name="heading">the aircraft direction of travel</param>
		/// <returns>the leg that the aircraft is most likely on</returns>
		public static RhumbLineLeg GetNavigatingLeg( IEnumerable<RhumbLineLeg> legsEnumerable, EarthPosition position, float heading )
		{
			// Copied to a list so the sequence is enumerated once and can be indexed.
			List<RhumbLineLeg> legs = new List<RhumbLineLeg>( legsEnumerable );
			if ( legs.Count == 0 )
				return null;

			double[] distances = new double[legs.Count];
			for ( int i = 0; i < legs.Count; i++ )
			{
				RhumbLineLeg leg = legs[ i ];
				// NaN means "not abeam this leg within 25". The block below then falls back to the
				// distance to the nearer endpoint.
				distances[ i ] = Double.NaN;
				// is the supplied point on the right side of the leg to be an aircraft on that leg?
				// this calculation assumes a rhumb line leg.
				if ( PenetrationCalculation.CalculatePassingSide( leg.Start.Position, leg.Track - 90.0, position ) == PassingSide.Outside &&
					 PenetrationCalculation.CalculatePassingSide( leg.Finish.Position, leg.Track - 90.0, position ) == PassingSide.Inside )
				{
					// how close is the supplied point to the leg in question?
					double distance = Math.Abs( GreatCircle.CalculateCrossTrackError( leg.Start.Position, leg.Finish.Position, position ) );
					// Only when the point lies between the start and finish perpendiculars and
					// within 25 is the cross-track error used. Otherwise an endpoint distance
					// ranks the leg.
					if ( distance < 25 )
						distances[ i ] = distance;
				}
				if ( Double.IsNaN( distances[ i ] ) )
				{
					// even if the supplied point isn't on the right side, is it close to the start or finish position?
					distances[ i ] = Math.Min(
						GreatCircle.CalculateDistance( leg.Start.Position, position ),
						GreatCircle.CalculateDistance( leg.Finish.Position, position ) );
				}
			}
			RhumbLineLeg[] legsArray = legs.ToArray();
			// Sorts distances and legs together, so index 0 is the nearest leg.
			Array.Sort<double, RhumbLineLeg>( distances, legsArray );

			// if we have two close matches, look to the aircraft direction of travel to help us pick one
			if ( legsArray.Length >= 2 && !Single.IsNaN( heading ) && Math.Abs( distances[ 0 ] - distances[ 1 ] ) < 0.05 )
			{
				// Near-ties within 0.05 are broken by heading. For example, at a turn point,
				// distances 1.00 and 1.03 both qualify, and the leg whose track is closest to the
				// heading wins.
				float bestBearingDifference = Single.MaxValue;
				RhumbLineLeg bestBearingLeg = null;
				for ( int i = 0; i < legsArray.Length; i++ )
				{
					// we consider all legs whose distance is within 0.05 of the best matching leg
					if ( Math.Abs( distances[ 0 ] - distances[ i ] ) >= 0.05 ) 
						break;

					if ( Math.Abs( BearingUtilities.GetDifference( legsArray[ i ].Track, heading ) ) < bestBearingDifference )
					{
						bestBearingDifference = (float)Math.Abs( BearingUtilities.GetDifference( legsArray[ i ].Track, heading ) );
						bestBearingLeg = legsArray[ i ];
					}
				}
				return bestBearingLeg;
			}

			return legsArray[ 0 ];
		}

		/// <summary>
		/// When a new Journey is selected, set the current leg to the most appropriate one.
		/// </summary>
		private void OnSelectedJourneyChanged( object sender, RouteChangeEventArgs e )
		{
			// if there are no legs at all (for example, the aircraft is not configured) there is no current course
			if ( trip.SelectedJourney.Legs.Count == 0 )
			{
				Course = null;
				return;
			}

			SetCourse();
		}

		/// <summary>
		/// Set the Course property to its most appropriate value.
		/// </summary>
		private void SetCourse()
		{
			// if we don't have a position there is no course
			if ( navigationData.Position == EarthPosition.Unknown )
			{
				Course = null;
				return;
			}

			Course = GetNavigatingLeg( navigationData.Position, navigationData.Heading );
		}

		/// <summary>
		/// When the heading changes, update the current leg and the course status.
		/// 
		/// Note that NaN headings do not cause problems - they just cause both status and leg to be useless until further notice.
		/// </summary>
		private void OnHeadingChanged( object sender, EventArgs e )
		{
			// SetCourse also runs when heading is NaN. GetNavigatingLeg then skips the tie-break
			// and picks the nearest leg.
			if ( navigationData.Position != EarthPosition.Unknown )
				SetCourse();

			if ( Course != null )
				CalculateCourseStatus();
		}

		/// <summary>
		/// Same logic as OnHeadingChanged.
		/// </summary>
		private void OnPositionChanged( object sender, EventArgs e )
		{
			if ( navigationData.Position != EarthPosition.Unknown )
				SetCourse();

			if ( Course != null )
				CalculateCourseStatus();
		}

		/// <summary>
		/// Using our current position, work out what our course status is. Also calculates the advised track and distance
		/// off track as appropriate.
		/// </summary>
		private void CalculateCourseStatus()
		{
			// Both position and heading are needed to judge converging or diverging, so either one
			// missing reports NoCourse.
			if ( navigationData.Position == EarthPosition.Unknown || Single.IsNaN( navigationData.Heading ) )
			{
				CourseStatus = Garvelix.PelroZo.Navigation.CourseStatus.NoCourse;
				return;
			}

			// get in or out of off course mode as appropriate
			if ( !goneOffCourse )
			{
				// Hysteresis: the aircraft must leave the wider off polygon to go off course, and
				// enter the on polygon to come back.
				if ( !GeometryUtilities.PointInPolygon( courseOffPolygon, navigationData.Position ) )
					goneOffCourse = true;
			}
			else if ( GeometryUtilities.PointInPolygon( courseOnPolygon, navigationData.Position ) )
				goneOffCourse = false;

			if ( goneOffCourse )
			{
				double advisedTrack;

				// heading from the aircraft directly to the finish of the current leg
				double destinationHeading = RhumbLine.CalculateHeading( navigationData.Position, Course.Finish.Position );

				// if we are beyond the route end, simply take a direct course to it
				if ( PenetrationCalculation.CalculatePassingSide( Course.Finish.Position, GreatCircle.CalculatePosition( Course.Finish.Position, Course.Track - 90, 1 ), navigationData.Position ) == PassingSide.Outside )
				{
					CourseStatus = Garvelix.Mapping.BearingUtilities.AreAnglesClose( destinationHeading, navigationData.Heading, 20 ) ? CourseStatus.OnDirectBack : CourseStatus.OffDirectBack;
					advisedTrack = destinationHeading;
				}
				else
				{
					// otherwise we are before the start of the route or beside it
					PassingSide courseStart = PenetrationCalculation.CalculatePassingSide( Course.Start.Position, Course.Finish.Position, navigationData.Position );
					// Outside of the start-to-finish line puts the aircraft on one side of the
					// leg. The else branch mirrors this for the other side.
					if ( courseStart == PassingSide.Outside )
					{
						// aim 20 degrees off the leg track, unless the destination itself is further round
						double idealHeading = RhumbLine.CalculateHeading( Course.Start.Position, Course.Finish.Position ) - 20.0;
						if ( Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( idealHeading, destinationHeading ) )
							advisedTrack = destinationHeading;
						else
							advisedTrack = idealHeading;

						// Bearing to a point offset from the finish, perpendicular to the current
						// heading, at the off-course threshold. Headings left of it are treated as
						// closing on the leg.
						double comparisonHeading = RhumbLine.CalculateHeading( navigationData.Position, GreatCircle.CalculatePosition( Course.Finish.Position, navigationData.Heading + 90, options.OffCourseThreshold ) );
						if ( Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( comparisonHeading, navigationData.Heading ) && !Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( Course.Track - 90.0, navigationData.Heading ) )
							CourseStatus = CourseStatus.OffCourseConverging;
						else
							CourseStatus = CourseStatus.OffCourseDiverging;
					}
					else
					{
						// the other side; reversed logic from above.
						double idealHeading = RhumbLine.CalculateHeading( Course.Start.Position, Course.Finish.Position ) + 20.0;
						if ( Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( idealHeading, destinationHeading ) )
							advisedTrack = idealHeading;
						else
							advisedTrack = destinationHeading;

						double comparisonHeading = RhumbLine.CalculateHeading( navigationData.Position, GreatCircle.CalculatePosition( Course.Finish.Position, navigationData.Heading - 90, options.OffCourseThreshold ) );
						if ( !Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( comparisonHeading, navigationData.Heading ) && Garvelix.Mapping.BearingUtilities.IsToTheLeftOf( Course.Track + 90.0, navigationData.Heading ) )
							CourseStatus = CourseStatus.OffCourseConverging;
						else
							CourseStatus = CourseStatus.OffCourseDiverging;
					}
				}

				// Keeps bearings such as 370 within range (370 % 360 = 10). A negative result
				// stays negative, because % keeps the sign.
				this.AdvisedTrack = advisedTrack % 360;
				// Updated only while off course. The last values remain while on course.
				this.DistanceOffTrack = CalculateDistanceOffTrack( Course.Start.Position, Course.Finish.Position, navigationData.Position );
			}
			else
			{
				CourseStatus = CourseStatus.OnCourse;
			}
		}


		/// <summary>
		/// Calculate how far away from the current course an aircraft at a given position is.
		/// </summary>
		private static double CalculateDistanceOffTrack( EarthPosition start, EarthPosition finish, EarthPosition position )
		{
			double courseBearing = RhumbLine.CalculateHeading( start, finish );
			// The pass line is a 20 nm segment centred on the finish and perpendicular to the
			// course.
			bool pastEnd = PenetrationCalculation.CalculatePassingSide( GreatCircle.CalculatePosition( finish, courseBearing + 90, 10.0 ), GreatCircle.CalculatePosition( finish, courseBearing - 90, 10.0 ), position ) == PassingSide.Outside;
			// Past the finish, distance to the finish is reported. Otherwise the unsigned
			// cross-track error is used.
			return pastEnd ? GreatCircle.CalculateDistance( finish, position ) : Math.Abs( GreatCircle.CalculateCrossTrackError( start, finish, position ) );
		}

		/// <summary>
		/// Returns the ATA of a given leg. The ATA is the time when the course moved on from that leg to the next one
		/// while the position was within 3 miles of the next leg's start.
		/// 
		/// Returns <see cref="DateTime.MinValue" /> if there is no ATA for the leg.
		/// </summary>
		public DateTime GetAta( RhumbLineLeg leg )
		{
			DateTime ata;
			if ( atas.TryGetValue( leg, out ata ) )
				return ata;

			return DateTime.MinValue;
		}

		public Trip Trip { get { return trip; } }
		/// <summary>
		/// The track advised to bring the aircraft back to the current leg when it is off course, in degrees.
		/// </summary>
		/// <remarks>
		/// Note that this is <em>not</em> always the track that gets the aircraft directly to the 
		/// next waypoint.
		/// </remarks>
		public double AdvisedTrack
		{
			get { return advisedTrack; }
			set
			{
				// No change event is raised. Readers poll this value after CourseStatusChanged.
				if ( value != advisedTrack )
					advisedTrack = value;
			}
		}

		/// <summary>
		/// Distance off the current track, in nautical miles, or the distance from the leg's finish
		/// if the aircraft is beyond it.
		/// </summary>
		public double DistanceOffTrack
		{
			get { return distanceOffTrack; }
			set
			{
				if ( value != distanceOffTrack )
					distanceOffTrack = value;
			}
		}
		public CourseStatus CourseStatus
		{
			get { return courseStatus; }
			private set
			{
				if ( value != courseStatus )
				{
					courseStatus = value;
					OnCourseStatusChanged( EventArgs.Empty );
				}
			}
		}
    private void OnCourseStatusChanged(EventArgs e)
    {
      if (CourseStatusChanged != null) 
        CourseStatusChanged(this, e);
    }
		public RhumbLineLeg Course
		{
			get { return course; }
			private set
			{
				if ( value != course )
				{
					RhumbLineLeg oldCourse = course;
					course = value;

          // Only a step to the immediately following leg of the same journey counts as reaching
          // the old leg.
          bool nextLeg = oldCourse != null && course != null &&
            trip.SelectedJourney.Legs.Contains( oldCourse ) && trip.SelectedJourney.Legs.Contains( course ) &&
            trip.SelectedJourney.Legs.IndexOf( course ) == trip.SelectedJourney.Legs.IndexOf( oldCourse ) + 1;

					if ( nextLeg && navigationData.Position != EarthPosition.Unknown &&
                GreatCircle.CalculateDistance( navigationData.Position, course.Start.Position ) <= 3.0 )
					{
						// The timestamp is UTC and stored for the leg just completed.
						atas[ oldCourse ] = DateTime.UtcNow;
					}

					OnCourseChanged( EventArgs.Empty );
				}
			}
		}
    protected virtual void OnCourseChanged(EventArgs e)
    {
      // A new leg starts as on course until the position leaves its own off polygon.
      goneOffCourse = false;
      if (Course == null)
      {
				CourseStatus = Garvelix.PelroZo.Navigation.CourseStatus.NoCourse;
      }
      else
      {
        // The polygons follow the leg's own geometry, great circle unless the leg is a rhumb line.
        CourseBase courseBase = Course.CourseType != CourseType.RhumbLine ?
                (CourseBase)(new GreatCircle( Course.Start.Position, Course.Finish.Position )) :
                (CourseBase)(new RhumbLine( Course.Start.Position, Course.Finish.Position ));
        courseOffPolygon = PenetrationCalculation.CreateRoutePolygon( courseBase, options.OffCourseThreshold, true );
        courseOnPolygon = PenetrationCalculation.CreateRoutePolygon( courseBase, options.OnCourseThreshold, true );

        CalculateCourseStatus();
      }

      if (CourseChanged != null)
        CourseChanged(this, e);
    }
  }
}
