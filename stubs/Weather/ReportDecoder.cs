// Stands in for the outside weather library (Garvelix.Aviation.Weather): the decoding of the
// groups that METAR and TAF share (WMO No. 306 FM 15 / FM 51, ICAO Annex 3), from the raw text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// The decoded content of a report body (a METAR, a TAF's initial forecast or a change group).
	/// </summary>
	internal class ReportContent
	{
		public WindInformation Wind;
		public TemperatureInformation Temperature;
		/// <summary>QNH in hectopascals, NaN when not given.</summary>
		public float Pressure = float.NaN;
		public VisibilityInformation PrevailingVisibility;
		public List<VisibilityInformation> Visibility = new List<VisibilityInformation>();
		public List<RunwayVisualRange> RunwayVisualRanges = new List<RunwayVisualRange>();
		public VerticalVisibility VerticalVisibility;
		public List<CloudInformation> CloudLayers = new List<CloudInformation>();
		public CloudCoverageDescription CloudCoverage = CloudCoverageDescription.None;
		public List<WeatherInformation> Weather = new List<WeatherInformation>();
		public bool ClosedDueSnow;
	}

	/// <summary>
	/// Decodes single groups of a report.
	/// </summary>
	internal static class ReportDecoder
	{
		private const double MetresPerStatuteMile = 1609.344;
		private const double MetresPerFoot = 0.3048;
		private const double HectopascalsPerInch = 33.8639;

		private static readonly Regex windGroup = new Regex(@"^(\d{3}|VRB)(P?)(\d{2,3})(?:G(P?)(\d{2,3}))?(KT|MPS|KMH)$");
		private static readonly Regex missingWindGroup = new Regex(@"^[\d/]{3}P?[\d/]{2,3}(?:G[\d/]{2,3})?(?:KT|MPS|KMH)$");
		private static readonly Regex windVariation = new Regex(@"^(\d{3})V(\d{3})$");
		private static readonly Regex metricVisibility = new Regex(@"^(\d{4})(N|NE|E|SE|S|SW|W|NW)?(?:NDV)?$");
		private static readonly Regex kilometreVisibility = new Regex(@"^(\d{1,2})KM$");
		private static readonly Regex mileVisibility = new Regex(@"^([PM]?)(?:(\d{1,2})|(\d)/(\d{1,2}))SM$");
		private static readonly Regex wholeMiles = new Regex(@"^\d$");
		private static readonly Regex fractionMiles = new Regex(@"^(\d)/(\d{1,2})SM$");
		private static readonly Regex runwayVisualRange = new Regex(@"^R(\d{2}[LCR]?)/([PM]?)(\d{4})(?:V([PM]?)(\d{4}))?(FT)?/?([UDN])?$");
		private static readonly Regex runwayGroup = new Regex(@"^R\d{0,2}[LCR]?/");
		private static readonly Regex runwayStateGroup = new Regex(@"^\d{8}$");
		private static readonly Regex weatherGroup = new Regex(
			@"^(RE)?([-+]|VC)?(MI|BC|PR|DR|BL|SH|TS|FZ)?((?:DZ|RA|SN|SG|IC|PL|GR|GS|UP|BR|FG|FU|VA|DU|SA|HZ|PY|PO|SQ|FC|SS|DS)*)$");
		private static readonly Regex cloudGroup = new Regex(@"^(FEW|SCT|BKN|OVC|///)(\d{3}|///)(CB|TCU|///)?$");
		private static readonly Regex verticalVisibility = new Regex(@"^VV(\d{3}|///)$");
		private static readonly Regex hectopascalGroup = new Regex(@"^QN?H?(\d{4})$");
		private static readonly Regex inchesGroup = new Regex(@"^(?:A(\d{4})|QNH(\d{4})INS)$");
		private static readonly Regex missingPressureGroup = new Regex(@"^[QA]////$");
		private static readonly Regex temperatureGroup = new Regex(@"^(M?\d{2})/(M?\d{2}|//)?$");
		private static readonly Regex dayTimeGroup = new Regex(@"^(\d{2})(\d{2})(\d{2})Z$");

		private static readonly string[] militaryColourCodes = { "BLU", "BLU+", "WHT", "GRN", "YLO", "YLO1", "YLO2", "AMB", "RED", "BLACK" };

		/// <summary>
		/// Splits report text into upper-case groups, dropping the "=" that ends a bulletin.
		/// </summary>
		public static string[] Split(string text)
		{
			string[] groups = text.ToUpperInvariant().Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			List<string> result = new List<string>(groups.Length);
			foreach (string group in groups)
			{
				string g = group.TrimEnd('=');
				if (g.Length != 0)
					result.Add(g);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Splits the text fed to Parse into the "yyyy/MM/dd HH:mm" date line (UTC) and the report.
		/// </summary>
		public static bool TrySplitDateLine(string text, out DateTime date, out string report)
		{
			date = DateTime.MinValue;
			report = null;
			if (text == null)
				return false;

			int newLine = text.IndexOf('\n');
			if (newLine < 0)
				return false;

			string line = text.Substring(0, newLine).Trim();
			report = text.Substring(newLine + 1).Trim();
			if (report.Length == 0)
				return false;

			// The writer formats the date with the current culture's separators, so those are tried
			// first.
			DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
			return DateTime.TryParseExact(line, "yyyy/MM/dd HH:mm", CultureInfo.CurrentCulture, styles, out date)
				|| DateTime.TryParseExact(line, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture, styles, out date);
		}

		/// <summary>
		/// Reads a "DDHHMMZ" group as the UTC time nearest the reference with that day of month.
		/// </summary>
		public static bool TryParseDayTime(string group, DateTime reference, out DateTime time)
		{
			time = DateTime.MinValue;
			Match m = dayTimeGroup.Match(group);
			if (!m.Success)
				return false;
			return TryResolveDay(reference, Int(m.Groups[1]), Int(m.Groups[2]), Int(m.Groups[3]), out time);
		}

		/// <summary>
		/// Finds the UTC time with the given day of month, hour (24 is the end of the day) and minute
		/// that is nearest the reference, looking in the reference's month and the months either side.
		/// </summary>
		public static bool TryResolveDay(DateTime reference, int day, int hour, int minute, out DateTime time)
		{
			time = DateTime.MinValue;
			if (day < 1 || day > 31 || hour > 24 || minute > 59)
				return false;

			DateTime month = new DateTime(reference.Year, reference.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			bool found = false;
			for (int offset = -1; offset <= 1; offset++)
			{
				DateTime first = month.AddMonths(offset);
				if (day > DateTime.DaysInMonth(first.Year, first.Month))
					continue;

				DateTime candidate = first.AddDays(day - 1).AddHours(hour).AddMinutes(minute);
				if (!found || Math.Abs((candidate - reference).Ticks) < Math.Abs((time - reference).Ticks))
				{
					time = candidate;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Decodes the body group at <paramref name="index"/> into <paramref name="content"/>.
		/// </summary>
		/// <returns>The number of groups used, 0 when the group is none of the body groups.</returns>
		public static int DecodeGroup(string[] groups, int index, ReportContent content)
		{
			string group = groups[index];
			Match m;

			// Surface wind
			if ((m = windGroup.Match(group)).Success)
			{
				double factor = m.Groups[6].Value == "MPS" ? 1.943844 : (m.Groups[6].Value == "KMH" ? 0.539957 : 1.0);
				bool variable = m.Groups[1].Value == "VRB";
				int speed = (int)Math.Round(Int(m.Groups[3]) * factor);
				int gust = m.Groups[5].Success ? (int)Math.Round(Int(m.Groups[5]) * factor) : 0;
				content.Wind = new WindInformation(
					variable ? WindDirectionType.Variable : WindDirectionType.Values,
					variable ? 0 : Int(m.Groups[1]), speed, gust);
				return 1;
			}
			if (missingWindGroup.IsMatch(group))
				return 1;
			if ((m = windVariation.Match(group)).Success)
			{
				if (content.Wind == null)
					return 1;
				content.Wind.VariableStart = Int(m.Groups[1]);
				content.Wind.VariableEnd = Int(m.Groups[2]);
				return 1;
			}

			// CAVOK: visibility 10 km or more, no cloud below 5000 ft, no significant weather.
			if (group == "CAVOK")
			{
				AddVisibility(content, 10000f, null);
				content.CloudCoverage = CloudCoverageDescription.CAVOK;
				return 1;
			}

			// Horizontal visibility
			if ((m = metricVisibility.Match(group)).Success)
			{
				int metres = Int(m.Groups[1]);
				// 9999 stands for 10 km or more.
				AddVisibility(content, metres == 9999 ? 10000f : metres, m.Groups[2].Success ? m.Groups[2].Value : null);
				return 1;
			}
			if ((m = kilometreVisibility.Match(group)).Success)
			{
				AddVisibility(content, Int(m.Groups[1]) * 1000f, null);
				return 1;
			}
			if ((m = mileVisibility.Match(group)).Success)
			{
				double miles = m.Groups[2].Success ? Int(m.Groups[2]) : Int(m.Groups[3]) / (double)Int(m.Groups[4]);
				AddVisibility(content, (float)(miles * MetresPerStatuteMile), null);
				return 1;
			}
			if (wholeMiles.IsMatch(group) && index + 1 < groups.Length && (m = fractionMiles.Match(groups[index + 1])).Success)
			{
				// "1 1/2SM" is written as two groups.
				double miles = Int(group) + Int(m.Groups[1]) / (double)Int(m.Groups[2]);
				AddVisibility(content, (float)(miles * MetresPerStatuteMile), null);
				return 2;
			}
			if (group == "////")
				return 1;

			// Runway visual range, runway state and snow closure
			if ((m = runwayVisualRange.Match(group)).Success)
			{
				double unit = m.Groups[6].Success ? MetresPerFoot : 1.0;
				string tendency = m.Groups[7].Value;
				content.RunwayVisualRanges.Add(new RunwayVisualRange(
					m.Groups[1].Value,
					Quantifier(m.Groups[2].Value), Int(m.Groups[3]) * unit,
					Quantifier(m.Groups[4].Value), m.Groups[5].Success ? Int(m.Groups[5]) * unit : double.NaN,
					tendency == "U" ? RunwayVisualRangeTendency.Increasing :
					tendency == "D" ? RunwayVisualRangeTendency.Decreasing :
					tendency == "N" ? RunwayVisualRangeTendency.NoChange : RunwayVisualRangeTendency.None));
				return 1;
			}
			if (group.EndsWith("SNOCLO", StringComparison.Ordinal))
			{
				// "R/SNOCLO": the aerodrome is closed by snow.
				content.ClosedDueSnow = true;
				return 1;
			}
			if (runwayGroup.IsMatch(group) || runwayStateGroup.IsMatch(group))
				return 1;

			// Present and recent weather
			if (group == "NSW")
				return 1;
			if ((m = weatherGroup.Match(group)).Success && (m.Groups[3].Success || m.Groups[4].Value.Length != 0))
			{
				if (!AddWeather(content, m))
					return 0;
				return 1;
			}

			// Clouds
			if ((m = cloudGroup.Match(group)).Success)
			{
				if (m.Groups[2].Value != "///")
				{
					string cover = m.Groups[1].Value;
					string type = m.Groups[3].Value;
					content.CloudLayers.Add(new CloudInformation(
						cover == "FEW" ? CloudCoverage.Few : cover == "SCT" ? CloudCoverage.Scattered :
						cover == "BKN" ? CloudCoverage.Broken : cover == "OVC" ? CloudCoverage.Overcast : CloudCoverage.None,
						Int(m.Groups[2]) * 100,
						type == "CB" ? CloudType.Cumulonimbus : type == "TCU" ? CloudType.ToweringCumulus : CloudType.None));
				}
				return 1;
			}
			if (group == "SKC" || group == "CLR" || group == "NCD")
			{
				content.CloudCoverage = CloudCoverageDescription.SkyClear;
				return 1;
			}
			if (group == "NSC")
			{
				content.CloudCoverage = CloudCoverageDescription.NoSignificantCloud;
				return 1;
			}
			if ((m = verticalVisibility.Match(group)).Success)
			{
				content.VerticalVisibility = new VerticalVisibility(m.Groups[1].Value == "///" ? -1 : Int(m.Groups[1]));
				return 1;
			}

			// Temperature and dewpoint
			if ((m = temperatureGroup.Match(group)).Success)
			{
				// A group with the dewpoint missing gives no pair.
				if (m.Groups[2].Success && m.Groups[2].Value != "//")
					content.Temperature = new TemperatureInformation(Temperature(m.Groups[1].Value), Temperature(m.Groups[2].Value));
				return 1;
			}

			// Pressure
			if ((m = hectopascalGroup.Match(group)).Success)
			{
				content.Pressure = Int(m.Groups[1]);
				return 1;
			}
			if ((m = inchesGroup.Match(group)).Success)
			{
				int hundredths = Int(m.Groups[1].Success ? m.Groups[1] : m.Groups[2]);
				content.Pressure = (float)Math.Round(hundredths / 100.0 * HectopascalsPerInch, 1);
				return 1;
			}
			if (missingPressureGroup.IsMatch(group))
				return 1;

			// Military colour states are read past.
			if (Array.IndexOf(militaryColourCodes, group) >= 0)
				return 1;

			return 0;
		}

		private static void AddVisibility(ReportContent content, float metres, string direction)
		{
			VisibilityInformation visibility = new VisibilityInformation(metres, direction);
			// The first visibility without a direction is the prevailing one; the rest are the
			// directional minimums that follow it.
			if (direction == null && content.PrevailingVisibility == null)
				content.PrevailingVisibility = visibility;
			else
				content.Visibility.Add(visibility);
		}

		private static bool AddWeather(ReportContent content, Match m)
		{
			bool recent = m.Groups[1].Success;
			string intensity = m.Groups[2].Value;
			bool vicinity = intensity == "VC";
			WeatherStrength strength = intensity == "-" ? WeatherStrength.Light :
				intensity == "+" ? WeatherStrength.Heavy : WeatherStrength.Moderate;
			string descriptor = m.Groups[3].Value;
			string phenomena = m.Groups[4].Value;

			WeatherVariant variant;
			switch (descriptor)
			{
				case "MI": variant = WeatherVariant.Shallow; break;
				case "BC": variant = WeatherVariant.Patches; break;
				case "PR": variant = WeatherVariant.Partial; break;
				case "DR": variant = WeatherVariant.LowDrifting; break;
				case "BL": variant = WeatherVariant.Blowing; break;
				case "SH": variant = WeatherVariant.Showers; break;
				case "TS": variant = WeatherVariant.Thunderstorm; break;
				case "FZ": variant = WeatherVariant.Freezing; break;
				default: variant = WeatherVariant.None; break;
			}

			if (phenomena.Length == 0)
			{
				// A descriptor alone is weather only for thunderstorm and showers ("TS", "VCSH").
				if (variant == WeatherVariant.Thunderstorm)
					content.Weather.Add(new WeatherInformation(WeatherType.Thunderstorm, strength, WeatherVariant.None, vicinity, recent));
				else if (variant == WeatherVariant.Showers)
					content.Weather.Add(new WeatherInformation(WeatherType.Showers, strength, WeatherVariant.None, vicinity, recent));
				else
					return false;
				return true;
			}

			for (int i = 0; i < phenomena.Length; i += 2)
			{
				WeatherType type;
				WeatherVariant thisVariant = variant;
				WeatherStrength thisStrength = strength;
				switch (phenomena.Substring(i, 2))
				{
					case "DZ": type = WeatherType.Drizzle; break;
					case "RA": type = WeatherType.Rain; break;
					case "SN": type = WeatherType.Snow; break;
					case "SG": type = WeatherType.SnowGrains; break;
					case "IC": type = WeatherType.IceCrystals; break;
					case "PL": type = WeatherType.IcePellets; break;
					case "GR": type = WeatherType.Hail; break;
					case "GS": type = WeatherType.SmallHail; break;
					case "BR": type = WeatherType.Mist; break;
					case "FU": type = WeatherType.Smoke; break;
					case "VA": type = WeatherType.Volcanic; break;
					case "DU": type = WeatherType.Dust; break;
					case "SA": type = WeatherType.Sand; break;
					case "HZ": type = WeatherType.Haze; break;
					case "PY": type = WeatherType.Spray; break;
					case "PO": type = WeatherType.DustWhirls; break;
					case "SQ": type = WeatherType.Squall; break;
					case "SS": type = WeatherType.Sandstorm; break;
					case "DS": type = WeatherType.Duststorm; break;
					case "FG":
						// "FZFG" is freezing fog, a phenomenon of its own.
						if (variant == WeatherVariant.Freezing)
						{
							type = WeatherType.FreezingFog;
							thisVariant = WeatherVariant.None;
						}
						else
							type = WeatherType.Fog;
						break;
					case "FC":
						// "+FC" is a tornado or waterspout; the sign marks the kind, not an intensity.
						if (strength == WeatherStrength.Heavy)
						{
							type = WeatherType.Tornado;
							thisStrength = WeatherStrength.Moderate;
						}
						else
							type = WeatherType.Funnel;
						break;
					default: type = WeatherType.Unknown; break;
				}
				content.Weather.Add(new WeatherInformation(type, thisStrength, thisVariant, vicinity, recent));
			}
			return true;
		}

		private static RunwayVisualRangeValueQuantifier Quantifier(string value)
		{
			return value == "M" ? RunwayVisualRangeValueQuantifier.LessThan :
				value == "P" ? RunwayVisualRangeValueQuantifier.MoreThan : RunwayVisualRangeValueQuantifier.None;
		}

		private static int Temperature(string value)
		{
			// "M" marks a temperature below zero.
			return value[0] == 'M' ? -int.Parse(value.Substring(1), CultureInfo.InvariantCulture) : int.Parse(value, CultureInfo.InvariantCulture);
		}

		public static int Int(Group group)
		{
			return Int(group.Value);
		}

		public static int Int(string value)
		{
			return int.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
