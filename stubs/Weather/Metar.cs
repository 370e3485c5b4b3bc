// Stands in for the outside weather library (Garvelix.Aviation.Weather): a METAR or SPECI
// (WMO FM 15, ICAO Annex 3) decoded from its raw text. Parse takes what TafMetarPackage writes:
// a "yyyy/MM/dd HH:mm" UTC date line, CRLF, then the report.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// A decoded aerodrome routine (or special) weather report.
	/// </summary>
	public class Metar
	{
		/// <summary>
		/// Observations older than this are stale.
		/// </summary>
		private static readonly TimeSpan MaximumAge = TimeSpan.FromHours(12);

		private readonly string text;
		private readonly ReportContent content;
		private readonly bool nil;

		private Metar(string text, IcaoEntity entity, DateTime observed, ReportContent content, bool nil)
		{
			this.text = text;
			this.content = content;
			this.nil = nil;
			Entity = entity;
			Observed = observed;
			Visibility = new ReadOnlyCollection<VisibilityInformation>(content.Visibility);
			RunwayVisualRanges = new ReadOnlyCollection<RunwayVisualRange>(content.RunwayVisualRanges);
			CloudLayers = new ReadOnlyCollection<CloudInformation>(content.CloudLayers);
			Weather = new ReadOnlyCollection<WeatherInformation>(content.Weather);
		}

		/// <summary>
		/// Reads a METAR from a date line, CRLF and the report text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The METAR, or null when the text can't be read as one.</returns>
		public static Metar Parse(string text)
		{
			DateTime reference;
			string report;
			if (!ReportDecoder.TrySplitDateLine(text, out reference, out report))
				return null;

			string[] groups = ReportDecoder.Split(report);
			int i = 0;
			if (i < groups.Length && (groups[i] == "METAR" || groups[i] == "SPECI"))
				i++;
			if (i < groups.Length && groups[i] == "COR")
				i++;
			if (i >= groups.Length || !IcaoEntity.IsValidIdentifier(groups[i]))
				return null;
			IcaoEntity entity = IcaoEntity.GetIcaoEntity(groups[i++]);

			// The report's own day and time, taken in the month of the date line.
			DateTime observed;
			if (i >= groups.Length || !ReportDecoder.TryParseDayTime(groups[i++], reference, out observed))
				return null;

			ReportContent content = new ReportContent();
			bool nil = false;
			while (i < groups.Length)
			{
				string group = groups[i];
				// The trend forecast and the remarks are not part of the observation.
				if (group == "NOSIG" || group == "TEMPO" || group == "BECMG" || group == "RMK")
					break;
				if (group == "NIL")
					nil = true;

				int used = (group == "AUTO" || group == "COR" || group == "NIL") ? 0 : ReportDecoder.DecodeGroup(groups, i, content);
				// Groups this decoder doesn't know are read past.
				i += Math.Max(used, 1);
			}

			return new Metar(report, entity, observed, content, nil);
		}

		/// <summary>
		/// Gets a value indicating whether the report is missing ("NIL") or too old to use.
		/// </summary>
		public bool ShouldDiscard()
		{
			return nil || DateTime.UtcNow - Observed > MaximumAge;
		}

		/// <summary>Gets the reporting aerodrome.</summary>
		public IcaoEntity Entity { get; private set; }

		/// <summary>Gets the UTC time of observation.</summary>
		public DateTime Observed { get; private set; }

		/// <summary>Gets the surface wind, or null.</summary>
		public WindInformation Wind
		{
			get { return content.Wind; }
		}

		/// <summary>Gets the temperature and dewpoint, or null.</summary>
		public TemperatureInformation TemperatureInformation
		{
			get { return content.Temperature; }
		}

		/// <summary>Gets the QNH in hectopascals, NaN when not given.</summary>
		public float Qnh
		{
			get { return content.Pressure; }
		}

		/// <summary>Gets the prevailing visibility, or null.</summary>
		public VisibilityInformation PrevailingVisibility
		{
			get { return content.PrevailingVisibility; }
		}

		/// <summary>Gets the visibilities after the prevailing one (directional minimums).</summary>
		public ICollection<VisibilityInformation> Visibility { get; private set; }

		/// <summary>Gets the runway visual ranges.</summary>
		public ICollection<RunwayVisualRange> RunwayVisualRanges { get; private set; }

		/// <summary>Gets the vertical visibility, or null.</summary>
		public VerticalVisibility VerticalVisibility
		{
			get { return content.VerticalVisibility; }
		}

		/// <summary>Gets the cloud layers in the order reported.</summary>
		public ICollection<CloudInformation> CloudLayers { get; private set; }

		/// <summary>Gets what the report says of the sky without layers ("CAVOK", "NSC", "SKC"...).</summary>
		public CloudCoverageDescription CloudCoverage
		{
			get { return content.CloudCoverage; }
		}

		/// <summary>Gets the present and recent weather.</summary>
		public ICollection<WeatherInformation> Weather { get; private set; }

		/// <summary>Gets a value indicating whether the aerodrome is closed by snow ("R/SNOCLO").</summary>
		public bool ClosedDueSnow
		{
			get { return content.ClosedDueSnow; }
		}

		/// <summary>
		/// Gets the raw report text, without the date line.
		/// </summary>
		public override string ToString()
		{
			return text;
		}
	}
}
