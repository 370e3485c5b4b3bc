// Part of the stand-in for the outside Garvelix.Aviation library, written from the planning and
// chart-loading callers in src/: the flight plan text helpers (FlightPlan).
using System.Globalization;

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
}
