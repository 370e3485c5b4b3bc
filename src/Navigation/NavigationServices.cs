/*
 * Builds the in-flight navigation services around one shared NavigationData and GpsServices, and
 * reacts to their events. Opening or closing the GPS device switches timers, NOTAM date filtering,
 * aircraft following and altitude-based map clipping between in-flight and planning behaviour. A
 * course change may post a turn alert with a wind-corrected magnetic heading. RouteDirect rewrites
 * the selected journey to fly to a target. While a GpsSimulator is the provider, a one-second
 * timer steers and climbs the simulated aircraft along the current course.
 */
namespace Garvelix.PelroZo.Navigation
{
	using System;
    using System.IO;
	using System.Collections.Generic;
	using System.Globalization;

	using Garvelix.Aviation;
	using Garvelix.Aviation.Managers;
	using Garvelix.Mapping;
	using Garvelix.Mapping.Managers;
	using Garvelix.PelroZo.Briefing;
	using Garvelix.PelroZo.Mapping;
	using Garvelix.PelroZo.Navigation.Instruments;
	using Garvelix.PelroZo.Planning;
	using Garvelix.PelroZo.Properties;

	internal class NavigationServices
	{
		private ApplicationEnvironment environment;
		private Trip trip;
		private DataManager dataManager;
		private PlanningServices planningServices;
		private MappingOptions mappingOptions;
		private AircraftDisplayOptions aircraftDisplayOptions;
		private NavigationOptions navigationOptions;
		private Options options;
		private InstrumentOptions instrumentOptions;
		private DocumentManagement documentManagement;
		private WaypointManager waypointManager;
		private AtmosphericModelManager atmosphericModel;
		private IndependentTimer flyingMinuteTimer;
		private IndependentTimer flyingSimulatorTimer;
		private NavigationData navigationData;
		private GpsServices gpsServices;
		private ApproachingFeaturesData approachingFeaturesData;
		private CourseGuard courseGuard;
		private JourneyLogger journeyLogger;
		private WarningService warningService;
		private ApproachServices extendedCentreline;
		private SituationService situationService;
		private GroundSituationService groundSituationService;
		private TimerService timerService;
		private VerticalNavigationService verticalNavigationService;
		private GlideSafe glideSafe;
		private ClimbDescentService climbDescentService;
		private OtherAircraftService otherAircraftService;


		public NavigationServices(ApplicationEnvironment environment, Trip trip, DataManager dataManager, WarningThresholdOptions thresholdOptions)
		{
			this.environment = environment;
			this.trip = trip;
			this.dataManager = environment.DataManager;
			planningServices = environment.PlanningServices;
			mappingOptions = environment.Options.MappingOptions;
			aircraftDisplayOptions = environment.Options.AircraftDisplayOptions;
			documentManagement = environment.DocumentManagement;
			navigationOptions = environment.Options.NavigationOptions;
			instrumentOptions = environment.Options.InstrumentOptions;
			options = environment.Options;
			waypointManager = environment.DataManager.WaypointManager;
			atmosphericModel = environment.AtmosphericModelManager;

			// Both timers are created here but only enabled in OnGpsDeviceStateChanged.
			flyingMinuteTimer = new  IndependentTimer(TimeSpan.FromMinutes(1));
			flyingMinuteTimer.Tick += OnFlyingMinuteTimerTick;

			flyingSimulatorTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			flyingSimulatorTimer.Tick += OnFlyingSimulatorTimerTick;

			// Order matters: each service is built after every service it receives. The
			// NavigationData and GpsServices properties used below return fields already assigned
			// above.
			navigationData = new NavigationData();
			gpsServices = new GpsServices(navigationData, environment);
			situationService = new SituationService(gpsServices, navigationData, dataManager);
			groundSituationService = new GroundSituationService(situationService, navigationData);
			timerService = new TimerService(situationService);
			approachingFeaturesData = new ApproachingFeaturesData(dataManager, NavigationData, GpsServices, SituationService, thresholdOptions);
			courseGuard = new CourseGuard(trip, gpsServices, navigationData, environment.Options.NavigationOptions, situationService);
			warningService = new WarningService(gpsServices, situationService, approachingFeaturesData, NavigationData, environment.Options.NavigationOptions, thresholdOptions, courseGuard, timerService);
			journeyLogger = new JourneyLogger(environment.MessageLog, gpsServices, navigationData, dataManager.WaypointManager, warningService, situationService);
			extendedCentreline = new ApproachServices(trip, courseGuard, situationService, dataManager.WaypointManager, environment.Options.ExtendedCentrelineOptions, navigationData);
			verticalNavigationService = new VerticalNavigationService(environment.Trip, navigationData, courseGuard, situationService);
			glideSafe = new GlideSafe(navigationData, dataManager.TerrainElevation, atmosphericModel, trip, environment.Options.GlideSafeOptions);
			climbDescentService = new ClimbDescentService(navigationData, trip, courseGuard);
			otherAircraftService = new OtherAircraftService(navigationData, situationService);
			new TrafficWarningService(otherAircraftService, navigationData, situationService, warningService);

			// The geoid table is attached only when the packaged file exists.
			string filename = Path.Combine(dataManager.PackagedResourcesPath, "WW15MGH.DAC");
			if (File.Exists(filename))
			{
				gpsServices.Geoid = new GeoidLookupTable(filename);
			}

			navigationData.GetAltitudeMonitor(100).ValueChanged += OnAltitudeChanged;
			gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
			verticalNavigationService.StateChanged += OnVerticalNavigationStateChanged;
			courseGuard.CourseChanged += OnCourseChanged;

			environment.TafMetarContainer.MetarAdded += OnMetarAdded;
			environment.TafMetarContainer.TafAdded += OnTafAdded;

			mappingOptions.OptionsChanged += OnMappingOptionsChanged;
			// Set here and again on every mapping options change, so the IFR flag tracks the chart
			// features.
			warningService.Ifr = mappingOptions.Features == ChartFeatures.Ifr;
		}

		private void OnMappingOptionsChanged(object sender, EventArgs e)
		{
			warningService.Ifr = mappingOptions.Features == ChartFeatures.Ifr;
		}

		/// <summary>
		/// Creates a simulated aircraft and starts it moving. It starts at the journey start, or at
		/// a fixed parsed position with height 1700 when the journey has no legs.
		/// </summary>
		public static GpsSimulator CreateSimulator(Journey journey, DataManager dataManager, AtmosphericModelManager atmosphericModel, OtherAircraftService otherAircraft)
		{
			EarthPosition origin = journey.Legs.Count != 0 ? journey.Start.Position : EarthPosition.Parse("N505203.90 W0030108.60");
			float height = 1700;

			if (journey.Legs.Count != 0)
			{
				// With legs, the start height is the aerodrome elevation when the start resolves
				// to an aerodrome; otherwise it is the simplified terrain elevation there.
				Aerodrome aerodrome = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(origin) as Aerodrome;
				if (aerodrome != null)
				{
					height = aerodrome.GetElevation(dataManager.TerrainElevation);
				}
				else
				{
					height = TerrainElevationProvider.SimplifyElevation(dataManager.TerrainElevation.GetPreciseElevationFeet(origin));
				}
			}

			// Initial heading is the first leg's track, or 26 with no legs. Speed is the cruise
			// true airspeed at the journey level's altitude for index 0.
			float heading = journey.Legs.Count != 0 ? (float)journey.Legs[0].Track : 26f;
			float cruiseSpeed = (float)journey.CruiseProfile.GetTrueAirspeed(journey.Level.GetAltitude(0));
			GpsSimulator simulator = new GpsSimulator(otherAircraft, dataManager.TerrainElevation, atmosphericModel, origin, height, cruiseSpeed, heading);

			simulator.Aircraft.Start();

			return simulator;
		}

		private void OnCourseChanged(object sender, EventArgs e)
		{
			// An alert needs the option on, an active course, the aircraft flying, and a known
			// heading and position; otherwise it returns silently.
			if (!navigationOptions.AlertForTurning)
			{
				return;
			}
			else if (courseGuard.Course == null || !situationService.IsFlying)
			{
				return;
			}
			else if (!float.IsNaN(navigationData.Heading) && navigationData.Position != EarthPosition.Unknown)
			{
				double head = RhumbLine.CalculateHeading(navigationData.Position, courseGuard.Course.Finish.Position);

				// Only differences of 15 degrees or more alert. Example: heading 070 against a
				// bearing of 090 alerts, but 080 does not.
				if (Math.Abs(BearingUtilities.GetDifference(navigationData.Heading, head)) >= 15)
				{
					string turnTo = "Next Waypoint";

					Waypoint turnToWaypoint = waypointManager.ResolveOrFindCloseWaypoint(courseGuard.Course.Finish.Position);

					if (turnToWaypoint != null)
					{
						turnTo = turnToWaypoint.Name;
					}

					bool trackRequired = false;

					// When altitude and wind are known, the bearing becomes the heading that flies
					// it, using wind and true airspeed at the current altitude. trackRequired then
					// marks the value as a heading.
					if (!float.IsNaN(navigationData.Altitude))
					{
						Velocity wind = atmosphericModel.GetWind(DateTime.UtcNow, navigationData.Position, new VerticalPosition((int)navigationData.Altitude));

						// We need pressure level data to be available.
						if (wind != Velocity.Invalid)
						{
							double tas = courseGuard.Course.EffectiveCruiseProfile.GetTrueAirspeed(navigationData.Altitude);
							Velocity result = Velocity.FindHeadingAndGroundspeed(wind, head, tas);

							if (result != Velocity.Invalid)
							{
								head = result.Direction;
								trackRequired = true;
							}
						}
					}

					string ts = "T";

					// A wind-corrected heading is always made magnetic; a plain track is made
					// magnetic only under magnetic display. Example: heading 095 with declination
					// 3 becomes 092M.
					if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic || trackRequired)
					{
						MagneticDeclinationWarning dw;
						float declination = (float)dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, navigationData.Altitude, out dw);
						head -= declination;
						ts = "M";
					}

					string s;

					// Separate templates word a wind-corrected heading and a plain track.
					if (trackRequired)
					{
						s = string.Format(LanguageStrings.NoticeTurnForWaypointHeading, turnTo, FormattingOptions.Default.FormatAngle(head, true) + ts);

					}
					else
					{
						s = string.Format(LanguageStrings.NoticeTurnForWaypointTrack, turnTo, FormattingOptions.Default.FormatAngle(head, true) + ts);
					}

					warningService.AddAlert(new Alert(s, PelroZoSound.Information));
				}
			}
		}

		private void OnVerticalNavigationStateChanged(object sender, EventArgs e)
		{
		}

		private void OnMetarAdded(object sender, MetarAddedEventArgs e)
		{
		}

		private void OnTafAdded(object sender, TafAddedEventArgs e)
		{
		}

		/// <summary>
		/// Adds a station to a list. Every entry but the first gets the culture's list separator
		/// plus a space before it. It uses the aerodrome name when the ICAO entity resolves, else
		/// the identifier. Example: with a comma separator, adding two stations gives "NameA,
		/// IdentB".
		/// </summary>
		private void AppendWeatherStationName(ref string stations, IcaoEntity entity)
		{
			if (stations.Length != 0)
			{
				stations += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
			}

			Aerodrome referent = dataManager.WaypointManager.AerodromeManager.FindByIcao(entity);

			if (referent != null)
			{
				stations += referent.Name;
			}
			else
			{
				stations += entity.Identifier;
			}
		}

		/// <summary>
		/// Nearby aerodromes come first: those within 50, widened to 100 only when none are found,
		/// and none when position is unknown. Route aerodromes not already listed are appended in
		/// journey order.
		/// </summary>
		public IEnumerable<Aerodrome> GetRouteDirectTargets(Journey journey, WaypointManager waypointManager)
		{
			List<Aerodrome> aerodromes = new List<Aerodrome>();

			if (navigationData.Position != EarthPosition.Unknown)
			{
				aerodromes.AddRange(waypointManager.AerodromeManager.FindWithin(navigationData.Position, 50));

				if (aerodromes.Count == 0)
				{
					aerodromes.AddRange(waypointManager.AerodromeManager.FindWithin(navigationData.Position, 100));
				}
			}

			foreach (Turningpoint turningPoint in journey.GetWaypoints())
			{
				Aerodrome aerodrome = waypointManager.ResolveWaypoint(turningPoint.Position) as Aerodrome;

				if (aerodrome != null && !aerodromes.Contains(aerodrome))
				{
					aerodromes.Add(aerodrome);
				}
			}

			return aerodromes;
		}

		/// <summary>
		/// Returns false only when position is unknown; otherwise it applies one of three rewrites
		/// and returns true.
		/// </summary>
		public bool RouteDirect(Trip trip, EarthPosition targetPosition)
		{
			if (navigationData.Position == EarthPosition.Unknown)
			{
				return false;
			}

			// First case: the target is the finish of the current leg or a later leg.
			RhumbLineLeg target = GetLegLaterInRouteOrCurrent(targetPosition);

			if (target != null)
			{
				int fromIndex = trip.SelectedJourney.Legs.IndexOf(courseGuard.Course);
				int toIndex = trip.SelectedJourney.Legs.IndexOf(target);

				if (fromIndex != -1 && toIndex != -1 && toIndex >= fromIndex)
				{
					trip.SelectedJourney.BeginBulkChanges();

					// Example: legs L0–L4, course L1, target finishing L3 (from 1, to 3).
					// Inserting at 1 gives L0 N L1 L2 L3 L4, then two removals at index 2 leave L0
					// N L3 L4. A target finishing the current leg removes nothing.
					trip.SelectedJourney.Legs.Insert(fromIndex, new RhumbLineLeg(new Turningpoint(navigationData.Position)));

					for (int toDelete = 0; toDelete < toIndex - fromIndex; toDelete++)
					{
						trip.SelectedJourney.Legs.RemoveAt(fromIndex + 1);
					}

					trip.SelectedJourney.EndBulkChanges();

					return true;
				}
			}

			Waypoint waypoint = dataManager.WaypointManager.ResolveWaypoint(targetPosition);

			// Second case: for a reporting point, legs before the leg found by
			// CourseGuard.GetNavigatingLeg are dropped. The journey then starts at the aircraft,
			// and a leg built on the target goes first.
			if (waypoint is ReportingPoint)
			{
				target = CourseGuard.GetNavigatingLeg(trip.SelectedJourney.Legs, targetPosition, 0);

				if (target != null)
				{
					trip.SelectedJourney.BeginBulkChanges();

					while (trip.SelectedJourney.Legs[0] != target)
					{
						trip.SelectedJourney.Legs.RemoveAt(0);
					}

					trip.SelectedJourney.Start.Position = navigationData.Position;
					trip.SelectedJourney.Legs.Insert(0, new RhumbLineLeg(new Turningpoint(targetPosition)));

					trip.SelectedJourney.EndBulkChanges();

					return true;
				}
			}

			// Fallback: the route becomes a two-point journey from the aircraft to the target. The
			// document is cleared before and told of an import after.
			documentManagement.ClearRouteAndSelection(true);
			trip.SelectedJourney.BeginBulkChanges();
			trip.SelectedJourney.Clear();
			trip.SelectedJourney.AddTurningpoint(navigationData.Position);
			trip.SelectedJourney.AddTurningpoint(targetPosition);
			trip.SelectedJourney.EndBulkChanges();
			documentManagement.NotifyRouteImported();

			return true;
		}

		/// <summary>
		/// Searches from the current course's index to the end for a leg whose finish equals the
		/// target exactly. Returns null with no course, when the course is not in the selected
		/// journey, or when nothing matches.
		/// </summary>
		private RhumbLineLeg GetLegLaterInRouteOrCurrent(EarthPosition targetPosition)
		{
			if (courseGuard.Course != null)
			{
				int fromIndex = trip.SelectedJourney.Legs.IndexOf(courseGuard.Course);

				if (fromIndex != -1)
				{
					for (int x = fromIndex; x < trip.SelectedJourney.Legs.Count; x++)
					{
						if (trip.SelectedJourney.Legs[x].Finish.Position == targetPosition)
						{
							return trip.SelectedJourney.Legs[x];
						}
					}
				}
			}

			return null;
		}

		private void OnFlyingSimulatorTimerTick(object sender, EventArgs e)
		{
			// This timer is enabled only while the provider is a GpsSimulator.
			GpsSimulator simulator = (GpsSimulator)gpsServices.GpsProvider;

			// Per-minute rates are scaled by the interval in minutes; at one second the multiplier
			// is 1/60.
			float multiplier = (float)flyingSimulatorTimer.Interval.TotalMinutes;

			if (courseGuard.Course != null)
			{
				EarthPosition target;
				double turnRate;

				// Near the leg finish (within 1), it aims at the next leg's finish if one exists
				// and is not the alternate. It turns at 120 rather than 60 per minute, which is 2
				// or 1 degrees per one-second tick.
				if (GreatCircle.CalculateDistance(simulator.Aircraft.Position, courseGuard.Course.Finish.Position) <= 1 &&
				    courseGuard.Course.Finish.RouteStartingFrom != null && courseGuard.Course.Finish.RouteStartingFrom != courseGuard.Course.Journey.Alternate)
				{
					target = courseGuard.Course.Finish.RouteStartingFrom.Finish.Position;
					turnRate = 120f * multiplier;
				}
				else
				{
					target = courseGuard.Course.Finish.Position;
					turnRate = 60f * multiplier;
				}

				double heading = GreatCircle.CalculateHeading(simulator.Aircraft.Position, target);
				double difference = BearingUtilities.GetDifference(heading, simulator.Aircraft.Heading);

				// Turns only when off by at least two steps, so the heading settles instead of
				// swinging past the target. Example: at 1 degree per tick, a 1.5 degree error is
				// left alone.
				if (Math.Abs(difference) >= turnRate * 2)
				{
					simulator.Aircraft.Heading += (float)(difference > 0 ? -turnRate : turnRate);
				}
			}

			// Altitude changes only from speed 30 upward.
			if (simulator.Aircraft.Speed >= 30)
			{
				if (verticalNavigationService.State != null)
				{
					int target = verticalNavigationService.State.Level.GetAltitude(0);

					// Climbs or descends by the profile rate times the multiplier, clamped at the
					// vertical navigation level. Example: a 600 fpm climb adds 10 per tick.
					// Descent adds the descent rate, and Math.Max stops it at the target.
					if (target > simulator.Aircraft.Altitude)
					{
						simulator.Aircraft.Altitude = Math.Min(simulator.Aircraft.Altitude + (float)trip.Aircraft.ClimbProfile.GetClimbFpm(simulator.Aircraft.Altitude) * multiplier, (float)target);
					}
					else if (target < simulator.Aircraft.Altitude)
					{
						simulator.Aircraft.Altitude = Math.Max(simulator.Aircraft.Altitude + (float)trip.Aircraft.DescentProfile.GetDescentFpm(simulator.Aircraft.Altitude) * multiplier, (float)target);
					}
				}
				else
				{
					// Climb to 1000 feet above the ground.

					int minimumHeight = TerrainElevationProvider.SimplifyElevation(dataManager.TerrainElevation.GetMaximumElevationFeet(simulator.Aircraft.Position)) + 1000;

					// With no vertical target, it climbs until 1000 above the highest terrain at
					// the aircraft position.
					if (simulator.Aircraft.Altitude < minimumHeight)
					{
						simulator.Aircraft.Altitude += (float)trip.Aircraft.ClimbProfile.GetClimbFpm(simulator.Aircraft.Altitude) * multiplier;
					}
				}
			}
		}

		private void OnFlyingMinuteTimerTick(object sender, EventArgs e)
		{
			SetNotamFilterTimes();

		}

		private void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
			// An open device means in flight. The minute timer refreshes NOTAM dates, planned
			// times and levels stop driving NOTAM filtering and map clipping, and the map follows
			// the aircraft. Closing reverses these and clears the climb/descent target.
			flyingMinuteTimer.IsEnabled = gpsServices.IsDeviceOpen;
			planningServices.ApplyPlannedTimesToNotamFiltering = !gpsServices.IsDeviceOpen;

			if (gpsServices.IsDeviceOpen)
			{
				// Refreshed at once so filtering does not wait for the first minute tick.
				SetNotamFilterTimes();
			}

			flyingSimulatorTimer.IsEnabled = gpsServices.IsDeviceOpen && gpsServices.GpsProvider is GpsSimulator;
			aircraftDisplayOptions.FollowEnabled = gpsServices.IsDeviceOpen;
			planningServices.ApplyPlannedLevelsToMapClipping = !gpsServices.IsDeviceOpen;

			if (gpsServices.IsDeviceOpen)
			{
				SetMapClipping();

				// At most one notice is shown: simulator help, else a trial notice chosen by which
				// license is in evaluation.
				if (gpsServices.GpsProvider is GpsSimulator)
				{
					WarningService.AddAlert(new Alert(LanguageStrings.HelpSimulator, PelroZoSound.None));
				}
				else if (gpsServices.IsTrialVersion && environment.Licensing.Licenses.PlanningLicense.Type == PelroZoLicenseType.Evaluation)
				{
					UserInterfaceServices.Instance.ShowMessage(string.Format(LanguageStrings.NoticeNavigationFreeTrial, 30));
				}
				else if (gpsServices.IsTrialVersion && environment.Licensing.Licenses.NavigationLicense.Type == PelroZoLicenseType.Evaluation)
				{
					UserInterfaceServices.Instance.ShowMessage((string.Format(LanguageStrings.NoticeNavigationEmergencyUse, 30)));
				}
			}
			else
			{
				climbDescentService.Target = null;
			}
		}

		private void SetNotamFilterTimes()
		{
			dataManager.NotamManager.MappingOptions.SetGeneralDates(3, false);

		}

		private void OnAltitudeChanged(object sender, EventArgs e)
		{
			// Altitude drives clipping only while the device is open; otherwise planned levels
			// drive it.
			if (gpsServices.IsDeviceOpen)
			{
				SetMapClipping();
			}
		}

		private void SetMapClipping()
		{
			mappingOptions.SetVerticalClippingForNavigation(navigationData.Altitude);
		}

		public OtherAircraftService OtherAircraftService
		{
			get { return otherAircraftService; }
		}

		public ClimbDescentService ClimbDescentService
		{
			get { return climbDescentService; }
		}

		public GlideSafe GlideSafe
		{
			get { return glideSafe; }
		}

		public VerticalNavigationService VerticalNavigationService
		{
			get { return verticalNavigationService; }
		}

		public SituationService SituationService
		{
			get { return situationService; }
		}

		public GroundSituationService GroundSituationService
		{
			get { return groundSituationService; }
		}

		public TimerService TimerService
		{
			get { return timerService; }
		}

		public ApproachServices ExtendedCentrelinePlotter
		{
			get { return extendedCentreline; }
		}

		public WarningService WarningService
		{
			get { return warningService; }
		}

		public JourneyLogger JourneyLogger
		{
			get { return journeyLogger; }
		}

		public CourseGuard CourseGuard
		{
			get { return courseGuard; }
		}

		public ApproachingFeaturesData ApproachingFeaturesData
		{
			get { return approachingFeaturesData; }
		}

		public GpsServices GpsServices
		{
			get { return gpsServices; }
		}

		public NavigationData NavigationData
		{
			get { return navigationData; }
		}
	}
}
