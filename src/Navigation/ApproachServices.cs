/*
 * Chooses which runway approach the aircraft is making and whether it is established on final.
 * Course, airfield, option and situation events re-run EvaluateImplicitAirfield, which picks the
 * destination or alternate aerodrome. Setting ImplicitAirfield picks the best-aligned runway end,
 * and that end builds an implicit RunwayApproach. SelectedApproach prefers an explicitly chosen
 * approach over the implicit one, and each change of selection re-runs
 * EvaluateApproachingRunwayEnd, which sets FinalApproachRunway from position, heading and a dwell
 * timer. Events report changes of airfield, selection and final approach.
 */
using System;
using System.Runtime.CompilerServices;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Brings in currentcourse and nearbyairfield information, and provides services related to determining how best to apply it.
  /// </summary>
  internal class ApproachServices
  {
    #region Fields

    private readonly Trip trip;
    private readonly CourseGuard courseGuard;
    private readonly SituationService situationService;
    private readonly WaypointManager waypointManager;
    private readonly ExtendedCentrelineOptions options;
    private readonly NavigationData navigationData;

    private Aerodrome implicitAirfield;
    /// <summary>
    /// Environment.TickCount when FinalApproachRunway last became a different non-null runway;
    /// Int32.MinValue while there is none.
    /// </summary>
    private int timeOfInterception = Int32.MinValue;
    private RunwayEnd implicitRunwayEnd;
    private RunwayApproach implicitApproach;
    private RunwayApproach explicitApproach;
    private RunwayEnd finalApproachRunway;

    #endregion

    #region Constructors

    public ApproachServices(Trip trip, CourseGuard courseGuard, SituationService situationService, WaypointManager waypointManager, ExtendedCentrelineOptions options, NavigationData navigationData)
    {
      this.trip = trip;
      this.courseGuard = courseGuard;
      this.situationService = situationService;
      this.waypointManager = waypointManager;
      this.options = options;
      this.navigationData = navigationData;

      trip.SelectedJourneyChanged += OnCourseOrAirfieldsChanged;
      this.courseGuard.CourseChanged += OnCourseOrAirfieldsChanged;
      this.waypointManager.AerodromeManager.EntitiesChanged += OnCourseOrAirfieldsChanged;
      // The two position monitors get different arguments and feed different handlers: this one
      // re-evaluates airfield and runway end, while the other, with the heading monitor, only
      // re-checks final approach alignment.
      navigationData.GetPositionMonitor(0.5).ValueChanged += OnPositionChanged;
      navigationData.GetPositionMonitor(0.25).ValueChanged += OnPositionOrHeadingChanged;
      navigationData.GetHeadingMonitor(1).ValueChanged += OnPositionOrHeadingChanged;
      this.options.OptionsChanged += OnCourseOrAirfieldsChanged;
      situationService.SituationChanged += OnCourseOrAirfieldsChanged;
    }

    #endregion

    #region [Events] ImplicitAirfieldChanged

    public event EventHandler ImplicitAirfieldChanged;

    /// <summary>
    /// Raises the <see cref="ImplicitAirfieldChanged"/> event.
    /// </summary>
    /// <param name="e">The data associated with the event.</param>
    protected virtual void OnImplicitAirfieldChanged(EventArgs e)
    {
      if (ImplicitAirfieldChanged != null)
      {
        ImplicitAirfieldChanged(this, e);
      }
    }

    #endregion

    #region [Events] SelectedApproachChanged

    public event EventHandler SelectedApproachChanged;

    /// <summary>
    /// Raises the <see cref="SelectedApproachChanged"/> event.
    /// </summary>
    /// <param name="e">The data associated with the event.</param>
    protected virtual void OnSelectedApproachChanged(EventArgs e)
    {
      // This is the most likely place for us to need to worry about it (ie. when the situation changes...)
      EvaluateApproachingRunwayEnd();

      if (SelectedApproachChanged != null)
      {
        SelectedApproachChanged(this, e);
      }
    }

    #endregion

    #region [Events] FinalApproachChanged

    public event EventHandler FinalApproachChanged;

    /// <summary>
    /// Raises the <see cref="FinalApproachChanged"/> event.
    /// </summary>
    /// <param name="e">The data associated with the event.</param>
    protected virtual void OnFinalApproachChanged(EventArgs e)
    {
      if (FinalApproachChanged != null)
      {
        FinalApproachChanged(this, e);
      }
    }

    #endregion

    #region Public Methods

    private void OnCourseOrAirfieldsChanged(object sender, EventArgs e)
    {
      EvaluateImplicitAirfield();
    }

    public void ClearExplicitApproach()
    {
      explicitApproach = null;
      OnSelectedApproachChanged(EventArgs.Empty);
    }

    public void SelectExplicitApproach(RunwayApproach approach)
    {
      explicitApproach = approach;
      OnSelectedApproachChanged(EventArgs.Empty);
    }

    #endregion

    #region Private Methods

    private void OnPositionChanged(object sender, EventArgs e)
    {
      EvaluateImplicitAirfield();
      FindImplicitRunwayEnd();
    }

    private void EvaluateImplicitAirfield()
    {
      // Disabled, no active course, or not flying clears the airfield, which in turn clears the
      // runway end and any explicit approach.
      if (!options.EnableExtendedCentrelines || courseGuard.Course == null || situationService.Situation != FlightSituation.Flying)
      {
        ImplicitAirfield = null;
        return;
      }

      // An unknown position keeps the current airfield rather than clearing it.
      if (navigationData.Position == EarthPosition.Unknown)
      {
        return;
      }

      // This is for diversion and precautionary landing site approaches:
      if (courseGuard.Course == courseGuard.Course.Journey.Alternate && GreatCircle.CalculateDistance(navigationData.Position, courseGuard.Course.Journey.FinishPosition) >= 3)
      {
        // When flying the journey's alternate, its finish is used while at least 3 away from the
        // journey finish; nearer than that, the distance test below applies. The cast yields null
        // when the resolved waypoint is not an Aerodrome.
        ImplicitAirfield = waypointManager.ResolveOrFindCloseWaypoint(courseGuard.Course.Journey.Alternate.Finish.Position) as Aerodrome;
      }
      else if (GreatCircle.CalculateDistance(navigationData.Position, courseGuard.Course.Journey.FinishPosition) <= options.ApproachToolsDistance)
      {
        // Example: with ApproachToolsDistance 20, being 15 from the finish selects that aerodrome,
        // while 25 away clears it.
        ImplicitAirfield = waypointManager.ResolveOrFindCloseWaypoint(courseGuard.Course.Journey.FinishPosition) as Aerodrome;
      }
      else
      {
        ImplicitAirfield = null;
      }
    }

    #endregion

    #region Public Properties

    public Aerodrome ImplicitAirfield
    {
      get { return implicitAirfield; }
      private set
      {
        if (value != implicitAirfield)
        {
          implicitAirfield = value;

          // Order matters: the runway end is found for the new airfield before listeners are told,
          // and an explicit approach is dropped only when the airfield became null, after that
          // notification.
          FindImplicitRunwayEnd();

          OnImplicitAirfieldChanged(EventArgs.Empty);

          if (implicitAirfield == null)
          {
            ClearExplicitApproach();
          }
        }
      }
    }

    private void FindImplicitRunwayEnd()
    {
      // With no airfield or no fix there is no end to aim at; setting null also rebuilds the
      // implicit approach as null.
      if (ImplicitAirfield == null || navigationData.Position == EarthPosition.Unknown)
      {
        ImplicitRunwayEnd = null;
        return;
      }

      RunwayEnd bestCandidate = null;
      double bestTolerance = Double.MaxValue;
      bool magneticOnly;

      // Find the runway end that we are pointing towards
      foreach (RunwayEnd end in ImplicitAirfield.RunwayEnds)
      {
        var runway = end.Runway;
        if (runway.Airfield == null)
        {
          // A runway without an airfield gets the implicit one, because CreateImplicitApproach
          // reads Runway.Airfield.
          runway.Airfield = ImplicitAirfield;
        }

        double bearing = end.GetTrueBearing(out magneticOnly);
        if (Double.IsNaN(bearing))
        {
          // Ends with no known bearing are skipped; if all of them are, the result is null.
          continue;
        }

        var headingToRunway = end.ThresholdPosition == EarthPosition.Unknown ? ImplicitAirfield.Position : end.ThresholdPosition;
        double courseDifference = Math.Abs(BearingUtilities.GetDifference(GreatCircle.CalculateHeading(navigationData.Position, headingToRunway), bearing));

        // Keeps the end whose bearing is nearest the bearing from the aircraft to it. E.g. a
        // bearing of 085 to the threshold picks an end of 090 (5 off) over one of 270. On ties,
        // the first end found stays.
        if (courseDifference < bestTolerance)
        {
          bestCandidate = end;
          bestTolerance = courseDifference;
        }
      }

      ImplicitRunwayEnd = bestCandidate;

    }

    public RunwayEnd ImplicitRunwayEnd
    {
      get { return implicitRunwayEnd; }
      set
      {
        if (value != implicitRunwayEnd)
        {
          implicitRunwayEnd = value;

          CreateImplicitApproach();
        }
      }
    }

    private void CreateImplicitApproach()
    {
      if (ImplicitRunwayEnd != null)
      {
        implicitApproach = new RunwayApproach(ImplicitRunwayEnd.Runway.Airfield, ImplicitRunwayEnd);
      }
      else
      {
        implicitApproach = null;
      }

      // With an explicit approach selected, the implicit one is hidden, so SelectedApproach has
      // not changed and no event is raised.
      if (explicitApproach == null)
      {
        OnSelectedApproachChanged(EventArgs.Empty);
      }
    }

    public RunwayApproach SelectedApproach
    {
      get
      {
        // An explicit choice always wins; the result is null only when neither approach exists.
        return explicitApproach ?? implicitApproach;
      }
    }

    public bool IsExplicitApproach
    {
      get { return explicitApproach != null; }
    }

    public ExtendedCentrelineOptions Options
    {
      get { return this.options; }
    }

    public RunwayEnd FinalApproachRunway
    {
      get { return finalApproachRunway; }
      private set
      {
        if (value != null && value.ThresholdPosition == EarthPosition.Unknown)
        {
          // A final approach must have a known threshold, since alignment is computed against it.
          throw new InvalidOperationException();
        }

        if (value != finalApproachRunway)
        {
          finalApproachRunway = value;
          if (value != null)
          {
            // The dwell clock starts only when a different runway is set; assigning the same
            // runway again leaves the time alone.
            timeOfInterception = Environment.TickCount;
          }
          else
          {
            timeOfInterception = Int32.MinValue;
          }
          
          OnFinalApproachChanged(EventArgs.Empty);
        }
      }
    }

    private void OnPositionOrHeadingChanged(object sender, EventArgs e)
    {
      EvaluateApproachingRunwayEnd();
    }

    private void EvaluateApproachingRunwayEnd()
    {
      // Final approach needs a selected approach on a precise runway, a known heading and
      // position, and the threshold no more than 25 away.
      if (SelectedApproach == null || !SelectedApproach.Runway.IsPrecise() || Single.IsNaN(navigationData.Heading) || navigationData.Position == EarthPosition.Unknown || GreatCircle.CalculateDistance(navigationData.Position, SelectedApproach.Runway.ThresholdPosition) > 25)
      {
        FinalApproachRunway = null;
        return;
      }

      // We check to see if the runway is reciprocal within 40 degrees of the approach angle.
      double reciprocalApproachTrueBearing = SelectedApproach.Runway.GetTrueBearing() + 180;
      // Checks that the aircraft is on the approach side: the bearing from threshold to aircraft
      // must be within 40 degrees of the reciprocal. Example: a runway bearing of 090 gives 270,
      // so an aircraft due west of the threshold passes and one due east fails.
      bool reciprocalApproachOK = BearingUtilities.AreAnglesClose(reciprocalApproachTrueBearing, GreatCircle.CalculateHeading(SelectedApproach.Runway.ThresholdPosition, navigationData.Position), 40);

      if (!reciprocalApproachOK)
      {
        FinalApproachRunway = null;
        return;
      }

      // Once established on the approach for 5 secs, the alignment tolerance is widened
      double alignmentTolerance = 30;
      // Widened only when the same runway has stayed FinalApproachRunway for at least 5000 ms
      // since it was set.
      if (FinalApproachRunway != null && FinalApproachRunway == SelectedApproach.Runway && (Environment.TickCount - timeOfInterception) >= 5 * 1000)
      {
        alignmentTolerance = 45;
      }

      double headingToRunway = GreatCircle.CalculateHeading(navigationData.Position, SelectedApproach.Runway.ThresholdPosition);
      // The aircraft's heading must point at the threshold within the tolerance: 30 degrees before
      // the dwell and 45 after it.
      bool headingOK = BearingUtilities.AreAnglesClose(headingToRunway, navigationData.Heading, alignmentTolerance);

      if (!headingOK)
      {
        FinalApproachRunway = null;
        return;
      }

      FinalApproachRunway = SelectedApproach.Runway;
    }
    #endregion
  }
}
