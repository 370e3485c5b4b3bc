// Stands in for the outside aviation library's unit and format settings (Garvelix.Aviation
// FormattingOptions), written from its callers in src/: how distances, speeds, heights, angles,
// times, positions, visibilities and pressures are shown and read back. Distances and speeds are
// held in nautical miles and knots, heights in feet, pressures in hectopascals, visibilities in
// metres, times in UTC; the options choose the units shown.
using System;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Units for distances and speeds; the order is the order of the choices in UnitsWindow.
	/// </summary>
	public enum DistanceType
	{
		NauticalMiles,
		StatuteMiles,
		Kilometres
	}

	/// <summary>
	/// How positions are written; the order is the order of the choices in UnitsWindow.
	/// </summary>
	public enum PositionType
	{
		/// <summary>N514623 W0021220</summary>
		DegreesMinutesSeconds,
		/// <summary>N5146.38 W00212.33</summary>
		DegreesMinutes
	}

	public class FormattingOptions : BufferedOptions
	{
		private const double StatuteMilesPerNauticalMile = 1852.0 / 1609.344;
		private const double KilometresPerNauticalMile = 1.852;
		private const double MetresPerStatuteMile = 1609.344;
		private const double InchesOfMercuryPerHectopascal = 0.0295299830714;

		private static readonly FormattingOptions defaultOptions = new FormattingOptions();

		private DistanceType distanceType;
		private PositionType positionType;
		private VisibilityType visibilityType;
		private PressureType pressureType;
		private bool showLocalTime;

		/// <summary>
		/// The options the whole program shows its values with.
		/// </summary>
		public static FormattingOptions Default
		{
			get { return defaultOptions; }
		}

		#region Units

		public DistanceType DistanceType
		{
			get { return this.distanceType; }
			set { if (value != this.distanceType) { this.distanceType = value; this.NotifyPropertyChanged(); } }
		}

		public PositionType PositionType
		{
			get { return this.positionType; }
			set { if (value != this.positionType) { this.positionType = value; this.NotifyPropertyChanged(); } }
		}

		public VisibilityType VisibilityType
		{
			get { return this.visibilityType; }
			set { if (value != this.visibilityType) { this.visibilityType = value; this.NotifyPropertyChanged(); } }
		}

		public PressureType PressureType
		{
			get { return this.pressureType; }
			set { if (value != this.pressureType) { this.pressureType = value; this.NotifyPropertyChanged(); } }
		}

		/// <summary>
		/// Times are shown in the device's time zone rather than UTC.
		/// </summary>
		public bool ShowLocalTime
		{
			get { return this.showLocalTime; }
			set { if (value != this.showLocalTime) { this.showLocalTime = value; this.NotifyPropertyChanged(); } }
		}

		public string GetDistanceUnits()
		{
			switch (this.distanceType)
			{
				case DistanceType.StatuteMiles: return "sm";
				case DistanceType.Kilometres: return "km";
				default: return "nm";
			}
		}

		public string GetSpeedUnits()
		{
			switch (this.distanceType)
			{
				case DistanceType.StatuteMiles: return "mph";
				case DistanceType.Kilometres: return "km/h";
				default: return "kt";
			}
		}

		public string GetVerticalDistanceUnits()
		{
			return "ft";
		}

		public string GetTimeUnits()
		{
			return this.showLocalTime ? "Local" : "UTC";
		}

		#endregion

		#region Conversion

		private double DistanceFactor
		{
			get
			{
				switch (this.distanceType)
				{
					case DistanceType.StatuteMiles: return StatuteMilesPerNauticalMile;
					case DistanceType.Kilometres: return KilometresPerNauticalMile;
					default: return 1.0;
				}
			}
		}

		/// <summary>Nautical miles to the distance units shown.</summary>
		public double ConvertDistance(double nauticalMiles)
		{
			return nauticalMiles * this.DistanceFactor;
		}

		/// <summary>A distance in the units shown back to nautical miles.</summary>
		public double ConvertDistanceBack(double distance)
		{
			return distance / this.DistanceFactor;
		}

		/// <summary>Typed text in the units shown to nautical miles; NaN when it is not a number.</summary>
		public double ConvertDistanceBack(string text)
		{
			double value;
			if (!TryParseNumber(text, out value))
				return double.NaN;
			return this.ConvertDistanceBack(value);
		}

		/// <summary>Knots to the speed units shown.</summary>
		public double ConvertSpeed(double knots)
		{
			return knots * this.DistanceFactor;
		}

		/// <summary>Typed text in the speed units shown to knots; NaN when it is not a number.</summary>
		public double ConvertSpeedBack(string text)
		{
			double value;
			if (!TryParseNumber(text, out value))
				return double.NaN;
			return value / this.DistanceFactor;
		}

		/// <summary>Heights are shown in feet, as held.</summary>
		public double ConvertVerticalDistance(double feet)
		{
			return feet;
		}

		/// <summary>A UTC time as shown: in the device's zone when local time is chosen.</summary>
		public DateTime ConvertDateTime(DateTime utc)
		{
			if (!this.showLocalTime)
				return DateTime.SpecifyKind(utc, DateTimeKind.Utc);
			return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
		}

		/// <summary>A time as shown (and entered) back to UTC.</summary>
		public DateTime ConvertDateTimeBack(DateTime shown)
		{
			if (!this.showLocalTime)
				return DateTime.SpecifyKind(shown, DateTimeKind.Utc);
			return DateTime.SpecifyKind(shown, DateTimeKind.Local).ToUniversalTime();
		}

		private static bool TryParseNumber(string text, out double value)
		{
			value = double.NaN;
			if (text == null)
				return false;
			text = text.Trim();
			return text.Length > 0 &&
				(double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
				 double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) &&
				!double.IsNaN(value) && !double.IsInfinity(value);
		}

		#endregion

		#region Formatting

		public string FormatDistance(double nauticalMiles)
		{
			return this.FormatDistance(nauticalMiles, true);
		}

		/// <summary>
		/// One decimal below 10 and whole numbers above, e.g. "3.4 nm", "27 nm"; without units
		/// the number alone, as typed into a distance box.
		/// </summary>
		public string FormatDistance(double nauticalMiles, bool showUnits)
		{
			double distance = this.ConvertDistance(nauticalMiles);
			string text = Math.Abs(distance) < 10 ? distance.ToString("0.0", CultureInfo.CurrentCulture) : distance.ToString("0", CultureInfo.CurrentCulture);
			return showUnits ? text + " " + this.GetDistanceUnits() : text;
		}

		public string FormatSpeed(double knots)
		{
			return this.FormatSpeed(knots, true);
		}

		/// <summary>Whole numbers, e.g. "105 kt".</summary>
		public string FormatSpeed(double knots, bool showUnits)
		{
			string text = this.ConvertSpeed(knots).ToString("0", CultureInfo.CurrentCulture);
			return showUnits ? text + " " + this.GetSpeedUnits() : text;
		}

		public string FormatVerticalDistance(double feet)
		{
			return this.FormatVerticalDistance(feet, true);
		}

		/// <summary>Whole feet, e.g. "2300 ft".</summary>
		public string FormatVerticalDistance(double feet, bool showUnits)
		{
			string text = this.ConvertVerticalDistance(feet).ToString("0", CultureInfo.CurrentCulture);
			return showUnits ? text + " " + this.GetVerticalDistanceUnits() : text;
		}

		public string FormatAngle(double degrees)
		{
			return this.FormatAngle(degrees, true);
		}

		/// <summary>Whole degrees 000 to 359, e.g. "045°"; "---" for no angle.</summary>
		public string FormatAngle(double degrees, bool showUnits)
		{
			if (double.IsNaN(degrees) || double.IsInfinity(degrees))
				return "---";
			int whole = (int)Math.Round(degrees) % 360;
			if (whole < 0)
				whole += 360;
			string text = whole.ToString("000", CultureInfo.InvariantCulture);
			return showUnits ? text + "\u00B0" : text;
		}

		/// <summary>"240/15": the direction the wind is from and its speed.</summary>
		public string FormatWindVector(Velocity wind)
		{
			if (wind == Velocity.Invalid)
				return "---/---";
			return this.FormatAngle(wind.Direction, false) + "/" + this.FormatSpeed(wind.Speed, false);
		}

		public string FormatTime(DateTime utc)
		{
			return this.FormatTime(utc, true);
		}

		/// <summary>"14:05", with the zone letter ("14:05Z", "15:05L") when units are shown.</summary>
		public string FormatTime(DateTime utc, bool showUnits)
		{
			string text = this.ConvertDateTime(utc).ToString("HH:mm", CultureInfo.InvariantCulture);
			return showUnits ? text + this.ZoneLetter : text;
		}

		public string FormatDateTime(DateTime utc)
		{
			return this.FormatDateTime(utc, true);
		}

		/// <summary>"12 Mar 14:05", with the zone letter when units are shown.</summary>
		public string FormatDateTime(DateTime utc, bool showUnits)
		{
			string text = this.ConvertDateTime(utc).ToString("dd MMM HH:mm", CultureInfo.InvariantCulture);
			return showUnits ? text + this.ZoneLetter : text;
		}

		/// <summary>"12 Mar 2027", or with the day of the week and the month in full for the long form.</summary>
		public string FormatDate(DateTime date, bool longForm)
		{
			return date.ToString(longForm ? "dddd d MMMM yyyy" : "d MMM yyyy", CultureInfo.InvariantCulture);
		}

		private string ZoneLetter
		{
			get { return this.showLocalTime ? "L" : "Z"; }
		}

		public string FormatTimeSpan(TimeSpan span)
		{
			return this.FormatTimeSpan(span, true);
		}

		/// <summary>
		/// To the minute: "1h 05m" or "35m" with units, "1:05" without; days count as hours.
		/// </summary>
		public string FormatTimeSpan(TimeSpan span, bool showUnits)
		{
			bool negative = span < TimeSpan.Zero;
			long minutes = (long)Math.Round(Math.Abs(span.TotalMinutes));
			long hours = minutes / 60;
			minutes %= 60;
			string text;
			if (!showUnits)
				text = hours.ToString(CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", CultureInfo.InvariantCulture);
			else if (hours > 0)
				text = hours.ToString(CultureInfo.InvariantCulture) + "h " + minutes.ToString("00", CultureInfo.InvariantCulture) + "m";
			else
				text = minutes.ToString(CultureInfo.InvariantCulture) + "m";
			return negative ? "-" + text : text;
		}

		/// <summary>"N514623 W0021220" or "N5146.38 W00212.33" as chosen; "Unknown" for no position.</summary>
		public string FormatPosition(EarthPosition position)
		{
			if (!EarthPosition.IsValid(position))
				return "Unknown";
			return FormatCoordinate(position.LatitudeInDegrees, 'N', 'S', 2) + " " + FormatCoordinate(position.LongitudeInDegrees, 'E', 'W', 3);
		}

		private string FormatCoordinate(double degrees, char positive, char negative, int degreeDigits)
		{
			char hemisphere = degrees < 0 ? negative : positive;
			string degreeFormat = new string('0', degreeDigits);
			if (this.positionType == PositionType.DegreesMinutes)
			{
				long hundredths = (long)Math.Round(Math.Abs(degrees) * 6000.0);
				return hemisphere + (hundredths / 6000).ToString(degreeFormat, CultureInfo.InvariantCulture)
					+ ((hundredths % 6000) / 100.0).ToString("00.00", CultureInfo.InvariantCulture);
			}
			long seconds = (long)Math.Round(Math.Abs(degrees) * 3600.0);
			return hemisphere + (seconds / 3600).ToString(degreeFormat, CultureInfo.InvariantCulture)
				+ (seconds / 60 % 60).ToString("00", CultureInfo.InvariantCulture)
				+ (seconds % 60).ToString("00", CultureInfo.InvariantCulture);
		}

		/// <summary>A visibility held in metres: "5000 m", or "3.1 SM" in statute miles.</summary>
		public string FormatVisibility(double metres)
		{
			if (this.visibilityType == VisibilityType.StatuteMiles)
				return (metres / MetresPerStatuteMile).ToString("0.#", CultureInfo.CurrentCulture) + " SM";
			return metres.ToString("0", CultureInfo.CurrentCulture) + " m";
		}

		/// <summary>A pressure held in hectopascals: "1013 hPa", or "29.92 inHg".</summary>
		public string FormatPressure(double hectopascals)
		{
			if (this.pressureType == PressureType.Inches)
				return (hectopascals * InchesOfMercuryPerHectopascal).ToString("0.00", CultureInfo.CurrentCulture) + " inHg";
			return hectopascals.ToString("0", CultureInfo.CurrentCulture) + " hPa";
		}

		#endregion
	}
}
