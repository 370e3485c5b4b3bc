// Stands in for the outside weather library (Garvelix.Aviation.Weather): an aerodrome forecast
// (WMO FM 51 TAF, ICAO Annex 3) decoded from its raw text, with its change groups (FM, BECMG,
// TEMPO, PROB30/40 [TEMPO]), in the current "DDHH/DDHH" form and the older "DDHHHH" form. Parse
// takes what TafMetarPackage writes: a "yyyy/MM/dd HH:mm" UTC date line, CRLF, then the forecast.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// The kind of a part of a TAF.
	/// </summary>
	public enum TafPartType
	{
		/// <summary>The initial forecast, before any change group.</summary>
		Initial,
		/// <summary>"FMDDHHMM": conditions from a time on, replacing the earlier ones.</summary>
		From,
		/// <summary>"BECMG": conditions changing during the period.</summary>
		Becoming,
		/// <summary>"TEMPO" (or "PROBnn TEMPO"): temporary fluctuations.</summary>
		Temporary,
		/// <summary>"PROBnn": conditions with a probability.</summary>
		Probability
	}

	/// <summary>
	/// A part of a TAF: the initial forecast or one change group.
	/// </summary>
	public class TafPart
	{
		private readonly ReportContent content;

		internal TafPart(TafPartType type, DateTime fromDate, DateTime toDate, int probability, ReportContent content)
		{
			this.content = content;
			Type = type;
			FromDate = fromDate;
			ToDate = toDate;
			Probability = probability;
			CloudLayers = new ReadOnlyCollection<CloudInformation>(content.CloudLayers);
			Weather = new ReadOnlyCollection<WeatherInformation>(content.Weather);
		}

		/// <summary>Gets the kind of part.</summary>
		public TafPartType Type { get; private set; }

		/// <summary>Gets the UTC start.</summary>
		public DateTime FromDate { get; private set; }

		/// <summary>Gets the UTC end; DateTime.MaxValue for an "FM" part, which lasts until replaced.</summary>
		public DateTime ToDate { get; private set; }

		/// <summary>Gets the probability in percent (100 unless "PROBnn").</summary>
		public int Probability { get; private set; }

		/// <summary>Gets the surface wind, or null.</summary>
		public WindInformation Wind
		{
			get { return content.Wind; }
		}

		/// <summary>Gets a temperature and dewpoint pair, or null (TAFs seldom give one).</summary>
		public TemperatureInformation TemperatureInformation
		{
			get { return content.Temperature; }
		}

		/// <summary>Gets the forecast QNH in hectopascals, NaN when not given.</summary>
		public float Pressure
		{
			get { return content.Pressure; }
		}

		/// <summary>Gets the prevailing visibility, or null.</summary>
		public VisibilityInformation PrevailingVisibility
		{
			get { return content.PrevailingVisibility; }
		}

		/// <summary>Gets the cloud layers.</summary>
		public ICollection<CloudInformation> CloudLayers { get; private set; }

		/// <summary>Gets what the part says of the sky without layers ("CAVOK", "NSC", "SKC"...).</summary>
		public CloudCoverageDescription CloudCoverage
		{
			get { return content.CloudCoverage; }
		}

		/// <summary>Gets the forecast weather ("NSW" gives none).</summary>
		public ICollection<WeatherInformation> Weather { get; private set; }
	}

	/// <summary>
	/// A decoded aerodrome forecast. As a <see cref="TafPart"/> it is the initial forecast.
	/// </summary>
	public class Taf : TafPart
	{
		private static readonly Regex validity = new Regex(@"^(\d{2})(\d{2})/(\d{2})(\d{2})$");
		private static readonly Regex oldValidity = new Regex(@"^(\d{2})(\d{2})(\d{2})$");
		private static readonly Regex oldPeriod = new Regex(@"^(\d{2})(\d{2})$");
		private static readonly Regex fromGroup = new Regex(@"^FM(\d{2})(\d{2})(\d{2})$");
		private static readonly Regex oldFromGroup = new Regex(@"^FM(\d{2})(\d{2})$");
		private static readonly Regex probabilityGroup = new Regex(@"^PROB(\d{2})$");

		private readonly string text;
		private readonly bool discarded;

		private Taf(string text, DateTime serverDate, DateTime forecastDate, IcaoEntity entity,
			DateTime fromDate, DateTime toDate, ReportContent content, List<TafPart> parts, bool discarded)
			: base(TafPartType.Initial, fromDate, toDate, 100, content)
		{
			this.text = text;
			this.discarded = discarded;
			ServerDate = serverDate;
			ForecastDate = forecastDate;
			Entity = entity;
			Parts = new ReadOnlyCollection<TafPart>(parts);
		}

		/// <summary>
		/// Reads a TAF from a date line, CRLF and the forecast text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The TAF, or null when the text can't be read as one.</returns>
		public static Taf Parse(string text)
		{
			DateTime serverDate;
			string report;
			if (!ReportDecoder.TrySplitDateLine(text, out serverDate, out report))
				return null;

			string[] groups = ReportDecoder.Split(report);
			int i = 0;
			if (i < groups.Length && groups[i] == "TAF")
				i++;
			while (i < groups.Length && (groups[i] == "AMD" || groups[i] == "COR" || groups[i] == "RTD"))
				i++;
			if (i >= groups.Length || !IcaoEntity.IsValidIdentifier(groups[i]))
				return null;
			IcaoEntity entity = IcaoEntity.GetIcaoEntity(groups[i++]);

			// The issue time may be left out; the server's date stands in for it then.
			DateTime forecastDate = serverDate;
			if (i < groups.Length && ReportDecoder.TryParseDayTime(groups[i], serverDate, out forecastDate))
				i++;
			else
				forecastDate = serverDate;

			if (i < groups.Length && groups[i] == "NIL")
				return new Taf(report, serverDate, forecastDate, entity, forecastDate, forecastDate,
					new ReportContent(), new List<TafPart>(), true);

			DateTime fromDate, toDate;
			if (i >= groups.Length || !TryReadValidity(groups[i++], forecastDate, out fromDate, out toDate))
				return null;

			bool cancelled = false;
			ReportContent content = new ReportContent();
			i = ReadBody(groups, i, content, ref cancelled);

			List<TafPart> parts = new List<TafPart>();
			while (i < groups.Length && groups[i] != "RMK")
			{
				string group = groups[i++];
				Match m;
				TafPartType type;
				int probability = 100;
				DateTime partFrom = fromDate, partTo = toDate;

				if ((m = fromGroup.Match(group)).Success)
				{
					type = TafPartType.From;
					if (!ReportDecoder.TryResolveDay(fromDate, ReportDecoder.Int(m.Groups[1]), ReportDecoder.Int(m.Groups[2]), ReportDecoder.Int(m.Groups[3]), out partFrom))
						partFrom = fromDate;
					partTo = DateTime.MaxValue;
				}
				else if ((m = oldFromGroup.Match(group)).Success)
				{
					type = TafPartType.From;
					partFrom = NextHour(fromDate, ReportDecoder.Int(m.Groups[1]), ReportDecoder.Int(m.Groups[2]));
					partTo = DateTime.MaxValue;
				}
				else
				{
					if (group == "BECMG")
						type = TafPartType.Becoming;
					else if (group == "TEMPO" || group == "INTER")
						type = TafPartType.Temporary;
					else if ((m = probabilityGroup.Match(group)).Success)
					{
						probability = ReportDecoder.Int(m.Groups[1]);
						type = TafPartType.Probability;
						if (i < groups.Length && groups[i] == "TEMPO")
						{
							type = TafPartType.Temporary;
							i++;
						}
					}
					else
					{
						// Not a change group: the body reader stopped on a group of its own.
						continue;
					}

					if (i < groups.Length && TryReadPeriod(groups[i], fromDate, out partFrom, out partTo))
						i++;
				}

				ReportContent partContent = new ReportContent();
				i = ReadBody(groups, i, partContent, ref cancelled);
				parts.Add(new TafPart(type, partFrom, partTo, probability, partContent));
			}

			return new Taf(report, serverDate, forecastDate, entity, fromDate, toDate, content, parts, cancelled);
		}

		/// <summary>
		/// Reads body groups up to the next change group or the remarks.
		/// </summary>
		private static int ReadBody(string[] groups, int i, ReportContent content, ref bool cancelled)
		{
			while (i < groups.Length)
			{
				string group = groups[i];
				if (group == "BECMG" || group == "TEMPO" || group == "INTER" || group == "RMK"
					|| probabilityGroup.IsMatch(group) || fromGroup.IsMatch(group) || oldFromGroup.IsMatch(group))
					break;
				if (group == "CNL")
					cancelled = true;

				int used = ReportDecoder.DecodeGroup(groups, i, content);
				// Groups this decoder doesn't know ("TX25/1314Z", "WS020/24045KT"...) are read past.
				i += Math.Max(used, 1);
			}
			return i;
		}

		/// <summary>
		/// Reads the validity, "DDHH/DDHH" or the older "DDHHHH", near the issue time.
		/// </summary>
		private static bool TryReadValidity(string group, DateTime issued, out DateTime from, out DateTime to)
		{
			Match m;
			from = to = DateTime.MinValue;
			if ((m = validity.Match(group)).Success)
			{
				return ReportDecoder.TryResolveDay(issued, ReportDecoder.Int(m.Groups[1]), ReportDecoder.Int(m.Groups[2]), 0, out from)
					&& ReportDecoder.TryResolveDay(from, ReportDecoder.Int(m.Groups[3]), ReportDecoder.Int(m.Groups[4]), 0, out to)
					&& to > from;
			}
			if ((m = oldValidity.Match(group)).Success)
			{
				if (!ReportDecoder.TryResolveDay(issued, ReportDecoder.Int(m.Groups[1]), ReportDecoder.Int(m.Groups[2]), 0, out from))
					return false;
				to = NextHour(from.AddTicks(1), ReportDecoder.Int(m.Groups[3]), 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads a change period, "DDHH/DDHH" or the older "HHHH", within the TAF's validity.
		/// </summary>
		private static bool TryReadPeriod(string group, DateTime tafFrom, out DateTime from, out DateTime to)
		{
			Match m;
			from = to = DateTime.MinValue;
			if ((m = validity.Match(group)).Success)
			{
				return ReportDecoder.TryResolveDay(tafFrom, ReportDecoder.Int(m.Groups[1]), ReportDecoder.Int(m.Groups[2]), 0, out from)
					&& ReportDecoder.TryResolveDay(from, ReportDecoder.Int(m.Groups[3]), ReportDecoder.Int(m.Groups[4]), 0, out to);
			}
			if ((m = oldPeriod.Match(group)).Success && ReportDecoder.Int(m.Groups[1]) <= 24 && ReportDecoder.Int(m.Groups[2]) <= 24)
			{
				from = NextHour(tafFrom, ReportDecoder.Int(m.Groups[1]), 0);
				to = NextHour(from.AddTicks(1), ReportDecoder.Int(m.Groups[2]), 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first time at or after <paramref name="after"/> with the given hour (24 is midnight) and minute.
		/// </summary>
		private static DateTime NextHour(DateTime after, int hour, int minute)
		{
			DateTime time = after.Date.AddHours(hour).AddMinutes(minute);
			while (time < after)
				time = time.AddDays(1);
			return DateTime.SpecifyKind(time, DateTimeKind.Utc);
		}

		/// <summary>
		/// Gets a value indicating whether the forecast is missing ("NIL"), cancelled ("CNL") or
		/// no longer valid.
		/// </summary>
		public bool ShouldDiscard()
		{
			return discarded || ToDate <= DateTime.UtcNow;
		}

		/// <summary>Gets the UTC date the server gave the forecast (the date line).</summary>
		public DateTime ServerDate { get; private set; }

		/// <summary>Gets the UTC issue time.</summary>
		public DateTime ForecastDate { get; private set; }

		/// <summary>Gets the forecast aerodrome.</summary>
		public IcaoEntity Entity { get; private set; }

		/// <summary>Gets the change groups in order.</summary>
		public IList<TafPart> Parts { get; private set; }

		/// <summary>
		/// Gets the raw forecast text, without the date line.
		/// </summary>
		public override string ToString()
		{
			return text;
		}
	}
}
