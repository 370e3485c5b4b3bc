/*
 * Turns a free-text flight plan route into a list of rhumb-line legs. The first leg starts at the
 * takeoff position and the last leg ends at the landing position. Each token is resolved to a
 * position in one of these ways: as a five-letter point or three-letter VOR with bearing and
 * distance, as a degrees-and-minutes coordinate, or as a waypoint identifier. Airway names,
 * procedure names and the DCT/VFR/IFR keywords are skipped. On the first token that cannot be
 * resolved, the method sets errors and returns null.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
	static class FlightPlanImporter
	{
		/// <summary>
		/// Tokens are processed in order, and lastPosition carries each resolved point into the
		/// next step. That point is used to rank ambiguous matches by distance, and it becomes the
		/// start of the next leg.
		/// </summary>
		public static RhumbLineLeg[] ParseFlightPlan(string input, DataManager dataManager, EarthPosition takeoffPosition, EarthPosition landingPosition, out int minimumAltitude, out string errors, out string warnings)
		{
			WaypointManager waypointManager = dataManager.WaypointManager;
			List<RhumbLineLeg> legs = new List<RhumbLineLeg>();
			minimumAltitude = 0;
			errors = string.Empty;
			warnings = null;

			// Upper-casing with the invariant culture makes the regex patterns and identifier
			// lookups case-insensitive. Line breaks become spaces so that a pasted multi-line
			// route splits like a single line.
			string AfmText = input.ToUpper(CultureInfo.InvariantCulture).Replace("\n", " ").Replace("\r", " ");
			List<string> tokenList = new List<string>(AfmText.Split(' '));
			// Remove empty tokens
			for (int i = tokenList.Count - 1; i >= 0; i--)
			{
				if (tokenList[i].Length == 0)
				{
					tokenList.RemoveAt(i);
				}
			}

			string[] tokens = tokenList.ToArray();

			EarthPosition lastPosition = takeoffPosition;

			VerticalPosition currentLevel = VerticalPosition.SeaLevel;

			foreach (string token in tokens)
			{
				string waypointToken = token;
				string levelToken = string.Empty;

				// A token such as "ABC/N0120A045" splits into the waypoint part "ABC" and the
				// level part "N0120A045". The level part is applied only after this waypoint's leg
				// has been added.
				if (token.IndexOf('/') != -1)
				{
					waypointToken = token.Substring(0, token.IndexOf('/'));
					levelToken = token.Substring(token.IndexOf('/') + 1);
				}

				// A token that starts with '/' has an empty waypoint part and is ignored.
				if (waypointToken.Length == 0)
					continue;

				switch (waypointToken)
				{
					case "DCT":
					case "VFR":
					case "IFR":
						break;
					default:
						EarthPosition thisWaypoint = EarthPosition.Unknown;

						// Matches a name of three to five letters followed by a digit and a
						// letter, for example "ABCDE1A". Such tokens are treated as procedures and
						// produce no leg.
						if ((thisWaypoint == EarthPosition.Unknown) && Regex.IsMatch(waypointToken, @"^[A-Z]{3,5}[0-9][A-Z]$"))
						{
							// Procedure name; skip it
							break;
						}
						// Accepts three letters or five letters followed by five or six digits.
						// The digits are three for the bearing and the rest for the distance in
						// nautical miles.
						if ((thisWaypoint == EarthPosition.Unknown) && Regex.IsMatch(waypointToken, @"^(([A-Z]{3})|([A-Z]{5}))([0-9]{5,6})$"))	// waypoint with 5 or fewer characters possibly referencing a radial/dist
						{
							// Yes; is it an aerodrome?
							if (char.IsLetter(waypointToken, 3))
							{
								List<Waypoint> results = new List<Waypoint>(waypointManager.SearchByIdentifier(waypointToken.Substring(0, 5)));
								if (results.Count == 0)
								{
									errors = string.Format(LanguageStrings.NoticeWaypointNotFound, waypointToken.Substring(0, 5));
									return null;
								}
								// Where several points share the identifier, the list is sorted by
								// distance from the previous position so that results[0] is the
								// nearest.
								results.Sort(delegate(Waypoint s1, Waypoint s2)
								{
									return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(GreatCircle.CalculateDistance(lastPosition, s2.Position));
								});

								// The bearing is magnetic, so it is made true with the declination
								// at the point, as the VOR branch applies the aid's declination.
								int magneticTrack = int.Parse(waypointToken.Substring(5, 3));
								// For "ABCDE09012", the bearing is 090 and the distance is 12
								// nautical miles.
								int distanceNauticalMiles = int.Parse(waypointToken.Substring(8));
								MagneticDeclinationWarning declinationWarning;
								float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)results[0].Position.LatitudeInDegrees, (float)results[0].Position.LongitudeInDegrees, 0f, out declinationWarning);
								thisWaypoint = GreatCircle.CalculatePosition(results[0].Position, magneticTrack + declination, distanceNauticalMiles);
							}
							else
							{
								List<RadioAid> results = TrimRadioAidResultsToVors(waypointManager.RadioAidManager.Find(waypointToken.Substring(0, 3)));
								if (results.Count == 0)
								{
									errors = string.Format(LanguageStrings.NoticeWaypointNotFound, waypointToken.Substring(0, 3));
									return null;
								}
								results.Sort(delegate(RadioAid s1, RadioAid s2)
								{
									return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(GreatCircle.CalculateDistance(lastPosition, s2.Position));
								});

								// For "XYZ27015", the radial is 270 and the distance is 15
								// nautical miles from the nearest VOR with that identifier.
								int radial = int.Parse(waypointToken.Substring(3, 3));
								int distanceNauticalMiles = int.Parse(waypointToken.Substring(6));
								thisWaypoint = FindVorRadialWaypoint(results[0], radial, distanceNauticalMiles);
							}
						}
						// Coordinates are degrees and minutes with no seconds. The latitude has
						// four digits and the longitude has five.
						if ((thisWaypoint == EarthPosition.Unknown) && Regex.IsMatch(waypointToken, @"^([0-9]{4})(N|S)([0-9]{5})(W|E)$"))
						{
							// 5341N00159W, need to convert
							double latitude = int.Parse(waypointToken.Substring(0, 2), CultureInfo.InvariantCulture);
							// For 5341N, the latitude is 53 + 41/60 ≈ 53.683. South makes it
							// negative.
							latitude += int.Parse(waypointToken.Substring(2, 2), CultureInfo.InvariantCulture) / 60.0;
							if (waypointToken[4] == 'S')
							{
								latitude = -latitude;
							}
							double longitude = int.Parse(waypointToken.Substring(5, 3), CultureInfo.InvariantCulture);
							// For 00159W, the longitude is 1 + 59/60 ≈ 1.983. West makes it
							// negative, giving -1.983.
							longitude += int.Parse(waypointToken.Substring(8, 2), CultureInfo.InvariantCulture) / 60.0;
							if (waypointToken[10] == 'W')
							{
								longitude = -longitude;
							}
							thisWaypoint = new EarthPosition(longitude, latitude);
						}
						// Any token that is still unresolved is looked up by identifier. If no
						// point matches, it is then tried as an airway name.
						if (thisWaypoint == EarthPosition.Unknown)
						{
							// No; perhaps it is a waypoint
							List<Waypoint> results = new List<Waypoint>(waypointManager.SearchByIdentifier(waypointToken));
							// Don't include radio aids unless they are VORs
							for (int i = results.Count - 1; i >= 0; i--)
							{
								if (results[i] is RadioAid && ((RadioAid)results[i]).Type == RadioAidType.OtherRadioAid)
								{
									results.RemoveAt(i);
								}
								else if (results[i] is VisualReportingPoint)
								{
									results.RemoveAt(i);
								}
								else if (results[i] is Aerodrome && ((Aerodrome)results[i]).LocalIdentifier == waypointToken)
								{
									// Exclude aerodromes unless the user has typed the ICAO identifier (to reduce false errors)
									results.RemoveAt(i);
								}
							}
							if (results.Count == 0)
							{
								List<Airway> airways = new List<Airway>(dataManager.AirwayManager.FindAirways(waypointToken));
								// If an airway name starting with "U" is not found, the lookup is
								// retried without the leading "U".
								if (airways.Count == 0 && waypointToken.StartsWith("U"))
								{
									// U1234 became U 1234, so try removing the U
									airways.AddRange(dataManager.AirwayManager.FindAirways(waypointToken.Substring(1)));
								}

								if (airways.Count == 0)
								{
									errors = string.Format(LanguageStrings.NoticeWaypointNotFound, waypointToken);
									return null;
								}
								else
								{
									// A recognised airway adds no leg and leaves lastPosition
									// unchanged. The route runs directly to the next waypoint.
									continue; // Airways in the list are skipped
								}
							}
							else
							{
								if (results.Count > 1)
								{
									thisWaypoint = PickWaypoint(results, lastPosition).Position;
								}
								else
								{
									thisWaypoint = results[0].Position;
								}
							}
						}

						// A point closer than 0.01 to the previous one would make a zero-length
						// leg, so the whole parse fails.
						if (GreatCircle.CalculateDistance(lastPosition, thisWaypoint) < 0.01)
						{
							errors = "Cannot route from one waypoint to the same waypoint (" + waypointToken + ").";
							return null;
						}

						AppendDirectRoute(legs, lastPosition, thisWaypoint, currentLevel);

						lastPosition = thisWaypoint;

						// Change of level
						if (Regex.IsMatch(levelToken, @"^(N)([0-9]{4})(A|F)([0-9]{3})$"))
						{
							double.Parse(levelToken.Substring(1, 4));
							int level = int.Parse(levelToken.Substring(6, 3));
							if (levelToken[5] == 'A')
							{
								currentLevel = new VerticalPosition(level * 100);
							}
							else
							{
								currentLevel = new VerticalPosition(VerticalPositionType.FlightLevel, level);
							}
						}
						break;
				}
			}

			// The same zero-length check is applied to the final leg into the landing position.
			if (GreatCircle.CalculateDistance(lastPosition, landingPosition) < 0.01)
			{
				errors = "Cannot route from one waypoint to the same waypoint.";
				return null;
			}

			AppendDirectRoute(legs, lastPosition, landingPosition, currentLevel);
			
			return legs.ToArray();
		}

		/// <summary>
		/// One case is special: if there are exactly two matches, one a VOR and one an NDB, less
		/// than 10 apart, the VOR is chosen. In every other case, the nearest match to lastPosition
		/// wins. The sort reorders the caller's list in place.
		/// </summary>
		private static Waypoint PickWaypoint(List<Waypoint> results, EarthPosition lastPosition)
		{
			bool containsVor = false;
			bool containsNdb = false;
			foreach (Waypoint w in results)
			{
				RadioAid ra = w as RadioAid;
				if (ra != null)
				{
					if (ra.IsVor)
					{
						containsVor = true;
					}
					else if(ra.Type == RadioAidType.Ndb)
					{
						containsNdb = true;
					}
				}
			}

			if (containsNdb && containsVor && results.Count == 2 && GreatCircle.CalculateDistance(results[0].Position, results[1].Position) < 10.0)
			{
				if (((RadioAid)results[0]).IsVor)
				{
					return results[0];
				}
				else
				{
					return results[1];
				}
			}
				
			results.Sort(delegate(Waypoint s1, Waypoint s2)
			{
				return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(GreatCircle.CalculateDistance(lastPosition, s2.Position));
			});

			return results[0];
		}

		/// <summary>
		/// Joins messages with ". ". A period is added only if the text so far lacks one. A null
		/// accumulator is treated as empty.
		/// </summary>
		private static void AppendWarning(ref string warnings, string w)
		{
			if (warnings == null) warnings = string.Empty;
			if (warnings.Length != 0)
			{
				if (!warnings.EndsWith("."))
				{
					warnings += ".";
				}
				warnings += " ";
			}
			warnings += w;
		}

		private static void AppendDirectRoute(List<RhumbLineLeg> legs, EarthPosition lastPosition, EarthPosition waypointPosition, VerticalPosition verticalPosition)
		{
			// Each leg stores only its destination turning point. The start of a leg is the
			// destination of the leg before it, or the takeoff position for the first leg.
			legs.Add(new RhumbLineLeg(new Turningpoint(waypointPosition), verticalPosition));
		}

		private static List<RadioAid> TrimRadioAidResultsToVors(IList<RadioAid> results)
		{
			List<RadioAid> newResults = new List<RadioAid>();
			foreach (RadioAid ra in results)
			{
				if (ra.IsVor)
				{
					newResults.Add(ra);
				}
			}
			return newResults;
		}

		private static EarthPosition FindVorRadialWaypoint(RadioAid radioAid, int radial, int distance)
		{
			// Adding the aid's declination turns the magnetic radial into the true bearing that
			// CalculatePosition expects.
			EarthPosition gp = GreatCircle.CalculatePosition(radioAid.Position, (double)(radial + radioAid.MagneticDeclination), distance);
			return gp;
		}
	}
}
