/*
 * Static helpers for the planning shell: building a version-history address, composing the about
 * text, registering airfields for plates, starting or stopping a GPS source, stepping the map
 * through fixed zoom scales, and highlighting a waypoint. LaunchGps and LaunchSimulator act as
 * toggles, closing the current device when a GPS provider is already present. The zoom helpers
 * pick a scale from MapScaleUtilities.FixedZoomSizes and pass it to SetMapScale, which either
 * resumes following at that scale or animates a cloned projection.
 */
using System;
using Garvelix.Aviation;
using System.Windows.Forms;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Briefing;
using Garvelix.Mapping;
using Garvelix.CFSupport;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
	internal static class PlanningShellFunctions
	{
		public static string GetVersionHistoryUrl()
		{
			// Only major, minor and build are copied, dropping the revision, so the highlight
			// parameter carries three components such as 3.2.140.
			Version v2 = new Version(
				ApplicationEnvironment.ProductVersion.Major,
				ApplicationEnvironment.ProductVersion.Minor,
				ApplicationEnvironment.ProductVersion.Build);
			string url = ("http://www.flightplanner.example/plan/versionhistory.aspx?highlight=" + v2.ToString());
			return url;
		}

		public static void ShowAboutScreen(PelroZoLicenseContainer licenses)
		{
			string message = "This is " + ApplicationEnvironment.ProductName + " version " + ApplicationEnvironment.ProductVersion + "." + ApplicationEnvironment.NewLine;
			message += ApplicationEnvironment.NewLine;

			// The branches are tested in order, and the first three match on the planning license
			// type. Any other planning type falls through to the navigation license type, which
			// chooses between the full and planning-only wording. Every branch shows the owner and
			// DataEligibilityExpiration, formatted with FormatDate(..., false).
			if (licenses.PlanningLicense.Type == PelroZoLicenseType.Evaluation)
				message += "You are using a free trial of PelroZo, licensed to " + licenses.PlanningLicense.Owner + " and valid until " + Garvelix.Aviation.FormattingOptions.Default.FormatDate(licenses.PlanningLicense.DataEligibilityExpiration, false) + "." + ApplicationEnvironment.NewLine;
			else if (licenses.PlanningLicense.Type == PelroZoLicenseType.Device)
				message += "PelroZo is licensed to " + licenses.PlanningLicense.Owner + " for use on one device. Your subscription is valid until " + Garvelix.Aviation.FormattingOptions.Default.FormatDate(licenses.PlanningLicense.DataEligibilityExpiration, false) + "." + ApplicationEnvironment.NewLine;
			else if (licenses.PlanningLicense.Type == PelroZoLicenseType.Corporate)
				message += "PelroZo is licensed to " + licenses.PlanningLicense.Owner + ". Your subscription is valid until " + Garvelix.Aviation.FormattingOptions.Default.FormatDate(licenses.PlanningLicense.DataEligibilityExpiration, false) + "." + ApplicationEnvironment.NewLine;
			else if (licenses.NavigationLicense.Type != PelroZoLicenseType.Evaluation)
				message += "You have a full PelroZo subscription, licensed for personal use by " + licenses.PlanningLicense.Owner + ". Your subscription is valid until " + Garvelix.Aviation.FormattingOptions.Default.FormatDate(licenses.PlanningLicense.DataEligibilityExpiration, false) + "." + ApplicationEnvironment.NewLine;
			else
				message += "You have a planning-only PelroZo subscription, licensed for personal use by " + licenses.PlanningLicense.Owner + ". Your subscription is valid until " + Garvelix.Aviation.FormattingOptions.Default.FormatDate(licenses.PlanningLicense.DataEligibilityExpiration, false) + "." + ApplicationEnvironment.NewLine;

			message += ApplicationEnvironment.NewLine;
			message += "PelroZo is protected by copyright law and international treaties. Unauthorized reproduction, distribution or reverse engineering of this software, or any portion of it, is prohibited." + ApplicationEnvironment.NewLine;
			message += ApplicationEnvironment.NewLine;
			message += "Some geographical data copyright EuroGeographics." + ApplicationEnvironment.NewLine;

			UserInterfaceServices.Instance.ShowMessage(message);
		}

		/// <summary>
		/// Registers that we want plates printed for the journey. 
		/// </summary>
		public static bool RegisterAirfieldForPlates(PlanningServices planningServices, Journey journey, Aerodrome airfield, ConnectivityQueue connectivityQueue)
		{
			// The plate lookup runs before the registration check, and its result may be null.
			// Both branches add the airfield to the journey's referenced airfields.
			var plates = planningServices.PlateDownloadManager.FindPlates(airfield);
			// For an already registered airfield the method returns false. It warns only when a
			// lookup result exists but holds zero results.
			if (planningServices.PlateDownloadManager.IsEntityRegistered(airfield))
			{
				journey.ReferencedAirfields.AddAirfield(airfield);

				if (plates != null && plates.Results.Count == 0)
					UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoPlatesAvailable);

				return false;
			}
			else
			{
				// For an unregistered airfield the method returns true. The offline notice appears
				// only when the lookup returned null and the connectivity queue reports Offline.
				journey.ReferencedAirfields.AddAirfield(airfield);

				if (plates == null && connectivityQueue.Offline)
				{
					UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeOfflineMode);
				}

				return true;
			}
		}

		public static void LaunchGps(ApplicationEnvironment environment)
		{
			// With no provider open, a new SerialPortGps is launched; otherwise the existing
			// device is closed.
			if (environment.InFlightServices.GpsServices.GpsProvider == null)
			{
				SerialPortGps serialPortGps = new SerialPortGps();
				LaunchGpsCore(environment.InFlightServices, environment.Licensing.Licenses, serialPortGps);
			}
			else
				environment.InFlightServices.GpsServices.CloseDevice();
		}

		public static void LaunchGpsCore(NavigationServices navigationServices, PelroZoLicenseContainer licenses, IGpsProvider gps)
		{
			if (licenses == null) throw new ArgumentNullException("licenses");
			if (licenses.NavigationLicense == null) throw new ArgumentNullException("licenses.NavigationLicense");
			if (navigationServices == null) throw new ArgumentNullException("navigationServices");

			// Evaluation licenses go through OpenTrial, and a false result shows a notice
			// formatted with 30. Other licenses use Open. Afterwards, if GpsServices still has no
			// provider, the passed gps is closed.
			bool isTrialUser = licenses.NavigationLicense.Type == PelroZoLicenseType.Evaluation;
			if (isTrialUser)
			{
				bool success = navigationServices.GpsServices.OpenTrial(gps);
				if (!success) UserInterfaceServices.Instance.ShowMessage(String.Format(LanguageStrings.NoticeEvaluationNavigationTimeout, 30));
			}
			else
				navigationServices.GpsServices.Open(gps);
			

			// Launching this GPS device failed. Clean up. 
			if (navigationServices.GpsServices.GpsProvider == null)
				gps.Close();
		}

		public static void LaunchSimulator(Trip trip, DataManager dataManager, AtmosphericModelManager atmosphericModel, NavigationServices navigationServices)
		{
			if (navigationServices.GpsServices.GpsProvider == null)
			{
				string text = LanguageStrings.HelpSimulatorIntroduction;

				// The simulator is created only inside the yes action, so declining creates
				// nothing. SelectedJourney is read at the moment of confirmation.
				UserInterfaceServices.Instance.ShowYesNo(text, new PelroZoAction(
					delegate
					{
						GpsSimulator sim = NavigationServices.CreateSimulator(trip.SelectedJourney, dataManager, atmosphericModel, navigationServices.OtherAircraftService);
						navigationServices.GpsServices.Open(sim);
					}));
			}
			else
				navigationServices.GpsServices.CloseDevice();
		}

		public static void ZoomInFixed(MapControl map, MapFollower follower)
		{
			double[] scales = MapScaleUtilities.FixedZoomSizes;
			// The scan runs from the last entry back and applies the first scale below the current
			// one that is not below MinScale. With entries 250000, 500000 and 1000000 and a
			// current scale of 500000, it picks 250000. If none qualifies, the map is unchanged.
			for (int i = scales.Length - 1; i >= 0; i--)
			{
				if (scales[i] < map.EffectiveProjection.Scale && scales[i] >= map.MinScale)
				{
					SetMapScale(map, follower, scales[i]);
					return;
				}
			}
		}

		public static void ZoomOutFixed(MapControl map, MapFollower follower)
		{
			double[] scales = MapScaleUtilities.FixedZoomSizes;
			// The scan runs forward and applies the first scale above the current one that is not
			// above MaxScale. With the same entries and a current scale of 500000, it picks
			// 1000000.
			for (int i = 0; i < scales.Length; i++)
			{
				if (scales[i] > map.EffectiveProjection.Scale && scales[i] <= map.MaxScale)
				{
					SetMapScale(map, follower, scales[i]);
					return;
				}
			}
		}

		public static void SetMapScale(MapControl map, MapFollower follower, double scale)
		{
			// Calculate and animate to the new position
			if (follower != null && follower.IsFollowingEnabledAndRunning)
			{
				// While following is enabled and running, the scale goes to the follower instead
				// of animating the map directly.
				follower.ResumeFollowing(scale);
			}
			else
			{
				// Cloning keeps the live projection untouched, so only the scale differs in the
				// animation target, which AnimateTo reaches over 300.
				var targetProjection = map.Projection.Clone();
				targetProjection.Scale = scale;
				map.AnimateTo(targetProjection, 300);
			}
		}

		public static void HighlightWaypointAtPosition(MapHighlightingService highlightingService, WaypointManager waypointManager, EarthPosition position)
		{
			// A resolved waypoint is highlighted with its own geometry. Otherwise the bare
			// position is highlighted, wrapped in a PositionGeometry.
			Waypoint waypoint = waypointManager.ResolveWaypoint(position);
			if (waypoint != null)
			{
				highlightingService.RequestHighlight(waypoint, waypoint.Geometry);
			}
			else
			{
				highlightingService.RequestHighlight(position, new PositionGeometry(position));
			}
		}
	}
}
