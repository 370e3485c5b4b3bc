/*
 * Ties the planning state of the trip to the services that depend on it: NOTAM FIR registration,
 * approach plate downloads, forecast inspection settings, map vertical clipping and NOTAM date
 * filtering. It listens to trip, route-document, penetration and forecast events and pushes the
 * resulting changes out to those services. A "local flight" is a centre and radius with no route
 * legs. While the centre is not EarthPosition.Unknown, area-based lookups replace route-based
 * ones. A 15-minute timer keeps the NOTAM date window current as time passes.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Briefing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
	class PlanningServices
	{
		DataManager dataManager;
		Trip trip;
		AtmosphericModelManager atmosphericModel;
		NotamDownloadManager notamDownloadManager;
		PlateDownloadManager plateDownloadManager;
		Options options;
		WarningThresholdOptions planningWarningThresholdOptions;
		Mapping.MappingOptions mappingOptions;
		NotamBriefingOptions notamBriefingOptions;
		/// <summary>
		/// The four feature flags start enabled. Their setters decide whether the timer runs and
		/// whether changes are applied straight away.
		/// </summary>
		bool applyPlannedLevelsToMapClipping = true;
		bool applyPlannedTimesToNotamFiltering = true;
		IndependentTimer notamFilteringUpdateTimer;
		bool autoGetWeather = true;
		bool autoGetPlates = true;

		Journey currentSelectedJourney;

		/// <summary>
		/// EarthPosition.Unknown means no local flight is set. Every method that has a local-flight
		/// branch tests this value.
		/// </summary>
		EarthPosition localFlightCenter = EarthPosition.Unknown;

		PenetrationData penetrationData;
		PlanningWarningService planningWarningService;
		PlanningWarningProvisionService planningWarningProvisionService;

		/// <summary>
		/// The radius is meaningful only while localFlightCenter is set, and it is not reset when
		/// the local flight is cleared.
		/// </summary>
		double localFlightRadius;

		public event EventHandler InterestedAirfieldsChanged;
		public event EventHandler LocalFlightChanged;

		public PlanningServices(ApplicationEnvironment environment)
		{
			dataManager = environment.DataManager;
			trip = environment.Trip;
			atmosphericModel = environment.AtmosphericModelManager;
			notamDownloadManager = environment.NotamDownloadManager;
			planningWarningThresholdOptions = environment.Options.PlanningWarningThresholdOptions;
			mappingOptions = environment.Options.MappingOptions;
			notamBriefingOptions = environment.Options.NotamBriefingOptions;
			options = environment.Options;

			// The timer is enabled to match the initial value of
			// applyPlannedTimesToNotamFiltering. The ApplyPlannedTimesToNotamFiltering setter
			// keeps the two in step.
			notamFilteringUpdateTimer = new IndependentTimer(TimeSpan.FromMinutes(15));
			notamFilteringUpdateTimer.Tick += new EventHandler(OnNotamFilteringUpdateTimerTick);
			notamFilteringUpdateTimer.IsEnabled = true;

			// PenetrationData must exist before the warning provision service is created, because
			// that service is given it. Its DataChanged handler is attached just below.
			penetrationData = new PenetrationData(environment.DataManager, environment.Trip, environment, planningWarningThresholdOptions, environment.Options.NotamBriefingOptions);
			planningWarningService = new PlanningWarningService();
			planningWarningProvisionService = new PlanningWarningProvisionService(environment, penetrationData, planningWarningService, environment.Options.PlanningWarningOptions);
			plateDownloadManager = new PlateDownloadManager(environment.ConnectivityQueue, environment.MessageLog);

			penetrationData.DataChanged += new EventHandler(OnPenetrationDataChanged);

			trip.AnyJourneyChanged += new EventHandler(OnAnyJourneyChanged);
			trip.SelectedJourneyChanged += new EventHandler<RouteChangeEventArgs>(OnSelectedJourneyChanged);

			// The forecast subscription and the model calls in OnRouteLoaded and
			// OnRouteCleared are guarded for a null model.
			if (atmosphericModel != null)
			{
				atmosphericModel.ForecastDataChanged += OnForecastDataChanged;
			}
			environment.DocumentManagement.RouteCleared += new EventHandler(OnRouteCleared);
			environment.DocumentManagement.RouteLoaded += new EventHandler(OnRouteLoaded);
		}

		public Trip Trip
		{
			get { return trip; }
		}

		public DataManager DataManager
		{
			get { return dataManager; }
		}

		/// <summary>
		/// Raises LocalFlightChanged, then recalculates the interested airfields, then replaces the
		/// NOTAM FIRs. The FIRs are now based on the area while a local flight is set, or on the
		/// route while it is not.
		/// </summary>
		protected virtual void OnLocalFlightChanged(EventArgs e)
		{
			if (LocalFlightChanged != null)
				LocalFlightChanged(this, e);
			OnInterestedAirfieldsChanged(e);
			RegisterNotamInterestFromRoute();
		}

		public void SetLocalFlight(EarthPosition centre, double radius)
		{
			// A local flight may only be set when the trip has a single journey with no legs.
			// Otherwise the call throws. OnAnyJourneyChanged enforces the same rule in the other
			// direction by clearing the local flight.
			if (trip.Journeys.Count > 1 || trip.SelectedJourney.Legs.Count > 0)
			{
				throw new InvalidOperationException();
			}
			localFlightCenter = centre;
			localFlightRadius = radius;
			OnLocalFlightChanged(EventArgs.Empty);
		}

		private void ClearLocalFlight()
		{
			// The change notifications fire only if a local flight was actually set, which avoids
			// repeated re-registration when routes are cleared.
			if (localFlightCenter != EarthPosition.Unknown)
			{
				localFlightCenter = EarthPosition.Unknown;
				OnLocalFlightChanged(EventArgs.Empty);
			}
		}

		public EarthPosition LocalFlightCentre
		{
			get { return localFlightCenter; }
		}

		public double LocalFlightRadius
		{
			get { return localFlightRadius; }
		}

		/// <summary>
		/// Replaces the permanent FIR set on the NOTAM downloader. It uses FIRs within the
		/// local-flight area, or the FIRs the route penetrates when no local flight is set.
		/// </summary>
		private void RegisterNotamInterestFromRoute()
		{
			List<IcaoEntity> firList;
			if (LocalFlightCentre != EarthPosition.Unknown)
			{
				firList = Briefing.AreaBrief.GetFirsFromArea(dataManager.AirspaceManager, LocalFlightCentre, LocalFlightRadius);
			}
			else
			{
				firList = PelroZo.Planning.PenetrationData.GetPenetratedFirs(PenetrationData.Results.GeometryEntityResults);
			}
			notamDownloadManager.SetPermanentFirs(firList);
		}

		public static IEnumerable<IcaoEntity> GetTafMetarInterestFromRoute(PlanningServices planningServices)
		{
			List<IcaoEntity> interestedIcaos = new List<IcaoEntity>();

			if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				// Aerodromes up to 30 beyond the local-flight radius are included. With a radius
				// of 20, the search reaches 50.
				foreach (Aerodrome ad in planningServices.dataManager.WaypointManager.AerodromeManager.FindWithin(planningServices.LocalFlightCentre, planningServices.LocalFlightRadius + 30.0))
				{
					if (ad.IcaoEntity != null && !interestedIcaos.Contains(ad.IcaoEntity))
					{
						interestedIcaos.Add(ad.IcaoEntity);
					}
				}
			}
			else
			{
				foreach (RhumbLineLeg leg in planningServices.trip.SelectedJourney.AllLegs)
				{
					// Each leg gets a corridor polygon 30 wide. The clipping region acts as a
					// quick containment test before the exact point-in-polygon check on each
					// aerodrome.
					EarthPosition[] polygon = Aviation.PenetrationCalculation.CreateRoutePolygon(leg.CreateCourse(), 30.0, true);
					EarthClippingRegion clippingRegion = new EarthClippingRegion(polygon);
					foreach (Aerodrome ad in planningServices.dataManager.WaypointManager.AerodromeManager)
					{
						if (ad.IcaoEntity != null && clippingRegion.Contains(ad.Position) && GeometryUtilities.PointInPolygon(polygon, ad.Position) && !interestedIcaos.Contains(ad.IcaoEntity))
						{
							interestedIcaos.Add(ad.IcaoEntity);
						}
					}
				}
			}

			// Airfields from GetInterestedAirfields are appended last. Throughout, entries are
			// deduplicated by IcaoEntity, and aerodromes without one are left out.
			foreach (Aerodrome ad in planningServices.GetInterestedAirfields())
			{
				if (ad.IcaoEntity != null && !interestedIcaos.Contains(ad.IcaoEntity))
				{
					interestedIcaos.Add(ad.IcaoEntity);
				}
			}
			return interestedIcaos;
		}

		private void RegisterTafMetarInterestFromRoute()
		{
		}

		private void RegisterPlateInterestFromRoute()
		{
			// Additions are bracketed by BeginBulkChanges and EndBulkChanges so the downloader
			// treats the whole set of airfields as a single change.
			plateDownloadManager.BeginBulkChanges();
			foreach (Aerodrome ad in GetInterestedAirfields())
			{
				plateDownloadManager.AddEntity(ad);
			}
			plateDownloadManager.EndBulkChanges();
		}

		private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
			// If a different journey is now selected, the setter moves the subscriptions and
			// raises the notification. If the same journey is still selected, only the
			// notification is raised.
			if (trip.SelectedJourney != CurrentSelectedJourney)
			{
				CurrentSelectedJourney = trip.SelectedJourney;
			}
			else
			{
				OnInterestedAirfieldsChanged(EventArgs.Empty);
			}
		}

		private Journey CurrentSelectedJourney
		{
			get
			{
				return currentSelectedJourney;
			}
			set
			{
				// The handler is detached from the old journey before it is attached to the new
				// one, so only the selected journey's referenced airfields trigger updates.
				// Initialize runs before the subscription is made.
				if (value != currentSelectedJourney)
				{
					if (currentSelectedJourney != null)
						currentSelectedJourney.ReferencedAirfields.ResolvedAirfieldsChanged -= OnSelectedJourneyReferencedAirfieldsChanged;
					currentSelectedJourney = value;
					if (currentSelectedJourney != null)
					{
						currentSelectedJourney = value;
						currentSelectedJourney.ReferencedAirfields.Initialize(dataManager.WaypointManager.AerodromeManager);
						currentSelectedJourney.ReferencedAirfields.ResolvedAirfieldsChanged += OnSelectedJourneyReferencedAirfieldsChanged;
					}
					OnInterestedAirfieldsChanged(EventArgs.Empty);
				}
			}
		}

		private void OnSelectedJourneyReferencedAirfieldsChanged(object sender, EventArgs e)
		{
			OnInterestedAirfieldsChanged(e);
		}
		
		/// <summary>
		/// Plate and weather registration run first, gated by their flags, and
		/// InterestedAirfieldsChanged is raised afterwards.
		/// </summary>
		private void OnInterestedAirfieldsChanged(EventArgs e)
		{
			if (AutoGetPlates)
			{
				RegisterPlateInterestFromRoute();
			}
			if (AutoGetWeather)
			{
				RegisterTafMetarInterestFromRoute();
			}
			if (InterestedAirfieldsChanged != null)
				InterestedAirfieldsChanged(this, e);
		}

		public List<Aerodrome> GetInterestedAirfields()
		{
			Aerodrome firstOtherAirfield;
			return GetInterestedAirfields(out firstOtherAirfield);
		}

		/// <summary>
		/// In local-flight mode, the start is the aerodrome at the centre, if the closest waypoint
		/// there is an aerodrome. Otherwise, each turning point contributes the aerodrome within
		/// 0.05 of it. Referenced airfields are then appended. firstOtherAirfield is the first
		/// referenced airfield not already in the list. For a route A→B with referenced airfields B
		/// and C, the result is A, B, C and firstOtherAirfield is C.
		/// </summary>
		public List<Aerodrome> GetInterestedAirfields(out Aerodrome firstOtherAirfield)
		{
			List<Aerodrome> interestedAirfields = new List<Aerodrome>();
			firstOtherAirfield = null;

			if (LocalFlightCentre != EarthPosition.Unknown)
			{
				Aerodrome closestWaypoint = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(LocalFlightCentre) as Aerodrome;
				if (closestWaypoint != null)
				{
					interestedAirfields.Add(closestWaypoint);
				}
			}
			else
			{
				foreach (Turningpoint turningpoint in trip.SelectedJourney.GetWaypoints())
				{
					Aerodrome ad = this.dataManager.WaypointManager.AerodromeManager.FindNearest(turningpoint.Position, 0.05);
					if (ad != null && !interestedAirfields.Contains(ad))
					{
						interestedAirfields.Add(ad);
					}
				}
			}

			foreach (Aerodrome ad in trip.SelectedJourney.ReferencedAirfields.GetResolvedAirfields(dataManager.WaypointManager.AerodromeManager))
			{
				if (!interestedAirfields.Contains(ad))
				{
					interestedAirfields.Add(ad);
					if (firstOtherAirfield == null)
						firstOtherAirfield = ad;
				}
			}

			return interestedAirfields;
		}

		private void OnRouteLoaded(object sender, EventArgs e)
		{
			if (atmosphericModel == null)
				return;
			// The forecast inspection altitude comes from the journey level evaluated at 0. A
			// takeoff time of DateTime.MinValue means none was set, so the inspection time falls
			// back to now.
			atmosphericModel.SetInspectionAltitude(trip.SelectedJourney.Level.GetAltitude(0), true);
			if (trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
			{
				atmosphericModel.TimeService.SetInspectionTime(trip.SelectedJourney.TakeoffTime);
			}
			else
			{
				atmosphericModel.TimeService.SetNow();
			}
		}

		private void OnRouteCleared(object sender, EventArgs e)
		{
			// Clearing a route empties the FIR and plate interests, resets the forecast
			// requirements and time, and ends any local flight.
			notamDownloadManager.SetPermanentFirs(new IcaoEntity[0]);
			if (atmosphericModel != null)
				atmosphericModel.ResetRequirements();
			plateDownloadManager.ClearEntities();
			if (atmosphericModel != null)
				atmosphericModel.TimeService.SetNow();
			ClearLocalFlight();
		}

		void OnForecastDataChanged(object sender, EventArgs e)
		{
			// New forecast data changes values derived from the trip, so the trip is told its data
			// supply changed.
			trip.NotifyDataSupplyChanged();
		}

		void OnNotamFilteringUpdateTimerTick(object sender, EventArgs e)
		{
			if (ApplyPlannedTimesToNotamFiltering)
			{
				SetNotamFilterTimes();
			}
		}

		private void SetNotamFilterTimes()
		{
			dataManager.NotamManager.MappingOptions.BeginChanges();

			// Existing dates are overwritten unless they were set manually and the manual end date
			// is still today or later.
			if (!dataManager.NotamManager.MappingOptions.DatesSetManually || !(dataManager.NotamManager.MappingOptions.MaxDate >= DateTime.UtcNow.Date))
			{
				if (trip.SelectedJourney.TakeoffTime != DateTime.MinValue && trip.SelectedJourney.TakeoffTime >= DateTime.UtcNow.Date && trip.SelectedJourney.Legs.Count > 0)
				{
					DateTime start = trip.SelectedJourney.TakeoffTime.AddMinutes(-30);
					// For a takeoff at 10:00 with a total time of 1:40 including the alternate,
					// the window runs from 09:30 to 13:40. The end is then rounded down to 13:00.
					DateTime end = trip.SelectedJourney.TakeoffTime + trip.SelectedJourney.TotalTimeWithAlternate + new TimeSpan(2, 0, 0);

					// Round down to the hour
					end -= new TimeSpan(0, 0, end.Minute, end.Second, end.Millisecond);

					dataManager.NotamManager.MappingOptions.SetSpecificDates(start, end, false);
				}
				else
				{
					// Without a takeoff time of today or later, or with no legs, the planning
					// window is left unspecified.
					dataManager.NotamManager.MappingOptions.SetUnspecifiedPlanningDates();
				}
			}

			dataManager.NotamManager.MappingOptions.EndChanges();
		}

		private void OnAnyJourneyChanged(object sender, EventArgs e)
		{
			// Adding legs or a second journey ends a local flight. This matches the precondition
			// in SetLocalFlight.
			if (trip.Journeys.Count > 1 || trip.SelectedJourney.Legs.Count > 0)
			{
				ClearLocalFlight();
			}

			if (ApplyPlannedLevelsToMapClipping)
			{
				CheckPlannedLevels();
			}
			if (ApplyPlannedTimesToNotamFiltering)
			{
				SetNotamFilterTimes();
			}
		}

		private void CheckPlannedLevels()
		{
			int minimumAltitude;
			int maximumAltitude;
			GetMinimumMaximumRouteLevels(false, out minimumAltitude, out maximumAltitude);

			// Only the unrounded maximum level is used. It sets the vertical clipping of the map.
			mappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
		}

		public void GetMinimumMaximumRouteLevels(bool roundFigures, out int minimumAltitude, out int maximumAltitude)
		{
			// The starting values mean that a trip with no legs reports 60000 as the minimum and 0
			// as the maximum.
			maximumAltitude = 0;
			minimumAltitude = 60000;
			foreach (Journey journey in trip.Journeys)
			{
				foreach (RhumbLineLeg leg in journey.AllLegs)
				{
					maximumAltitude = Math.Max(maximumAltitude, leg.EffectiveLevel.GetAltitude(0));
					minimumAltitude = Math.Min(minimumAltitude, leg.EffectiveLevel.GetAltitude(0));
				}
			}

			if (roundFigures)
			{
				// Rounds outward to multiples of 500 with a 1000 margin. A maximum of 4300 becomes
				// 4500 + 1000 = 5500, and a minimum of 2300 becomes 2000 - 1000 = 1000.
				maximumAltitude = (int)Math.Round(Math.Ceiling(maximumAltitude / 500.0) * 500 + 1000);
				minimumAltitude = (int)Math.Round(Math.Floor(minimumAltitude / 500.0) * 500 - 1000);
			}
		}

		public bool AutoGetWeather
		{
			get
			{
				return this.autoGetWeather;
			}
			set
			{
				autoGetWeather = value;
			}
		}

		public bool AutoGetPlates
		{
			get
			{
				return this.autoGetPlates;
			}
			set
			{
				autoGetPlates = value;
			}
		}

		public bool ApplyPlannedLevelsToMapClipping
		{
			get
			{
				return this.applyPlannedLevelsToMapClipping;
			}
			set
			{
				// Turning this on applies the clipping straight away. Turning it off leaves the
				// clipping that was last set.
				if (value != applyPlannedLevelsToMapClipping)
				{
					applyPlannedLevelsToMapClipping = value;
					if (applyPlannedLevelsToMapClipping)
					{
						CheckPlannedLevels();
					}
				}
			}
		}

		public bool ApplyPlannedTimesToNotamFiltering
		{
			get
			{
				return applyPlannedTimesToNotamFiltering;
			}
			set
			{
				if (value != applyPlannedTimesToNotamFiltering)
				{
					applyPlannedTimesToNotamFiltering = value;
					// The refresh timer runs only while planned times drive the NOTAM filter.
					// Turning the flag on also applies the window straight away.
					notamFilteringUpdateTimer.IsEnabled = value;
					if (applyPlannedTimesToNotamFiltering)
					{
						SetNotamFilterTimes();
					}
				}
			}
		}

		public PenetrationData PenetrationData
		{
			get
			{
				return penetrationData;
			}
		}

		public PlateDownloadManager PlateDownloadManager
		{
			get
			{
				return plateDownloadManager;
			}
		}

		public PlanningWarningService PlanningWarningService
		{
			get
			{
				return planningWarningService;
			}
		}

		public PlanningWarningProvisionService PlanningWarningProvisionService
		{
			get
			{
				return planningWarningProvisionService;
			}
		}

		void OnPenetrationDataChanged(object sender, EventArgs e)
		{
			// New penetration results can change the FIRs the route crosses, so the NOTAM
			// registration is rebuilt.
			RegisterNotamInterestFromRoute();
			PelroZo.Planning.PenetrationData.GetPenetratedFirs(PenetrationData.Results.GeometryEntityResults);
			if (AutoGetWeather)
			{
				RegisterTafMetarInterestFromRoute();
			}
		}
	}
}
