/*
 * Builds the frequency lists and times shown on a live plog, and measures progress along a leg.
 * Radio-aid, airspace and aerodrome frequencies all come from the current position, and none are
 * produced until the position is known and the altitude is not NaN. The now and next airspace
 * lists come from the penetration results in NavigationServices.ApproachingFeaturesData, shifted
 * by how far the aircraft has moved since those results were computed. Turning-point times come
 * from the journey logger and the course guard, and the result depends on where the turning point
 * sits relative to the active leg.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Briefing
{
	internal static class LivePlogPreparation
	{
		/// <summary>
		/// Planned aids are passed with a distance of -1 because they are listed for the plan
		/// rather than for the current position; a null planningPlog gives an empty list.
		/// </summary>
		public static List<PlogFrequencyDetail> GetPlannedNavigationFrequencies(DataManager dataManager, PlogPreparation planningPlog)
		{
			List<PlogFrequencyDetail> frequencies = new List<PlogFrequencyDetail>();

			List<RadioAid> added = new List<RadioAid>();

			if (planningPlog != null)
			{
				foreach (RadioAid radioAid in planningPlog.PlannedRadioAids)
					PlogPreparation.AddRadioAid(radioAid, -1, added, frequencies);
			}

			return frequencies;
		}

		/// <summary>
		/// Lists aids found within 30 of the current position that are not already in the plan, so
		/// planned and tactical lists do not both show the same aid.
		/// </summary>
		public static List<PlogFrequencyDetail> GetTacticalNavigationFrequencies(DataManager dataManager, NavigationServices navigationServices, PlogPreparation planningPlog)
		{
			List<PlogFrequencyDetail> frequencies = new List<PlogFrequencyDetail>();

			List<RadioAid> added = new List<RadioAid>();

			if (navigationServices.NavigationData.Position != EarthPosition.Unknown &&
				!float.IsNaN(navigationServices.NavigationData.Altitude))
			{
				foreach (RadioAid radioAid in dataManager.WaypointManager.RadioAidManager.FindWithin(navigationServices.NavigationData.Position, 30))
				{
					if (planningPlog != null && planningPlog.PlannedRadioAids.Contains(radioAid))
						continue;

					double distance = GreatCircle.CalculateDistance(navigationServices.NavigationData.Position, radioAid.Position);

					// NaN or zero coverage is taken as no limit; otherwise the aid must be in
					// range, e.g. coverage 40 keeps an aid at distance 25 and drops one at 45.
					if (double.IsNaN(radioAid.DocumentedOperationalCoverage) ||
						radioAid.DocumentedOperationalCoverage == 0 || distance < radioAid.DocumentedOperationalCoverage)
						PlogPreparation.AddRadioAid(radioAid, distance, added, frequencies);
				}
			}

			return frequencies;
		}

		/// <summary>
		/// All three out lists are created first, so callers get empty but non-null lists when
		/// there is no position or altitude.
		/// </summary>
		public static void GetCommunicationFrequencies(DataManager dataManager, NavigationServices navigationServices, Journey journey,
			out List<PlogFrequencyDetail> now, out List<PlogFrequencyDetail> next, out List<PlogFrequencyDetail> airfields)
		{
			now = new List<PlogFrequencyDetail>();
			next = new List<PlogFrequencyDetail>();
			airfields = new List<PlogFrequencyDetail>();

			if (navigationServices.NavigationData.Position != EarthPosition.Unknown &&
				!float.IsNaN(navigationServices.NavigationData.Altitude))
			{
				double startingDistance = 0;
				ApproachingFeaturesData approachingFeaturesData = navigationServices.ApproachingFeaturesData;
				// Penetration distances are measured from the position stored in these parameters,
				// not from the aircraft's present point.
				InFlightParameters inFlightParameters = (InFlightParameters)approachingFeaturesData.Results.Parameters;

				// When the parameters still match current data, the distance flown since they were
				// taken moves the reference point forward; otherwise the reference stays at zero.
				if (inFlightParameters.IsCurrentDataAligned(navigationServices.NavigationData))
					startingDistance = GreatCircle.CalculateDistance(inFlightParameters.Position, navigationServices.NavigationData.Position);

				PopulateNowAndNextFrequencies(now, next, dataManager, navigationServices, startingDistance);
				PopulateNearbyAirfieldFrequencies(airfields, dataManager, navigationServices.NavigationData, journey);
			}
		}

		/// <summary>
		/// Sorts each penetration into the now or next list using a point 1 ahead of the reference.
		/// Now means entered before that point and ending after it; next means entered beyond it.
		/// Example: startingDistance 4 makes the point 5, so entry 3 with end 10 is now and entry 8
		/// is next. A penetration that is neither is skipped.
		/// </summary>
		static void PopulateNowAndNextFrequencies(List<PlogFrequencyDetail> nowFrequencies, List<PlogFrequencyDetail> nextFrequencies,
			DataManager dataManager, NavigationServices navigationServices, double startingDistance)
		{
			foreach (PassedGeometryEntity<AirspaceEntity> passedFeature in navigationServices.ApproachingFeaturesData.PassedAirspace)
			{
				if (passedFeature.Penetrated)
				{
					foreach (PassedEntityPenetration penetration in passedFeature.Penetrations)
					{
						bool now = penetration.EnteredDistance < startingDistance + 1 &&
							passedFeature.EndsDistance > startingDistance + 1;
						bool next = penetration.EnteredDistance > startingDistance + 1;

						if (now || next)
						{
							List<PlogFrequencyDetail> frequencies = now ? nowFrequencies : nextFrequencies;

							AirspaceEntity airspace = passedFeature.Airspace;

							string time = string.Empty;

							if (next)
							{
								// Distance to entry is measured from the same shifted point, so
								// the entry at 8 in the example above is shown as 3 ahead.
								double distance = penetration.EnteredDistance - (1 + startingDistance);
								time = ", " + FormattingOptions.Default.FormatDistance(distance);

								if (!float.IsNaN(navigationServices.NavigationData.Speed) &&
									navigationServices.NavigationData.Speed >= 10)
								{
									// Speed is treated as distance per hour, so 20 ahead at 120
									// gives 10 minutes; speeds below 10 or NaN give a distance
									// with no time.
									double timeInMinutes = (distance / navigationServices.NavigationData.Speed) * 60;
									time += ", " + FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromMinutes(timeInMinutes));
								}
							}

							// An airspace gets one row for each radio station. A squawk airspace
							// with no stations gets a single row whose frequency column shows its
							// Notes.
							if (airspace.RadioStations.Count > 0)
							{
								foreach (RadioStation station in airspace.RadioStations)
								{
									frequencies.Add(new PlogFrequencyDetail()
									{
										Entity = airspace,
										Callsign = station.Callsign,
										Designation = GetFriendlyDesignation(airspace) + time,
										FormattedFrequency = station.Frequency.ToString("000.000"),
										Color = PlogPreparation.GetFrequencyCategoryColor(airspace),
										Distance = penetration.EnteredDistance,
										Category = GetFriendlyDesignation(airspace) + time
									});
								}
							}
							else if (airspace.IsSquawk())
							{
								string callsign = airspace.Name + " (" + airspace.Identifier + ")";
								string designation = GetFriendlyDesignation(airspace) + time;
								// On a phone with no time suffix, the identifier moves from the
								// callsign to the designation to keep the callsign short.
								if (ScaledRendering.IsPhone && time.Length == 0)
								{
									callsign = airspace.Name;
									designation = GetFriendlyDesignation(airspace) + " (" + airspace.Identifier + ")";
								}

								frequencies.Add(new PlogFrequencyDetail()
								{
									Entity = airspace,
									Callsign = callsign,
									Designation = designation,
									FormattedFrequency = airspace.Notes,
									Color = PlogPreparation.GetFrequencyCategoryColor(airspace),
									Distance = penetration.EnteredDistance,
									Category = designation
								});
							}
						}
					}
				}
			}

			// Current airspaces are ordered by type and callsign, while upcoming ones are ordered
			// by entry distance with the nearest first.
			if (nowFrequencies.Count > 0)
				nowFrequencies.Sort(CompareFrequencies);

			if (nextFrequencies.Count > 0)
				nextFrequencies.Sort(delegate (
					PlogFrequencyDetail s1, PlogFrequencyDetail s2)
				{
					return (s1.Distance.CompareTo(s2.Distance));
				}
				);
		}

		/// <summary>
		/// Gives readable names for flight information centre subtypes; every other airspace uses
		/// its short formatted description.
		/// </summary>
		static string GetFriendlyDesignation(AirspaceEntity airspace)
		{
			if (airspace.Type == AirspaceType.FlightInformationCentre)
			{
				if (airspace.SubType == "FIS") return "Flight Information Service";
				if (airspace.SubType == "LARS" || airspace.SubType == "Listening Squawk") return airspace.SubType;
			}

			return airspace.ToString(EntityInformationFormattingType.Short);
		}

		/// <summary>
		/// Flight information centres sort before everything else and are ordered among themselves
		/// by subtype. All other pairs, including non-airspace entities, are ordered by callsign.
		/// </summary>
		static int CompareFrequencies(PlogFrequencyDetail f1, PlogFrequencyDetail f2)
		{
			AirspaceEntity airspace1 = f1.Entity as AirspaceEntity;
			AirspaceEntity airspace2 = f2.Entity as AirspaceEntity;

			if (airspace1 != null && airspace2 != null)
			{
				if (airspace1.Type == AirspaceType.FlightInformationCentre &&
					airspace2.Type != AirspaceType.FlightInformationCentre) return -1;

				if (airspace2.Type == AirspaceType.FlightInformationCentre &&
					airspace1.Type != AirspaceType.FlightInformationCentre) return 1;

				if (airspace1.Type == AirspaceType.FlightInformationCentre &&
					airspace2.Type == AirspaceType.FlightInformationCentre)
					return airspace1.SubType.CompareTo(airspace2.SubType);
			}

			return f1.Callsign.CompareTo(f2.Callsign);
		}

		/// <summary>
		/// Aerodromes within 30 are sorted nearest first. Each aerodrome's rows share one category
		/// made of its name and formatted distance, which groups them under one heading.
		/// </summary>
		static void PopulateNearbyAirfieldFrequencies(List<PlogFrequencyDetail> sections,
			DataManager dataManager, NavigationData navigationData, Journey journey)
		{
			List<Aerodrome> airfields = new List<Aerodrome>(dataManager.WaypointManager.AerodromeManager.FindWithin(navigationData.Position, 30));
			airfields.Sort(delegate (Aerodrome s1, Aerodrome s2)
			{
				// The comparator recomputes both distances on every comparison.
				return (GreatCircle.CalculateDistance(s1.Position, navigationData.Position).CompareTo(GreatCircle.CalculateDistance(s2.Position, navigationData.Position)));
			});

			foreach (Aerodrome airfield in airfields)
			{
				// The Unknown checks mean an unknown start or finish position never counts as a
				// match for an aerodrome.
				bool isStartAerodrome = journey.Start.Position != EarthPosition.Unknown && journey.Start.Position == airfield.Position;
				bool isFinishAerodrome = journey.FinishPosition != EarthPosition.Unknown && journey.FinishPosition == airfield.Position;
				bool isAlternateAerodrome = journey.Alternate != null && journey.Alternate.Finish.Position == airfield.Position;

				// The start, finish and alternate aerodromes always have all their frequencies
				// listed, whatever the range.
				List<PlogFrequencyDetail> fs = GetFrequenciesFromAirfield(airfield, dataManager.TerrainElevation, navigationData.Position, navigationData.Altitude,
					isStartAerodrome || isFinishAerodrome || isAlternateAerodrome);

				if (fs.Count > 0)
				{
					string category = airfield.Name + " (" + FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(airfield.Position, navigationData.Position)) + ")";

					foreach (PlogFrequencyDetail f in fs)
					{
						f.Category = category;
						sections.Add(f);
					}
				}
			}
		}

		/// <summary>
		/// Decides all or nothing: if any one station meets its rule, every frequency of the
		/// aerodrome is returned. The rule is TWR within 12 and at most 5000 above the aerodrome,
		/// A/G or A/A within 10 and at most 3000 above, or RAD/AFIS/ATIS/APP within 25 or within
		/// the station radius if that is larger. Other designations never qualify. Example: at
		/// distance 11 and height 2000, A/G fails but TWR passes.
		/// </summary>
		static List<PlogFrequencyDetail> GetFrequenciesFromAirfield(Aerodrome airfield, Garvelix.Aviation.Managers.TerrainElevationProvider terrainElevation, EarthPosition position, float altitude, bool addAll)
		{
			List<PlogFrequencyDetail> frequencies = new List<PlogFrequencyDetail>();

			double distance = GreatCircle.CalculateDistance(position, airfield.Position);
			// Height is taken above the aerodrome's elevation from the terrain provider, not above
			// mean sea level.
			float heightAboveGround = altitude - (float)airfield.GetElevation(terrainElevation);

			bool proceed = addAll;
			foreach (RadioStation radioStation in airfield.Frequencies)
			{
				switch (radioStation.Designation)
				{
					case "TWR":
						proceed = proceed || (distance <= 12 && heightAboveGround <= 5000);
						break;
					case "A/G":
					case "A/A":
						proceed = proceed || (distance <= 10 && heightAboveGround <= 3000);
						break;
					case "RAD":
					case "AFIS":
					case "ATIS":
					case "APP":
						double range = 25;
						if (!double.IsNaN(radioStation.Radius))
							range = Math.Max(range, radioStation.Radius);
						proceed = proceed || distance <= range;
						break;
				}
			}

			if (proceed)
			{
				foreach (RadioStation radioStation in airfield.Frequencies)
				{
					// The description is the ICAO identifier, if there is one, then the
					// designation and an optional qualifier in brackets; the category is set by
					// the caller.
					string description = string.Empty;
					if (airfield.IcaoEntity != null)
						description = airfield.IcaoEntity.Identifier + " ";

					description += radioStation.Designation;
					if (radioStation.Qualifier.Length > 0)
						description += " (" + radioStation.Qualifier + ")";

					PlogFrequencyDetail detail = new PlogFrequencyDetail()
					{
						Entity = airfield,
						Designation = description,
						Callsign = radioStation.Callsign,
						FormattedFrequency = radioStation.Frequency.ToString("000.000"),
						Distance = distance
					};

					frequencies.Add(detail);
				}
			}

			return frequencies;
		}

		/// <summary>
		/// Yields penetrated airspaces that have radio stations and that the qualifier accepts.
		/// </summary>
		static IEnumerable<AirspaceEntity> GetInsideAirspace(PenetrationCalculationResults results, EarthPosition position, float altitude, Predicate<AirspaceEntity> qualifier)
		{
			foreach (PassedGeometryEntity<AirspaceEntity> pe in results.GeometryEntityResults)
			{
				if (pe.Penetrated && pe.Airspace.RadioStations.Count > 0 && qualifier((AirspaceEntity)pe.Airspace))
					yield return pe.Airspace;
			}
		}

		/// <summary>
		/// Yields the airspaces whose clipping region holds the position and whose vertical band,
		/// taken with argument 0, holds the altitude. Each must have a radio station or be a squawk
		/// airspace, pass the qualifier, and pass an exact point-in-polygon test. Airspaces with no
		/// polygon are skipped.
		/// </summary>
		static IEnumerable<AirspaceEntity> GetInsideAirspace(Garvelix.Aviation.Managers.AirspaceManager airspaceManager, EarthPosition position, float altitude, Predicate<AirspaceEntity> qualifier)
		{
			foreach (AirspaceEntity airspace in airspaceManager)
			{
				if (airspace.Geometry.ClippingRegion.Contains(position) &&
				   altitude >= airspace.VerticalGeometry.GetBottomAltitude(0) &&
				   altitude <= airspace.VerticalGeometry.GetTopAltitude(0))
				{
					if (airspace.RadioStations.Count > 0 || airspace.IsSquawk())
					{
						if (qualifier(airspace))
						{
							EarthPosition[] polygon = airspace.Geometry.GetPoints();

							if (polygon != null && GeometryUtilities.PointInPolygon(polygon, position))
								yield return airspace;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a labelled time string, or null when no time applies. A turning point that
		/// finishes no leg gets DEP when the last flight started within 2.5 of it. The journey's
		/// final point gets ARR once a landing is logged within 2.5 of it.
		/// </summary>
		public static string GetEtaOrAta(Turningpoint turningpoint, NavigationServices navigationServices)
		{
			if (turningpoint.RouteFinishingAt == null)
			{
				if (navigationServices.JourneyLogger.LastFlight != null &&
					GreatCircle.CalculateDistance(navigationServices.JourneyLogger.LastFlight.StartPosition,
					turningpoint.Position) <= 2.5)
				{
					DateTime takeoffTime = navigationServices.JourneyLogger.LastFlight.TakeoffTime;
					return "DEP " + FormattingOptions.Default.FormatTime(takeoffTime, false);
				}

				return null;
			}
			if (turningpoint == turningpoint.Journey.Legs[turningpoint.Journey.Legs.Count - 1].Finish &&
				navigationServices.JourneyLogger.LastFlight != null &&
				navigationServices.JourneyLogger.LastFlight.LandingTime != DateTime.MinValue &&
				GreatCircle.CalculateDistance(navigationServices.JourneyLogger.LastFlight.LastPosition,
				turningpoint.Position) <= 2.5)
			{
				DateTime landingTime = navigationServices.JourneyLogger.LastFlight.LandingTime;
				return "ARR " + FormattingOptions.Default.FormatTime(landingTime, false);
			}

			// Without an active course, or when the active leg is not in this journey, there is
			// nothing to estimate from.
			if (navigationServices.CourseGuard.Course == null)
				return null;

			Journey journey = turningpoint.RouteFinishingAt.Journey;
			int activeLegIndex = journey.Legs.IndexOf(navigationServices.CourseGuard.Course);
			if (activeLegIndex == -1)
				return null;

			int thisLegIndex = journey.Legs.IndexOf(turningpoint.RouteFinishingAt);
			// The active leg and any later legs get an estimate, while earlier legs show the
			// actual time recorded by the course guard.
			if (thisLegIndex >= activeLegIndex)
			{
				FutureWaypointArrivalDetails[] eta = TimeInstrument.GetEstimatedTimesOfArrival(journey, navigationServices.NavigationData, navigationServices.CourseGuard);
				if (eta == null || eta[thisLegIndex].Time == TimeSpan.Zero)
					return null;

				// Estimates of 24 hours or more are hidden, as a clock time alone would not show
				// the day.
				if (eta[thisLegIndex].Time.TotalHours >= 24)
					return null;

				// The estimate is added to the current UTC time, so the ETA shown is now plus the
				// remaining time.
				DateTime returnValue = DateTime.UtcNow + eta[thisLegIndex].Time;
				return "ETA " + FormattingOptions.Default.FormatTime(returnValue, false);
			}
			else
			{
				DateTime ata = navigationServices.CourseGuard.GetAta(turningpoint.RouteFinishingAt);
				if (ata == DateTime.MinValue)
					return null;

				return "ATA " + FormattingOptions.Default.FormatTime(ata, false);
			}
		}

		/// <summary>
		/// Returns the fraction (0 to 1) of the leg's track covered at the current position.
		/// If the position is unknown or not alongside the leg, NaN is returned.
		/// </summary>
		public static float GetRouteProgressPercentage(RhumbLineLeg leg, NavigationData navigationData, double maximumOffTrack)
		{
			return GetRouteProgressPercentage(leg, navigationData.Position, maximumOffTrack);
		}

		/// <summary>
		/// The position counts only when it lies within 135 degrees of the track as seen from the
		/// start and of the reciprocal as seen from the finish, and within maximumOffTrack of the
		/// line. A position more than 90 degrees off the track from the start is behind it, so its
		/// progress is set to zero.
		/// </summary>
		public static float GetRouteProgressPercentage(RhumbLineLeg leg, EarthPosition position, double maximumOffTrack)
		{
			if (position == EarthPosition.Unknown)
				return float.NaN;

			double initialHeading = RhumbLine.CalculateHeading(leg.Start.Position, position);
			if (BearingUtilities.AreAnglesClose(leg.Track, initialHeading, 135))
			{
				double finalHeading = RhumbLine.CalculateHeading(leg.Finish.Position, position);
				if (BearingUtilities.AreAnglesClose(leg.Track - 180, finalHeading, 135))
				{
					double distanceFromStart;
					double offTrack = GreatCircle.CalculateCrossTrackError(leg.Start.Position, leg.Finish.Position, position, out distanceFromStart);
					if (Math.Abs(offTrack) <= maximumOffTrack)
					{
						double diff = Math.Abs(BearingUtilities.GetDifference(leg.Track, initialHeading));
						if (diff >= 90)
							distanceFromStart = 0;

						// Along-track distance over leg length, clamped to 0 to 1; e.g. 20 along a
						// 50 leg gives 0.4.
						float progressPC = (float)distanceFromStart / (float)leg.Distance;

						progressPC = Math.Max(progressPC, 0);
						progressPC = Math.Min(progressPC, 1);

						return progressPC;
					}
				}
			}

			return float.NaN;
		}
	}
}
