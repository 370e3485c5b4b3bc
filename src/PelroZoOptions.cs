using System;
using System.Drawing;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The program's settings: one property per section of the settings file, each section made
	/// here once and kept for the life of the program, so that services may hold on to a section
	/// and see it change. Also turns single setting values into the text the settings file holds
	/// and back, always in the invariant culture so that a file moves between devices.
	/// </summary>
	/// <remarks>
	/// The map and warning sections are declared in PelroZoOptions.Sections.cs.
	/// </remarks>
	public partial class PelroZoOptions
	{
		private readonly LastDisplayOptions lastDisplayOptions = new LastDisplayOptions();
		private readonly NavigationOptions navigationOptions = new NavigationOptions();
		private readonly InstrumentOptions instrumentOptions = new InstrumentOptions();
		private readonly ExtendedCentrelineOptions extendedCentrelineOptions = new ExtendedCentrelineOptions();
		private readonly GlideSafeOptions glideSafeOptions = new GlideSafeOptions();
		private readonly PlanningWarningOptions planningWarningOptions = new PlanningWarningOptions();
		private readonly NotamBriefingOptions notamBriefingOptions = new NotamBriefingOptions();

		public PelroZoOptions()
		{
		}

		#region Sections

		public LastDisplayOptions LastDisplayOptions
		{
			get { return this.lastDisplayOptions; }
		}

		public NavigationOptions NavigationOptions
		{
			get { return this.navigationOptions; }
		}

		public InstrumentOptions InstrumentOptions
		{
			get { return this.instrumentOptions; }
		}

		public ExtendedCentrelineOptions ExtendedCentrelineOptions
		{
			get { return this.extendedCentrelineOptions; }
		}

		public GlideSafeOptions GlideSafeOptions
		{
			get { return this.glideSafeOptions; }
		}

		public PlanningWarningOptions PlanningWarningOptions
		{
			get { return this.planningWarningOptions; }
		}

		public NotamBriefingOptions NotamBriefingOptions
		{
			get { return this.notamBriefingOptions; }
		}

		/// <summary>
		/// The units everything is shown in. It is the shared FormattingOptions.Default, which the
		/// renderers and windows read directly, so loading the settings changes their units too.
		/// </summary>
		public FormattingOptions FormattingOptions
		{
			get { return FormattingOptions.Default; }
		}

		#endregion

		#region Conversion

		/// <summary>
		/// The settings-file text of a value, or null for a type the settings file does not hold.
		/// </summary>
		public static string ConvertToString(object value)
		{
			if (value == null)
				return null;
			if (value is string)
				return (string)value;
			if (value is Enum || value is bool)
				return value.ToString();
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is int || value is long || value is short || value is byte || value is decimal)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is TimeSpan)
				return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
			if (value is Color)
				return ((Color)value).ToArgb().ToString("X8", CultureInfo.InvariantCulture);
			if (value is EarthPosition)
			{
				// Latitude then longitude in degrees, kept exactly; an unknown position is "NaN NaN".
				EarthPosition position = (EarthPosition)value;
				return position.LatitudeInDegrees.ToString("R", CultureInfo.InvariantCulture) + " " +
					position.LongitudeInDegrees.ToString("R", CultureInfo.InvariantCulture);
			}
			return null;
		}

		/// <summary>
		/// The value of the given type that ConvertToString wrote as this text. Text that does not
		/// read as the type throws FormatException.
		/// </summary>
		public static object ConvertFromString(Type type, string text)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(bool))
				return bool.Parse(text);
			if (type == typeof(double))
				return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (type == typeof(float))
				return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(decimal))
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(TimeSpan))
				return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
			if (type == typeof(Color))
				return Color.FromArgb(int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			if (type == typeof(EarthPosition))
			{
				string[] parts = text.Trim().Split(' ');
				if (parts.Length != 2)
					throw new FormatException("Not a position: " + text);
				return new EarthPosition(
					double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture),
					double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture));
			}
			throw new NotSupportedException("Settings of type " + type.Name + " cannot be read.");
		}

		#endregion

		/// <summary>
		/// The two-letter code of the country the user most likely flies in, from the device's
		/// region; GB when the region is missing or cannot be read.
		/// </summary>
		public static string GetLikelyCountryCode()
		{
			try
			{
				RegionInfo region = RegionInfo.CurrentRegion;
				if (region != null && region.TwoLetterISORegionName.Length == 2)
					return region.TwoLetterISORegionName.ToUpperInvariant();
			}
			catch
			{
			}
			return "GB";
		}
	}
}
