// Part of the stand-in for the outside Garvelix.Aviation library, written from the planning and
// chart-loading callers in src/: the flight plan text helpers (FlightPlan) and the waypoint
// description the route editor shows.
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Helpers for reading the numbers in flight plan and file name text.</summary>
	public static class FlightPlan
	{
		/// <summary>Reads a whole number (an optional sign and digits, culture-invariant).</summary>
		public static bool TryParseInt(string text, out int value)
		{
			return int.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
				CultureInfo.InvariantCulture, out value);
		}
	}

	public abstract partial class Waypoint
	{
		/// <summary>
		/// The waypoint's description in the form asked for. The data manager is where the full
		/// library adds what it holds about the point; the stand-in's description is the entity's own.
		/// </summary>
		public string ToString(EntityInformationFormattingType format, DataManager dataManager)
		{
			return ToString(format);
		}
	}
}
