/*
 * Turns the tracked traffic into one traffic warning for the warning service, recomputed whenever
 * the aircraft list or the flight situation changes. Warnings stay off until, while flying with
 * valid navigation data, at least one aircraft's latest sighting reports an unspecified threat
 * type; a change in navigating state resets that check.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Produces traffic warnings as appropriate for sent out by <see cref="OtherAircraftService"/>.
	/// Encapsulates also choice of traffic warning parameters.
	/// </summary>
	/// <remarks>
	/// Warnings are only produced once an aircraft reporting no threat type has been seen.
	/// </remarks>
	internal class TrafficWarningService
	{
		OtherAircraftService otherAircraft;

		NavigationData navigationData;

		SituationService situationService;

		WarningService warningService;

		bool enabled;

		bool seenOtherAircraft;

		public TrafficWarningService(OtherAircraftService otherAircraft, NavigationData navigationData, SituationService situationService, WarningService warningService)
		{
			this.otherAircraft = otherAircraft;
			this.navigationData = navigationData;
			this.situationService = situationService;
			this.warningService = warningService;

			otherAircraft.AircraftChanged += OnDependentItemChanged;
			situationService.SituationChanged += OnDependentItemChanged;

			navigationData.NavigatingChanged += OnNavigatingChanged;
		}

		void OnNavigatingChanged(object sender, EventArgs e)
		{
			this.enabled = false;
			this.seenOtherAircraft = false;
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			if(!navigationData.AllValid || situationService.Situation != FlightSituation.Flying)
				return;

			// The scan runs once per navigating session: seenOtherAircraft is set after the first
			// pass that finds any aircraft, so aircraft seen later cannot enable warnings.
			if(!seenOtherAircraft && otherAircraft.AircraftCount > 0)
			{
				foreach(var oa in otherAircraft.Aircraft)
					if(oa.LastSighting.ThreatType == AircraftThreatType.Unspecified)
						enabled = true;

				seenOtherAircraft = true;
			}
			
			if(enabled)
				warningService.SetTrafficWarning(AnalyseTraffic());
		}

		/// <returns>
		/// Most urgent warning, can be null.
		/// </returns>
		TrafficWarning AnalyseTraffic()
		{
			if(otherAircraft.AircraftCount <= 0)
				return null;

			var minT = TimeSpan.MaxValue;
			OtherAircraft mostUrgentThreat = null;

			// Picks the aircraft with the smallest threat time under 15 seconds; because the
			// comparison is strict, the first of two equal threat times wins. With none urgent the
			// result is null, which is still passed to SetTrafficWarning.
			foreach(var oa in otherAircraft.Aircraft)
				if(IsUrgentThreat(oa))
					if(oa.ThreatTime < minT)
					{
						minT = oa.ThreatTime;
						mostUrgentThreat = oa;
					}

			if(mostUrgentThreat == null)
				return null;

			return GenerateTrafficWarning(mostUrgentThreat);
		}

		TrafficWarning GenerateTrafficWarning(OtherAircraft aircraft)
		{
			double distanceFromTarget = GreatCircle.CalculateDistance(aircraft.LastSighting.Position, this.navigationData.Position);
			// Bearing is the difference between own heading and the great-circle heading to the
			// target; altitude is target minus own, so a higher target gives a positive value.
			double bearingFromTarget = BearingUtilities.GetDifference(this.navigationData.Heading, GreatCircle.CalculateHeading(this.navigationData.Position, aircraft.LastSighting.Position));
			
			return new TrafficWarning((float) distanceFromTarget, (float) (aircraft.LastSighting.Altitude - this.navigationData.Altitude), (float) bearingFromTarget);
		}

		public static bool IsUrgentThreat(OtherAircraft aircraft)
		{
			return aircraft.ThreatTime.TotalSeconds < 15;
		}

		public static bool IsModerateThreat(OtherAircraft aircraft)
		{
			return aircraft.ThreatTime.TotalSeconds < 60;
		}
	}
}
