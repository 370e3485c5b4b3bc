using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Decides the one in-flight warning shown on the warning bar, and queues the short alerts
	/// shown one after another.
	/// </summary>
	/// <remarks>
	/// Warnings come from the virtual radar (airspace, obstructions and terrain ahead), the course
	/// guard (off course), the timers, the GPS fix and the traffic service. When several are
	/// active the most urgent wins, in this order: traffic, GPS, terrain, obstruction, airspace,
	/// off course, timer. A dismissed warning stays away until its cause goes and comes back.
	/// </remarks>
	internal class WarningService
	{
		/// <summary>
		/// How long each alert stays current before the next queued one replaces it.
		/// </summary>
		private static readonly TimeSpan AlertDuration = TimeSpan.FromSeconds(5);

		private GpsServices gpsServices;
		private SituationService situationService;
		private ApproachingFeaturesData approachingFeaturesData;
		private NavigationData navigationData;
		private NavigationOptions navigationOptions;
		private WarningThresholdOptions thresholdOptions;
		private CourseGuard courseGuard;
		private TimerService timerService;

		private object warning;
		private bool ifr;

		private TrafficWarning trafficWarning;
		private GpsWarning gpsWarning;
		private TerrainWarning terrainWarning;
		private ObstructionWarning obstructionWarning;
		private AirspaceWarning airspaceWarning;
		private OffCourseWarning offCourseWarning;
		private TimerWarning timerWarning;

		/// <summary>
		/// Each time a condition starts afresh its version goes up, so dismissing one version
		/// keeps only that occurrence away.
		/// </summary>
		private int gpsVersion, terrainVersion, offCourseVersion, timerVersion;
		private int dismissedGpsVersion = -1, dismissedTerrainVersion = -1, dismissedOffCourseVersion = -1;

		private List<AirspaceEntity> dismissedAirspace = new List<AirspaceEntity>();
		private List<Entity> dismissedObstructions = new List<Entity>();

		/// <summary>
		/// The airspace the aircraft was in at the last calculation; null until a calculation has
		/// been seen, so the first one (and the first after the simulator jumps) raises no
		/// entered or exited events.
		/// </summary>
		private List<AirspaceEntity> insideAirspace;

		private bool seenGpsFix;

		private Queue<Alert> alerts = new Queue<Alert>();
		private Alert currentAlert;
		private DateTime currentAlertExpires;
		private IndependentTimer updateTimer;

		public event EventHandler WarningChanged;
		public event EventHandler<AirspaceEventArgs> AirspaceEntered;
		public event EventHandler<AirspaceEventArgs> AirspaceExited;
		/// <summary>
		/// Raised whenever the current alert changes, also when the last alert expires and
		/// CurrentAlert becomes null.
		/// </summary>
		public event EventHandler<AlertEventArgs> AlertActivated;

		public WarningService(GpsServices gpsServices, SituationService situationService, ApproachingFeaturesData approachingFeaturesData,
			NavigationData navigationData, NavigationOptions navigationOptions, WarningThresholdOptions thresholdOptions,
			CourseGuard courseGuard, TimerService timerService)
		{
			this.gpsServices = gpsServices;
			this.situationService = situationService;
			this.approachingFeaturesData = approachingFeaturesData;
			this.navigationData = navigationData;
			this.navigationOptions = navigationOptions;
			this.thresholdOptions = thresholdOptions;
			this.courseGuard = courseGuard;
			this.timerService = timerService;

			approachingFeaturesData.DataChanged += OnApproachingFeaturesChanged;
			courseGuard.CourseStatusChanged += OnCourseStatusChanged;
			courseGuard.CourseChanged += OnCourseStatusChanged;
			timerService.TimersChanged += OnTimersChanged;
			gpsServices.DeviceStateChanged += OnGpsStateChanged;
			navigationData.GpsFixStateChanged += OnGpsStateChanged;
			situationService.IsFlyingChanged += OnIsFlyingChanged;
			navigationOptions.OptionsChanged += OnApproachingFeaturesChanged;
			thresholdOptions.OptionsChanged += OnApproachingFeaturesChanged;

			// Once a second: a timer reset from the warning bar raises no event, and alerts expire.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			updateTimer.Tick += OnUpdateTimerTick;
			updateTimer.Start();
		}

		#region Warning

		/// <summary>
		/// The warning shown: a TrafficWarning, GpsWarning, TerrainWarning, ObstructionWarning,
		/// AirspaceWarning, OffCourseWarning or TimerWarning, or null for none.
		/// </summary>
		public object Warning
		{
			get { return warning; }
		}

		/// <summary>
		/// True while the chart shows IFR features; airspace warnings and entry alerts are then
		/// not given.
		/// </summary>
		public bool Ifr
		{
			get { return ifr; }
			set
			{
				if (value != ifr)
				{
					ifr = value;
					// The airspace counted as entered changes with the mode, which is no flight
					// into or out of it.
					insideAirspace = null;
					UpdateApproachingFeatureWarnings();
				}
			}
		}

		protected virtual void OnWarningChanged(EventArgs e)
		{
			if (WarningChanged != null)
				WarningChanged(this, e);
		}

		/// <summary>
		/// Picks the most urgent active warning, raising WarningChanged when it changes.
		/// </summary>
		private void ChooseWarning()
		{
			object chosen = null;
			if (trafficWarning != null)
				chosen = trafficWarning;
			else if (gpsWarning != null && gpsWarning.Version != dismissedGpsVersion)
				chosen = gpsWarning;
			else if (terrainWarning != null && terrainWarning.Version != dismissedTerrainVersion)
				chosen = terrainWarning;
			else if (obstructionWarning != null)
				chosen = obstructionWarning;
			else if (airspaceWarning != null)
				chosen = airspaceWarning;
			else if (offCourseWarning != null && offCourseWarning.Version != dismissedOffCourseVersion)
				chosen = offCourseWarning;
			else if (timerWarning != null)
				chosen = timerWarning;

			if (chosen != warning)
			{
				warning = chosen;
				OnWarningChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets the traffic warning; null clears it.
		/// </summary>
		public void SetTrafficWarning(TrafficWarning trafficWarning)
		{
			if (trafficWarning != null && this.trafficWarning != null)
			{
				// The same instance is updated in place, so the bar keeps showing one warning.
				this.trafficWarning.HorizontalDistance = trafficWarning.HorizontalDistance;
				this.trafficWarning.DistanceAbove = trafficWarning.DistanceAbove;
				this.trafficWarning.RelativeBearing = trafficWarning.RelativeBearing;
			}
			else
			{
				this.trafficWarning = trafficWarning;
			}
			ChooseWarning();
		}

		/// <summary>
		/// Keeps an airspace or obstruction away until it is no longer ahead.
		/// </summary>
		public void DismissWarning(AirspaceWarning airspaceWarning)
		{
			if (!dismissedAirspace.Contains(airspaceWarning.PassedAirspace.Airspace))
				dismissedAirspace.Add(airspaceWarning.PassedAirspace.Airspace);
			if (this.airspaceWarning == airspaceWarning)
				this.airspaceWarning = null;
			UpdateApproachingFeatureWarnings();
		}

		public void DismissWarning(ObstructionWarning obstructionWarning)
		{
			if (!dismissedObstructions.Contains(obstructionWarning.PassedEntity.Entity))
				dismissedObstructions.Add(obstructionWarning.PassedEntity.Entity);
			if (this.obstructionWarning == obstructionWarning)
				this.obstructionWarning = null;
			UpdateApproachingFeatureWarnings();
		}

		public void DismissGpsWarning()
		{
			if (gpsWarning != null)
				dismissedGpsVersion = gpsWarning.Version;
			ChooseWarning();
		}

		public void DismissOffCourseWarning()
		{
			if (offCourseWarning != null)
				dismissedOffCourseVersion = offCourseWarning.Version;
			ChooseWarning();
		}

		public void DismissTerrainWarning()
		{
			if (terrainWarning != null)
				dismissedTerrainVersion = terrainWarning.Version;
			ChooseWarning();
		}

		/// <summary>
		/// The simulated aircraft has been moved by hand: the airspace it was in no longer
		/// counts, so the jump raises no entered or exited alerts, and the radar is read afresh.
		/// </summary>
		public void OnSimulatorManipulated()
		{
			insideAirspace = null;
			dismissedAirspace.Clear();
			dismissedObstructions.Clear();
			UpdateApproachingFeatureWarnings();
		}

		private void OnIsFlyingChanged(object sender, EventArgs e)
		{
			UpdateApproachingFeatureWarnings();
			UpdateOffCourseWarning();
		}

		private void OnApproachingFeaturesChanged(object sender, EventArgs e)
		{
			UpdateApproachingFeatureWarnings();
		}

		private void OnCourseStatusChanged(object sender, EventArgs e)
		{
			UpdateOffCourseWarning();
			// Airspace warnings may be held back while on course.
			if (navigationOptions.SuppressAirspaceWarningsWhenOnCourse)
				UpdateApproachingFeatureWarnings();
		}

		private void OnTimersChanged(object sender, EventArgs e)
		{
			UpdateTimerWarning();
		}

		private void OnUpdateTimerTick(object sender, EventArgs e)
		{
			UpdateTimerWarning();
			if (currentAlert != null && DateTime.UtcNow >= currentAlertExpires)
				ActivateNextAlert();
		}

		private void OnGpsStateChanged(object sender, EventArgs e)
		{
			if (!gpsServices.IsDeviceOpen)
			{
				seenGpsFix = false;
				gpsWarning = null;
			}
			else if (navigationData.GpsFixState != GpsFixState.None)
			{
				seenGpsFix = true;
				gpsWarning = null;
			}
			else if (seenGpsFix && gpsWarning == null)
			{
				// The fix was lost after one had been had: a new occurrence.
				gpsWarning = new GpsWarning("GPS Signal Lost", "The position is not being updated.", ++gpsVersion);
			}
			ChooseWarning();
		}

		private void UpdateOffCourseWarning()
		{
			bool offCourse = navigationOptions.WarnAboutFlyingOffCourse && situationService.IsFlying && courseGuard.Course != null &&
				(courseGuard.CourseStatus == CourseStatus.OffCourseConverging || courseGuard.CourseStatus == CourseStatus.OffCourseDiverging ||
				 courseGuard.CourseStatus == CourseStatus.OnDirectBack || courseGuard.CourseStatus == CourseStatus.OffDirectBack);

			if (!offCourse)
				offCourseWarning = null;
			else if (offCourseWarning == null)
				offCourseWarning = new OffCourseWarning(courseGuard, ++offCourseVersion);
			ChooseWarning();
		}

		private void UpdateTimerWarning()
		{
			ScheduledTimer due = null;
			foreach (ScheduledTimer timer in new List<ScheduledTimer>(timerService.Timers))
			{
				if (!timer.Due())
					continue;

				if (timer.DisplayType == ScheduledTimerDisplayType.Alert)
				{
					// An alert timer reminds once and starts counting again.
					AddAlert(new Alert(timer.Text, PelroZoSound.Information));
					timer.ResetCounter();
				}
				else if (timer.DisplayType == ScheduledTimerDisplayType.Warning && due == null)
				{
					due = timer;
				}
			}

			if (due == null)
				timerWarning = null;
			else if (timerWarning == null || timerWarning.Timer != due)
				timerWarning = new TimerWarning(due, ++timerVersion);
			ChooseWarning();
		}

		#endregion

		#region Virtual radar

		/// <summary>
		/// Reads the airspace, obstructions and terrain ahead from the latest calculation.
		/// </summary>
		private void UpdateApproachingFeatureWarnings()
		{
			PenetrationCalculationResults results = approachingFeaturesData.Results;
			InFlightParameters parameters = results.Parameters as InFlightParameters;
			bool valid = parameters != null && parameters.Routes.Length >= 2 && parameters.Position != EarthPosition.Unknown &&
				!float.IsNaN(parameters.Altitude) && !float.IsNaN(parameters.Speed) && !float.IsNaN(parameters.Heading);

			if (!valid)
			{
				// Without a position nothing is entered or left; the next fix starts afresh.
				insideAirspace = null;
				airspaceWarning = null;
				obstructionWarning = null;
				terrainWarning = null;
				ChooseWarning();
				return;
			}

			// The routes run from 1 behind the aircraft to the aircraft, then ahead: the aircraft
			// is at the end of the first.
			double here = parameters.Routes[0].Distance;
			double lookAhead = parameters.Routes[1].Distance;

			UpdateInsideAirspace(results, parameters, here);

			bool flying = situationService.IsFlying;
			UpdateAirspaceWarning(results, parameters, here, lookAhead, flying);
			UpdateObstructionWarning(results, parameters, here, lookAhead, flying);
			UpdateTerrainWarning(results, parameters, flying);
			ChooseWarning();
		}

		private void UpdateInsideAirspace(PenetrationCalculationResults results, InFlightParameters parameters, double here)
		{
			List<AirspaceEntity> inside = new List<AirspaceEntity>();
			if (!ifr)
			{
				int ground = GetGroundElevation(parameters.Position);
				foreach (PassedGeometryEntity<AirspaceEntity> passed in results.GeometryEntityResults)
				{
					if (passed.BeginsDistance <= here && passed.EndsDistance > here && ShouldWarnAbout(passed.Airspace) &&
						IsWithinVertically(passed.Airspace, parameters.Altitude, ground) && !inside.Contains(passed.Airspace))
					{
						inside.Add(passed.Airspace);
					}
				}
			}

			List<AirspaceEntity> previous = insideAirspace;
			insideAirspace = inside;
			if (previous == null)
				return;

			List<AirspaceEntity> entered = inside.FindAll(delegate(AirspaceEntity a) { return !previous.Contains(a); });
			List<AirspaceEntity> exited = previous.FindAll(delegate(AirspaceEntity a) { return !inside.Contains(a); });
			if (exited.Count > 0 && AirspaceExited != null)
				AirspaceExited(this, new AirspaceEventArgs(exited));
			if (entered.Count > 0 && AirspaceEntered != null)
				AirspaceEntered(this, new AirspaceEventArgs(entered));
		}

		private void UpdateAirspaceWarning(PenetrationCalculationResults results, InFlightParameters parameters, double here, double lookAhead, bool flying)
		{
			// A dismissed airspace is forgotten once it is no longer ahead.
			dismissedAirspace.RemoveAll(delegate(AirspaceEntity a)
			{
				foreach (PassedGeometryEntity<AirspaceEntity> passed in results.GeometryEntityResults)
					if (passed.Airspace == a)
						return false;
				return true;
			});

			bool suppressed = ifr || !flying ||
				(navigationOptions.SuppressAirspaceWarningsWhenOnCourse && courseGuard.CourseStatus == CourseStatus.OnCourse);
			double warningDistance = parameters.Speed * navigationOptions.AirspaceWarningMinutes / 60.0;

			PassedGeometryEntity<AirspaceEntity> nearest = null;
			PassedEntityPenetration nearestPenetration = null;
			if (!suppressed)
			{
				foreach (PassedGeometryEntity<AirspaceEntity> passed in results.GeometryEntityResults)
				{
					if (!passed.Penetrated || !ShouldWarnAbout(passed.Airspace) || dismissedAirspace.Contains(passed.Airspace) ||
						insideAirspace.Contains(passed.Airspace))
						continue;

					foreach (PassedEntityPenetration penetration in passed.Penetrations)
					{
						double ahead = penetration.EnteredDistance - here;
						if (ahead >= 0 && ahead <= warningDistance &&
							(nearestPenetration == null || penetration.EnteredDistance < nearestPenetration.EnteredDistance))
						{
							nearest = passed;
							nearestPenetration = penetration;
						}
					}
				}
			}

			if (nearest == null)
			{
				airspaceWarning = null;
				return;
			}

			double distanceAhead = nearestPenetration.EnteredDistance - here;
			EarthPosition penetrationPosition = RhumbLine.CalculatePosition(parameters.Position, parameters.Heading, distanceAhead);
			float penetrationAltitude = parameters.GetAltitude(parameters, penetrationPosition, nearestPenetration.EnteredDistance);
			if (airspaceWarning != null && airspaceWarning.PassedAirspace.Airspace == nearest.Airspace)
				airspaceWarning.Update(nearest, nearestPenetration, distanceAhead, penetrationPosition, parameters.Heading, penetrationAltitude, (float)lookAhead);
			else
				airspaceWarning = new AirspaceWarning(nearest, nearestPenetration, distanceAhead, penetrationPosition, parameters.Heading, penetrationAltitude);
		}

		private void UpdateObstructionWarning(PenetrationCalculationResults results, InFlightParameters parameters, double here, double lookAhead, bool flying)
		{
			dismissedObstructions.RemoveAll(delegate(Entity e)
			{
				foreach (PassedPositionedEntity passed in results.SpotEntityResults)
					if (passed.Entity == e)
						return false;
				return true;
			});

			PassedPositionedEntity nearest = null;
			int recommendedAltitude = 0;
			if (flying && navigationOptions.WarnAboutObstructions)
			{
				double warningDistance = parameters.Speed * navigationOptions.ObstructionWarningMinutes / 60.0;
				foreach (PassedPositionedEntity passed in results.SpotEntityResults)
				{
					Obstruction obstruction = passed.Entity as Obstruction;
					double ahead = passed.DistanceAlongRoute - here;
					if (obstruction == null || ahead < 0 || ahead > warningDistance || dismissedObstructions.Contains(obstruction) ||
						passed.DistanceFromTrack > thresholdOptions.HorizontalObstacleClearance)
						continue;

					// Too close when the altitude on reaching it leaves less than the clearance
					// above its top.
					int clearAltitude = obstruction.Altitude + thresholdOptions.VerticalTerrainClearance;
					float altitude = parameters.GetAltitude(parameters, passed.PassingPoint, passed.DistanceAlongRoute);
					if (altitude < clearAltitude && (nearest == null || passed.DistanceAlongRoute < nearest.DistanceAlongRoute))
					{
						nearest = passed;
						recommendedAltitude = clearAltitude;
					}
				}
			}

			if (nearest == null)
			{
				obstructionWarning = null;
				return;
			}

			double distance = nearest.DistanceAlongRoute - here;
			if (obstructionWarning != null && obstructionWarning.PassedEntity.Entity == nearest.Entity)
				obstructionWarning.Update(distance, recommendedAltitude, (float)lookAhead, parameters.Heading);
			else
				obstructionWarning = new ObstructionWarning(nearest, distance, recommendedAltitude, (float)lookAhead, parameters.Heading);
		}

		/// <summary>
		/// Warns when the altitude ahead, within the obstruction warning time, is below the
		/// highest terrain plus the vertical clearance.
		/// </summary>
		private void UpdateTerrainWarning(PenetrationCalculationResults results, InFlightParameters parameters, bool flying)
		{
			double distance = double.NaN;
			double recommended = 0;
			if (flying && navigationOptions.WarnAboutTerrain && results.EnrouteElevations.Length >= 2 && results.EnrouteElevations[1] != null)
			{
				double here = parameters.Routes[0].Distance;
				double warningDistance = parameters.Speed * navigationOptions.ObstructionWarningMinutes / 60.0;
				foreach (EnrouteElevationEntry entry in results.EnrouteElevations[1])
				{
					if (entry.Distance > warningDistance)
						break;
					double clearAltitude = entry.MaximumElevation + thresholdOptions.VerticalTerrainClearance;
					EarthPosition position = RhumbLine.CalculatePosition(parameters.Position, parameters.Heading, entry.Distance);
					if (parameters.GetAltitude(parameters, position, here + entry.Distance) < clearAltitude)
					{
						if (double.IsNaN(distance))
							distance = entry.Distance;
						recommended = Math.Max(recommended, clearAltitude);
					}
				}
			}

			if (double.IsNaN(distance))
			{
				terrainWarning = null;
			}
			else
			{
				if (terrainWarning == null)
					terrainWarning = new TerrainWarning(++terrainVersion, distance, recommended);
				terrainWarning.Distance = distance;
				terrainWarning.RecommendedAltitude = recommended;
			}
		}

		private int GetGroundElevation(EarthPosition position)
		{
			if (approachingFeaturesData.TerrainElevation == null)
				return 0;
			float elevation = approachingFeaturesData.TerrainElevation.GetMaximumElevationFeet(position);
			return float.IsNaN(elevation) ? 0 : (int)elevation;
		}

		private static bool IsWithinVertically(AirspaceEntity airspace, float altitude, int ground)
		{
			if (airspace.VerticalGeometry == null)
				return true;
			return altitude >= airspace.VerticalGeometry.GetBottomAltitude(ground) && altitude <= airspace.VerticalGeometry.GetTopAltitude(ground);
		}

		/// <summary>
		/// Whether the navigation options ask for warnings about this kind of airspace.
		/// </summary>
		private bool ShouldWarnAbout(AirspaceEntity airspace)
		{
			switch (airspace.Type)
			{
				case AirspaceType.Control:
				case AirspaceType.ControlArea:
				case AirspaceType.ControlZone:
				case AirspaceType.Controlled:
				case AirspaceType.CTA:
				case AirspaceType.CTR:
				case AirspaceType.TMA:
				case AirspaceType.TerminalArea:
				case AirspaceType.Class_A:
				case AirspaceType.Class_B:
					switch (airspace.Classification)
					{
						case AirspaceClassification.A:
							return navigationOptions.WarnAboutClassA;
						case AirspaceClassification.B:
						case AirspaceClassification.C:
						case AirspaceClassification.D:
							return navigationOptions.WarnAboutClassBToD;
						case AirspaceClassification.E:
						case AirspaceClassification.F:
							return navigationOptions.WarnAboutClassEAndF;
					}
					return false;

				case AirspaceType.ATZ:
					return navigationOptions.WarnAboutAtz;

				case AirspaceType.MATZ:
				case AirspaceType.Match:
					return navigationOptions.WarnAboutMatz;

				case AirspaceType.Tmz:
				case AirspaceType.TransponderMandatoryZone:
					return navigationOptions.WarnAboutTmz;

				case AirspaceType.RadioMandatoryZone:
					return navigationOptions.WarnAboutRmz;

				case AirspaceType.Gliding:
				case AirspaceType.Glider:
				case AirspaceType.HangGlidingArea:
				case AirspaceType.Parachute:
				case AirspaceType.PilotedParachuteJumpingArea:
					return navigationOptions.WarnAboutSporting;

				case AirspaceType.Danger:
				case AirspaceType.Prohibited:
				case AirspaceType.Restricted:
				case AirspaceType.Rat:
					return navigationOptions.WarnAboutDangerProhibitedRestricted;
			}

			return false;
		}

		/// <summary>
		/// Danger, prohibited and restricted airspace take the urgent sounds.
		/// </summary>
		public static bool IsDangerAirspace(AirspaceEntity airspace)
		{
			return airspace.Type == AirspaceType.Danger || airspace.Type == AirspaceType.Prohibited ||
				airspace.Type == AirspaceType.Restricted;
		}

		#endregion

		#region Alerts

		/// <summary>
		/// The alert being shown, or null.
		/// </summary>
		public Alert CurrentAlert
		{
			get { return currentAlert; }
		}

		/// <summary>
		/// Shows the alert now if none is showing, otherwise after those queued before it.
		/// </summary>
		public void AddAlert(Alert alert)
		{
			alerts.Enqueue(alert);
			if (currentAlert == null)
				ActivateNextAlert();
		}

		private void ActivateNextAlert()
		{
			currentAlert = alerts.Count > 0 ? alerts.Dequeue() : null;
			currentAlertExpires = DateTime.UtcNow + AlertDuration;
			if (AlertActivated != null)
				AlertActivated(this, new AlertEventArgs(currentAlert));
		}

		/// <summary>
		/// Alerts where the aircraft is, against the nearest waypoint (or, with none in range, as
		/// a plain position), with its altitude.
		/// </summary>
		public void ProducePositionReport(WaypointManager waypointManager, MappingOptions mappingOptions)
		{
			if (navigationData.Position == EarthPosition.Unknown)
			{
				AddAlert(new Alert(LanguageStrings.NoticePositionRequired, PelroZoSound.Information));
				return;
			}

			string position = PositionInstrument.GetFriendlyPosition(navigationData.Position, waypointManager,
				mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr,
				mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
			if (position == null)
				position = FormattingOptions.Default.FormatPosition(navigationData.Position);

			if (!float.IsNaN(navigationData.Altitude))
				position += ", " + FormattingOptions.Default.FormatVerticalDistance(navigationData.Altitude, true);
			AddAlert(new Alert("Position Report", position, PelroZoSound.Information));
		}

		#endregion

		/// <summary>
		/// The texts, colours and buttons the warning bar shows for a warning; a null header
		/// means nothing to show.
		/// </summary>
		public static void GetWarningParameters(object warning, NavigationData navigationData, out string headerLine, out string detailLine,
			out PelroZoWarningColors colors, out bool showDismissButton, out bool showInformationButton)
		{
			headerLine = null;
			detailLine = null;
			colors = PelroZoColorTable.BluePlanningWarningColors;
			showDismissButton = true;
			showInformationButton = false;
			FormattingOptions format = FormattingOptions.Default;

			if (warning is TrafficWarning)
			{
				TrafficWarning traffic = (TrafficWarning)warning;
				int clock = (int)Math.Round(BearingUtilities.Normalize(traffic.RelativeBearing) / 30.0);
				headerLine = "Traffic";
				detailLine = format.FormatDistance(traffic.HorizontalDistance, true) + ", " + (clock == 0 ? 12 : clock) + " o'clock, " +
					format.FormatVerticalDistance(Math.Abs(traffic.DistanceAbove), true) + (traffic.DistanceAbove >= 0 ? " above" : " below");
				colors = PelroZoColorTable.RedPlanningWarningColors;
				showDismissButton = false;
			}
			else if (warning is GpsWarning)
			{
				GpsWarning gps = (GpsWarning)warning;
				headerLine = gps.HeaderText;
				detailLine = gps.DetailText;
				colors = PelroZoColorTable.YellowPlanningWarningColors;
			}
			else if (warning is TerrainWarning)
			{
				TerrainWarning terrain = (TerrainWarning)warning;
				headerLine = "Terrain Ahead";
				detailLine = "In " + format.FormatDistance(terrain.Distance, true) + ", climb to " + format.FormatVerticalDistance(terrain.RecommendedAltitude, true);
				colors = PelroZoColorTable.RedPlanningWarningColors;
			}
			else if (warning is ObstructionWarning)
			{
				ObstructionWarning obstruction = (ObstructionWarning)warning;
				headerLine = "Obstruction Ahead";
				detailLine = obstruction.PassedEntity.Entity.ToString(EntityInformationFormattingType.Brief) + " in " +
					format.FormatDistance(obstruction.Distance, true) + ", climb to " + format.FormatVerticalDistance(obstruction.RecommendedAltitude, true);
				colors = PelroZoColorTable.RedPlanningWarningColors;
				showInformationButton = true;
			}
			else if (warning is AirspaceWarning)
			{
				AirspaceWarning airspace = (AirspaceWarning)warning;
				headerLine = airspace.PassedAirspace.Airspace.ToString(EntityInformationFormattingType.Name);
				detailLine = "Airspace ahead in " + format.FormatDistance(airspace.Distance, true);
				if (navigationData != null && !float.IsNaN(navigationData.Speed) && navigationData.Speed > 0)
					detailLine += ", " + format.FormatTimeSpan(TimeSpan.FromHours(airspace.Distance / navigationData.Speed), true);
				colors = AirspaceWarning.GetWarningColorFromAirspace(airspace.PassedAirspace.Airspace);
				showInformationButton = true;
			}
			else if (warning is OffCourseWarning)
			{
				CourseGuard guard = ((OffCourseWarning)warning).CourseGuard;
				headerLine = guard.CourseStatus == CourseStatus.OffCourseConverging || guard.CourseStatus == CourseStatus.OnDirectBack
					? "Off Course, Converging" : "Off Course";
				detailLine = format.FormatDistance(guard.DistanceOffTrack, true) + " off track, advised track " +
					format.FormatAngle(BearingUtilities.Normalize(guard.AdvisedTrack), true) + "T";
				colors = PelroZoColorTable.YellowPlanningWarningColors;
			}
			else if (warning is TimerWarning)
			{
				ScheduledTimer timer = ((TimerWarning)warning).Timer;
				headerLine = timer.Text;
				detailLine = "Timer, every " + format.FormatTimeSpan(TimeSpan.FromMinutes(timer.Duration), true);
				colors = PelroZoColorTable.BluePlanningWarningColors;
			}
			else
			{
				showDismissButton = false;
			}
		}
	}
}
