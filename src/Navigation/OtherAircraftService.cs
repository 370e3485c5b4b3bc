/*
 * Keeps a table of other aircraft keyed by sighting identifier and estimates for each how soon it
 * could come within a protected distance and height of the own aircraft. Sightings add or update
 * entries, a one-second timer drops entries whose last sighting is older than five seconds, and
 * each change recalculates threat times before raising AircraftChanged. BeginChanges and
 * EndChanges nest to merge many changes into one notification. Threat times come from
 * extrapolating the other aircraft by its sighting age and then stepping both aircraft forward
 * along great circles.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class OtherAircraftService
	{
		NavigationData navigationData;
		SituationService situationService;
		Dictionary<string, OtherAircraft> aircraftDictionary;

		/// <summary>
		/// Nesting depth of BeginChanges; bulkChangesMade records that a notification was held back
		/// meanwhile.
		/// </summary>
		int bulkChangeCount;
		bool bulkChangesMade;

		/// <summary>
		/// Started when the first entry is added; its own tick stops it once the table is empty.
		/// </summary>
		IndependentTimer removalTimer;
		
		public event EventHandler AircraftChanged;
		
		public OtherAircraftService(NavigationData navigationData, SituationService situationService)
		{			
			this.navigationData = navigationData;
			this.situationService = situationService;
			this.aircraftDictionary = new Dictionary<string, OtherAircraft>();
			this.removalTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			this.removalTimer.Tick += new EventHandler(OnRemovalTimerTick);
		}
				
		private void CalculateThreatTimes() {
			// Without valid own navigation data, existing threat times are left unchanged.
			if (!navigationData.AllValid) return;

			float protectedLateralRadius;
			// The radius is 5/1852 ≈ 0.0027 when not flying and 500/1852 ≈ 0.27 when flying.
			if (situationService.Situation != FlightSituation.Flying)
				protectedLateralRadius = 5f / 1852f;
			else
				protectedLateralRadius = 500f / 1852f;
			float protectedVerticalMargin = 400f;
			
			foreach (OtherAircraft scratchAircraft in this.Aircraft) {
				// Only reports with a known position and without a threat type are given a computed threat time.
				if (scratchAircraft.LastSighting.IsPositionKnown && scratchAircraft.LastSighting.ThreatType == AircraftThreatType.Unspecified) {
					scratchAircraft.ThreatTime = this.CalculateThreatTime(this.navigationData, protectedLateralRadius, protectedVerticalMargin, scratchAircraft);
				}
			}
		}

		/// <summary>
		/// Returns zero for a conflict already under way, MaxValue when none is found within about
		/// a minute, and otherwise the first second at which both margins are breached.
		/// </summary>
		private TimeSpan CalculateThreatTime(NavigationData navigationData, float protectedLateralRadius, float protectedVerticalMargin, OtherAircraft aircraft) {
            // Vertical exits: with own altitude 1000, a target at 2000 (above 1400) climbing at
            // least as fast as us can never close the height gap.
            if (aircraft.LastSighting.Altitude > navigationData.Altitude + protectedVerticalMargin && aircraft.LastSighting.ClimbRate >= navigationData.VerticalSpeed) {
                return TimeSpan.MaxValue;
            }

            if (aircraft.LastSighting.Altitude < navigationData.Altitude - protectedVerticalMargin && aircraft.LastSighting.ClimbRate <= navigationData.VerticalSpeed) {
                return TimeSpan.MaxValue;
            }

            // The sighting is moved forward by its age: 120 over 3 seconds moves 0.1.
            EarthPosition extrapolatedAircraftPosition = GreatCircle.CalculatePosition(aircraft.LastSighting.Position, aircraft.LastSighting.Track, (aircraft.LastSighting.GroundSpeed) * aircraft.LastSighting.Age.TotalHours);

            double currentDistance = GreatCircle.CalculateDistance(navigationData.Position, extrapolatedAircraftPosition);
            double heading = GreatCircle.CalculateHeading(navigationData.Position, extrapolatedAircraftPosition);
            double diff = BearingUtilities.GetDifference(navigationData.Heading, heading);
            // Closure rate is our speed projected on the bearing to the target plus its ground
            // speed projected on the reciprocal bearing. Head-on at 120 each gives 240, while
            // tracks at right angles to the line between the aircraft give 0.
            double speedPart = (navigationData.Speed) * Math.Cos(diff * Math.PI / 180d);

            double diff2 = BearingUtilities.GetDifference(aircraft.LastSighting.Track, heading + 180d);
            double speedPart2 = (aircraft.LastSighting.GroundSpeed) * Math.Cos(diff2 * Math.PI / 180d);

            double approachRate = speedPart + speedPart2;			

			// Outside the radius, the target is rejected if it is not closing or if one minute at
			// the current closure cannot reach the radius: distance 5 at 240 closes 4, leaving 1 >
			// 0.27.
			if (currentDistance > protectedLateralRadius) {
				if (approachRate <= 0) {
					return TimeSpan.MaxValue;
				}

				double distanceIn60Secs = ((speedPart + speedPart2) / 3600d) * 60;
				if (currentDistance - distanceIn60Secs > protectedLateralRadius) {					
					return TimeSpan.MaxValue;
				}
			}		

			// The radius grows to the distance closed in 20 seconds: at 240 that is 1.33,
			// replacing 0.27.
			protectedLateralRadius = Math.Max(protectedLateralRadius, (float) (approachRate / 3600d * 20d));
			
			// Step sizes are half the seconds needed to cross the radius or the vertical margin:
			// 1.33 / 240 × 1800 = 10 s, and 400 / 800 × 30 = 15 s. A vertical difference of 0
			// gives an infinite step, so the lateral one wins.
			float lateralIncrement = (float) (protectedLateralRadius / approachRate * 1800d);
			float verticalSpeedDifference = Math.Max(navigationData.VerticalSpeed - aircraft.LastSighting.ClimbRate, 0f);
			float verticalIncrement = (float) ((double) protectedVerticalMargin / verticalSpeedDifference * 30d);
			
			float smallestIncrement = Math.Min(lateralIncrement, verticalIncrement);

			// Already inside both margins, a one-second look-ahead decides: growing distance gives
			// MaxValue, otherwise zero.
			if (currentDistance <= protectedLateralRadius && Math.Abs(navigationData.Altitude - aircraft.LastSighting.Altitude) <= protectedVerticalMargin) {
				EarthPosition usPosition, themPosition;
				float usAltitude, themAltitude;
				AdvancePositions(navigationData.Position, navigationData.Altitude, navigationData.Heading, navigationData.Speed, navigationData.VerticalSpeed, extrapolatedAircraftPosition, aircraft.LastSighting.Altitude, aircraft.LastSighting.Track, aircraft.LastSighting.GroundSpeed, aircraft.LastSighting.ClimbRate, 1f, out usPosition, out usAltitude, out themPosition, out themAltitude);
				double distance = GreatCircle.CalculateDistance(usPosition, themPosition);
				if (distance > currentDistance) {
                    return TimeSpan.MaxValue;
				}
				else {
					return TimeSpan.Zero;
				}
			}
			
			float time;
			EarthPosition nextUsPosition, nextThemPosition;
			float nextUsAltitude, nextThemAltitude;
			// Coarse search to about 60 seconds, each step projected from the start. Growing
			// distance ends it with MaxValue; the first coarse hit steps back one increment and
			// switches to 1-second steps, and the next hit is returned. With 10-second steps and a
			// hit at 30, it restarts at 20 and returns the first second inside.
			for (time = smallestIncrement; time < 60f + smallestIncrement; time += smallestIncrement) {
				AdvancePositions(navigationData.Position, navigationData.Altitude, navigationData.Heading, navigationData.Speed, navigationData.VerticalSpeed, extrapolatedAircraftPosition, aircraft.LastSighting.Altitude, aircraft.LastSighting.Track, aircraft.LastSighting.GroundSpeed, aircraft.LastSighting.ClimbRate, time, out nextUsPosition, out nextUsAltitude, out nextThemPosition, out nextThemAltitude);
				double nextDistance = GreatCircle.CalculateDistance(nextUsPosition, nextThemPosition);

				if (nextDistance > currentDistance) {
                    return TimeSpan.MaxValue;
				}

				if (nextDistance <= protectedLateralRadius && Math.Abs(nextUsAltitude - nextThemAltitude) <= protectedVerticalMargin) {
					if (smallestIncrement != 1f) {
						time -= smallestIncrement;
						smallestIncrement = 1f;
					}
					else {
						return TimeSpan.FromSeconds(time);
					}
				}
			}

            return TimeSpan.MaxValue;
		}

		/// <summary>
		/// Speeds are per hour and vertical speeds per minute: 120 over 30 seconds moves 1.0, and
		/// 600 over 30 seconds adds 300.
		/// </summary>
		private static void AdvancePositions(EarthPosition initialUsPosition, float initialUsAltitude, double usTrack, double usSpeed, float usVerticalSpeed, EarthPosition initialThemPosition, float initialThemAltitude, double themTrack, double themSpeed, float themVerticalSpeed, float seconds, out EarthPosition usPosition, out float usAltitude, out EarthPosition themPosition, out float themAltitude) {
			double usOffset = (usSpeed / 3600d) * seconds;
			double themOffset = (themSpeed / 3600d) * seconds;
			
			usPosition = GreatCircle.CalculatePosition(initialUsPosition, usTrack, usOffset);
			themPosition = GreatCircle.CalculatePosition(initialThemPosition, themTrack, themOffset);

			usAltitude = initialUsAltitude + usVerticalSpeed * seconds / 60f;
			themAltitude = initialThemAltitude + themVerticalSpeed * seconds / 60f;
		}
		
		void OnRemovalTimerTick(object sender, EventArgs e)
		{
			// Keys are copied so entries can be removed while iterating.
			string[] keys = new string[this.aircraftDictionary.Count];
			this.aircraftDictionary.Keys.CopyTo(keys, 0);
			foreach (string key in keys) {
				OtherAircraft aircraft = this.aircraftDictionary[key];
				if (aircraft.LastSighting.Age.TotalSeconds > 5) {
					this.aircraftDictionary.Remove(key);
				}
			}
			// At most one notification per tick, raised only if something was removed.
			if (this.aircraftDictionary.Count != keys.Length) {
				NotifyChange();
			}
			if (this.aircraftDictionary.Count == 0) {
				this.removalTimer.Stop();
			}
		}
		
		protected virtual void OnAircraftChanged(EventArgs e)
		{
			// Threat times are refreshed before handlers run, so they see current values.
			CalculateThreatTimes();
			if (AircraftChanged != null) AircraftChanged(this, e);
		}
		


		public int AircraftCount {
			get {				
				return this.aircraftDictionary.Count;
			}
		}
		

		public IEnumerable<OtherAircraft> Aircraft {
			get {
				// A live view of the table, not a copy; it reflects later additions and removals.
				return this.aircraftDictionary.Values;
			}
		}

		public void ReportOtherAircraftSighting(OtherAircraftSighting sighting) {

			// A sighting without a position evicts every other entry whose last sighting also
			// lacks one, keeping only this identifier among them.
			if (!sighting.IsPositionKnown) {
				string[] keys = new string[this.aircraftDictionary.Count];
				this.aircraftDictionary.Keys.CopyTo(keys, 0);
				foreach (string key in keys) {
					if (!this.aircraftDictionary[key].LastSighting.IsPositionKnown && key != sighting.UniqueIdentifier) {
						this.aircraftDictionary.Remove(key);
					}
				}
			}

			OtherAircraft aircraft;
			if (this.aircraftDictionary.TryGetValue(sighting.UniqueIdentifier, out aircraft)) {
				aircraft.ReportSighting(sighting);
			}
			else {
				this.aircraftDictionary[sighting.UniqueIdentifier] = new OtherAircraft(sighting);
				if (this.aircraftDictionary.Count == 1) {
					this.removalTimer.Start();
				}
			}
			// Notifies after every sighting, including updates of known aircraft.
			NotifyChange();
		}
		
		public void RemoveAircraft(string identifier) {
			if (this.aircraftDictionary.ContainsKey(identifier)) {
				this.aircraftDictionary.Remove(identifier);
				NotifyChange();
			}
		}
		
		private void NotifyChange() {
			if (bulkChangeCount == 0) {
				this.OnAircraftChanged(EventArgs.Empty);
			}
			else {
				this.bulkChangesMade = true;
			}
		}

		public void BeginChanges() {
		    bulkChangeCount ++;
			// The held-back flag is reset only by the outermost BeginChanges.
			if (bulkChangeCount == 1) {
				this.bulkChangesMade = false;
			}
		}

		public void EndChanges() {
			if (bulkChangeCount <= 0) {
				// An EndChanges without a matching BeginChanges throws.
				throw new InvalidOperationException();
			}

		    this.bulkChangeCount --;
			// Begin, two sightings and End raise a single AircraftChanged when the outermost level
			// closes.
			if (bulkChangeCount == 0 && bulkChangesMade) {
				this.OnAircraftChanged(EventArgs.Empty);
			}
		}
	}
}
