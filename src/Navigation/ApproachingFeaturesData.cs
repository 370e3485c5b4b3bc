/*
 * Keeps the results of an airspace-penetration calculation along the aircraft's projected track
 * and refreshes them on a background thread. Navigation, airspace, NOTAM and threshold-option
 * changes set a dirty flag. A 5-second timer, running only while the GPS device is open, calls
 * Refresh when the flag is set, and a change of IsFlying refreshes at once. Refresh cancels any
 * running calculation, builds InFlightParameters with a behind and an ahead rhumb line, and starts
 * a PenetrationCalculation thread whose completion returns through SignalCalculationComplete. When
 * the device closes or data are incomplete, empty placeholder results replace the old ones, and
 * DataChanged is raised on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.PelroZo.Navigation
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "PelroZo")]
  internal class ApproachingFeaturesData : IPenetrationDataSupply
  {
    #region Constants

    public const int VIEWAHEADMILES = 10;            // How many miles ahead SD looks for possible airspace penetrations
    public const int VIEWBEHINDMILES = 1;            // How many miles back SD can remember penetrations
    public const int VIEWAHEADMINUTES = 10;          // How many minutes ahead SD looks for possible airspace penetrations

    #endregion

    #region Fields

    private readonly DataManager dataManager;
    private readonly NavigationData navigationData;
    private readonly GpsServices gpsServices;
    private readonly SituationService situationService;
    private readonly WarningThresholdOptions thresholdOptions;

    /// <summary>
    /// Guards passingCalculation, which the calculation thread reads when it starts.
    /// </summary>
    private readonly object sync = new object();
    /// <summary>
    /// Dirty flag: set by change handlers, then cleared and acted on by the timer tick.
    /// </summary>
    private bool navigationDataChanged;
    /// <summary>
    /// True from opening the GPS device until the first refresh with a full fix.
    /// </summary>
    private bool firstUpdateAfterGpsOpen;
    private IndependentTimer updateTimer;
    private PenetrationCalculationCancellationToken cancellationToken;
    private IList<PassedGeometryEntity<AirspaceEntity>> passedGeometryEntities;
    private IList<PassedPositionedEntity> passedSpotEntities;
    private EnrouteElevationEntry[][] enrouteElevations;
    private PenetrationCalculation passingCalculation;
    private PenetrationCalculationResults results;

    #endregion

    #region Constructors & Destructors

    public ApproachingFeaturesData(DataManager dataManager, NavigationData navigationData, GpsServices gpsServices, SituationService situationService, WarningThresholdOptions thresholdOptions)
    {
      this.dataManager = dataManager;
      this.navigationData = navigationData;
      this.gpsServices = gpsServices;
      this.situationService = situationService;
      this.thresholdOptions = thresholdOptions;

      // Seeds placeholder results first, so Results.Parameters is never null when a navigation
      // handler casts it.
      PopulateWithNullData();

      // The timer is only started when the GPS device opens.
      updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(5 * 1000));
      updateTimer.Tick += OnUpdateTimerTick;

      gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;

      dataManager.AirspaceManager.EntitiesChanged += TriggerRefreshNextUpdate;
      dataManager.NotamManager.NotamsChanged += TriggerRefreshNextUpdate;
      thresholdOptions.OptionsChanged += TriggerRefreshNextUpdate;
      navigationData.GetAltitudeMonitor(10).ValueChanged += OnNavigationDataChanged;
      navigationData.GetHeadingMonitor(2).ValueChanged += OnNavigationDataChanged;
      navigationData.GetPositionMonitor(0.5).ValueChanged += OnNavigationDataChanged;
      navigationData.GetSpeedMonitor(10).ValueChanged += OnNavigationDataChanged;
      situationService.IsFlyingChanged += OnIsFlyingChanged;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the data manager.
    /// </summary>
    /// <value>The data manager.</value>
    public DataManager DataManager
    {
      get { return dataManager; }
    }

    #endregion

    #region Event Handlers

    private void OnIsFlyingChanged(object sender, EventArgs e)
    {
      Refresh();
    }

    private void OnGpsDeviceStateChanged(object sender, EventArgs e)
    {
      if (!gpsServices.IsDeviceOpen)
      {
        // Closing the device stops periodic work, cancels any running calculation and publishes
        // empty results.
        updateTimer.Stop();
        if (cancellationToken != null)
        {
          cancellationToken.Cancelled = true;
        }
        PopulateWithNullData();
        OnDataChanged(EventArgs.Empty);
        return;
      }

      // Opening clears the dirty flag and arms the quick first refresh in OnNavigationDataChanged.
      navigationDataChanged = false;
      firstUpdateAfterGpsOpen = true;

      updateTimer.Start();
    }

    private void PopulateWithNullData()
    {
      passedGeometryEntities = new List<PassedGeometryEntity<AirspaceEntity>>();
      passedSpotEntities = new List<PassedPositionedEntity>();
      enrouteElevations = new EnrouteElevationEntry[0][];

      InFlightParameters parameters = InFlightParameters.CreateInvalid();
      // The results share the new empty lists with the fields, and their NaN parameters make the
      // next navigation change mark the data dirty.
      results = new PenetrationCalculationResults {
        GeometryEntityResults = passedGeometryEntities,
        EnrouteElevations = enrouteElevations,
        Parameters = parameters,
        SpotEntityResults = passedSpotEntities,
        Msa = new float[0]
      };
    }

    private void TriggerRefreshNextUpdate(object sender, EventArgs e)
    {
      // Deferred: the refresh happens on the next timer tick, not here.
      navigationDataChanged = true;
    }

    private void OnNavigationDataChanged(object sender, EventArgs e)
    {
      if (navigationDataChanged && !firstUpdateAfterGpsOpen)
      {
        // Timer already being updated! Don't risk 2 invocations of Refresh()
        return;
      }

      // Compares the parameters the current results were computed from with live data.
      InFlightParameters parameters = (InFlightParameters)Results.Parameters;
      if (float.IsNaN(parameters.Altitude) || float.IsNaN(parameters.Heading) || float.IsNaN(parameters.Speed) || float.IsNaN(parameters.VerticalSpeed) || parameters.Position == EarthPosition.Unknown)
      {
        navigationDataChanged = true;
      }
      else if (float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Heading) || float.IsNaN(navigationData.Speed) || navigationData.Position == EarthPosition.Unknown)
      {
        navigationDataChanged = true;
      }
      else if (Math.Abs(BearingUtilities.GetDifference(parameters.Heading, navigationData.Heading)) >= 3)
      {
        // Thresholds: 3 degrees of heading, 200 of altitude, 20 of speed and 100 of vertical
        // speed, in the units NavigationData reports.
        navigationDataChanged = true;
      }
      else if (Math.Abs(parameters.Altitude - navigationData.Altitude) >= 200)
      {
        navigationDataChanged = true;
      }
      else if (Math.Abs(parameters.Speed - navigationData.Speed) >= 20)
      {
        navigationDataChanged = true;
      }
      else if (Math.Abs(parameters.VerticalSpeed - navigationData.VerticalSpeed) >= 100)
      {
        navigationDataChanged = true;
      }
      else
      {
        // Position drift: moving off the old heading by more than 1 degree over at least 0.1, or
        // moving more than 1 in any direction, needs a refresh. Example: with an old heading of
        // 090, being 0.2 away on bearing 093 triggers it, while 0.8 away straight along 090 does
        // not.
        double headingToPosition = GreatCircle.CalculateHeading(parameters.Position, navigationData.Position);
        double distanceToPosition = GreatCircle.CalculateDistance(parameters.Position, navigationData.Position);
        if (Math.Abs(BearingUtilities.GetDifference(headingToPosition, parameters.Heading)) > 1 && distanceToPosition >= 0.1)
        {
          navigationDataChanged = true;
        }

        if (!navigationDataChanged && distanceToPosition > 1)
        {
          navigationDataChanged = true;
        }
      }

      // Quick update after opening GPS device
      if (firstUpdateAfterGpsOpen && !float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.Heading) && !float.IsNaN(navigationData.Speed) && navigationData.Position != EarthPosition.Unknown)
      {
        // Refreshes at once on the first full fix instead of waiting up to 5 s for the timer; the
        // dirty flag is left as it is.
        firstUpdateAfterGpsOpen = false;
        Refresh();
      }
    }

    private void OnUpdateTimerTick(object sender, EventArgs e)
    {
      if (navigationDataChanged)
      {
        // At most one Refresh per tick, however many changes arrived since the last one.
        navigationDataChanged = false;
        Refresh();
      }
    }

    #endregion

    #region [Events] DataChanged

    public event EventHandler DataChanged;

    /// <summary>
    /// Raises the <see cref="DataChanged"/> event.
    /// </summary>
    /// <param name="e">The data associated with the event.</param>
    protected virtual void OnDataChanged(EventArgs e)
    {
      if (DataChanged != null)
      {
        // Marshals the event to the UI thread; the handler is read again there because subscribers
        // may change before the delegate runs.
        dataManager.Host.RunOnUIThread(delegate {
          EventHandler handler = DataChanged;
          if (handler != null)
          {
            handler(this, e);
          }
        });
      }
    }

    #endregion

    #region Private Methods

    private void Refresh()
    {
      // Any earlier calculation is told to stop before a new one starts or the data are reset.
      if (cancellationToken != null)
      {
        cancellationToken.Cancelled = true;
      }

      // A refresh needs position, altitude, heading and speed; vertical speed may be missing and
      // is then treated as 0 in RefreshFlying.
      if (navigationData.Position != EarthPosition.Unknown && !float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.Heading) && !float.IsNaN(navigationData.Speed))
      {
        RefreshFlying();
      }
      else
      {
        PopulateWithNullData();
        OnDataChanged(EventArgs.Empty);
      }
    }

    private void RefreshFlying()
    {
      if (navigationData.Position == EarthPosition.Unknown)
      {
        throw new InvalidOperationException();
      }
      if (float.IsNaN(navigationData.Heading))
      {
        throw new InvalidOperationException();
      }

      float verticalSpeed = float.IsNaN(navigationData.VerticalSpeed) ? 0 : navigationData.VerticalSpeed;

      // Build line of true courses:
      // 1. Ahead by VIEWAHEADMINUTES of flight, at least 10 miles
      float miles = Math.Max(navigationData.Speed * ApproachingFeaturesData.VIEWAHEADMINUTES / 60f, 10);
      // Example: a speed of 120 gives 120*10/60 = 20 ahead; a speed of 45 gives 7.5, which is
      // raised to the minimum of 10.
      RhumbLine aheadCourse = new RhumbLine(navigationData.Position, RhumbLine.CalculatePosition(
          navigationData.Position, navigationData.Heading, miles));
      // 2. Behind by VIEWBEHINDMILES miles
      RhumbLine behindCourse = new RhumbLine(GreatCircle.CalculatePosition(
          navigationData.Position, navigationData.Heading - 180, VIEWBEHINDMILES), navigationData.Position);

      // Obtain set of airspaces to be considered
      IEnumerable<AirspaceEntity> airspace = GetNavigationCandidateAirspace();

      // Routes are ordered behind then ahead, and IsCurrentDataAligned reads Routes[1] as the
      // ahead line. GetAltitudeBasedOnVerticalSpeed is passed in to estimate altitude along them.
      InFlightParameters parameters = new InFlightParameters(
          navigationData.Heading, navigationData.Speed, navigationData.Altitude,
          verticalSpeed, navigationData.Position, new [] { behindCourse, aheadCourse },
          airspace, DataManager, GetAltitudeBasedOnVerticalSpeed);
      // A fresh token per calculation, kept so that the next Refresh or a device close can cancel
      // it.
      cancellationToken = new PenetrationCalculationCancellationToken();
      parameters.CancellationToken = cancellationToken;
      StartCalculation(parameters);
    }

    private void StartCalculation(InFlightParameters parameters)
    {
      PenetrationCalculation calculation = new PenetrationCalculation(this, parameters);
      // A background thread at below-normal priority, so it does not keep the process alive.
      Thread thread = new Thread(TriggerAsyncCalculation)
                      {
                          Name = "Navigation Virtual Radar",
                          IsBackground = true,
                          Priority = ThreadPriority.BelowNormal
                      };
      // Published under the lock before Start, so the new thread finds this calculation.
      lock (sync)
      {
        passingCalculation = calculation;
      }

      thread.Start();

    }

    private IEnumerable<AirspaceEntity> GetNavigationCandidateAirspace()
    {
      // Lazy: the managers are read only when the calculation enumerates the sequence. All
      // airspace entities come first, then NOTAM-mapped entities.
      foreach (AirspaceEntity airspace in DataManager.AirspaceManager)
      {
        yield return airspace;
      }

      // Add the airspace caused by Notams
      foreach (AirspaceEntity airspace in DataManager.NotamManager.MappedEntities)
      {
        Notam notam = airspace as Notam;
        // NOTAMs with Radius 999 are left out; every other mapped entity, NOTAM or not, is
        // included.
        if (notam != null && notam.Radius == 999)
        {
          continue;
        }

        yield return airspace;
      }
    }

    private void TriggerAsyncCalculation()
    {
      PenetrationCalculation calculation = null;
      lock (sync)
      {
        calculation = passingCalculation;
      }
      if (calculation != null)
      {
        calculation.CalculateAsync();
      }
    }

    private float GetAltitudeBasedOnVerticalSpeed(PenetrationCalculationParameters parameters, EarthPosition position, double distance)
    {
      InFlightParameters inFlightParameters = (InFlightParameters)parameters;
      // Within 1 of the start, the current altitude is used unchanged.
      if (distance < 1)
      {
        // The navigation position itself (or thereabouts)
        return inFlightParameters.Altitude;
      }

      // Account for the fact that the position is desplaced forwards by 1nm relative to the actual aircraft position
      distance -= 1;

      // Time is distance/speed*60, so with speed per hour it is in minutes, and altitude then
      // changes by vertical speed per minute. Example: distance 11, speed 120, vertical speed 500
      // and altitude 3000 give (11-1)/120*60 = 5 minutes and 3000 + 2500 = 5500.
      double time = distance / inFlightParameters.Speed * 60;

      // Zero speed with a positive distance gives infinite time, and the current altitude is then
      // returned.
      if (!double.IsPositiveInfinity(time))
      {
        double adjustment = inFlightParameters.VerticalSpeed * time;
        double newAltitude = inFlightParameters.Altitude + adjustment;
        return (float)newAltitude;
      }

      return ((InFlightParameters)parameters).Altitude;
    }

    #endregion

    #region IPenetrationDataSupply implementation

    public void SignalCalculationComplete(PenetrationCalculationResults results)
    {
      // Callback from the penetration calculation: stores its lists and results, which then become
      // the baseline for the comparisons in OnNavigationDataChanged.
      PassedAirspace = results.GeometryEntityResults;
      PassedEntities = results.SpotEntityResults;
      EnrouteElevations = results.EnrouteElevations;

      Results = results;
      OnDataChanged(EventArgs.Empty);
    }

    public PenetrationCalculationResults Results
    {
      get
      {
        return this.results;
      }
      private set
      {
        this.results = value;
      }
    }

    public IList<PassedPositionedEntity> PassedEntities
    {
      get
      {
        return this.passedSpotEntities;
      }
      private set
      {
        this.passedSpotEntities = value;
      }
    }

    public EnrouteElevationEntry[][] EnrouteElevations
    {
      get { return this.enrouteElevations; }
      private set { this.enrouteElevations = value; }
    }

    public IList<PassedGeometryEntity<AirspaceEntity>> PassedAirspace
    {
      get
      {
        return this.passedGeometryEntities;
      }
      private set
      {
        this.passedGeometryEntities = value;
      }
    }

    public Garvelix.Aviation.Managers.TerrainElevationProvider TerrainElevation
    {
      get
      {
        return DataManager.TerrainElevation;
      }
    }

    public void Invoke(PelroZoAction method)
    {
      DataManager.Host.EnqueueOperation(method, true);
    }

    public WarningThresholdOptions ThresholdOptions
    {
      get { return thresholdOptions; }
    }

    #endregion
  }
}
