// Stands in for the outside weather library (Garvelix.Aviation.Weather): a runway visual range
// group of a METAR, e.g. "R27L/0550V0800U", "R09/P1500N" or "R24/M0050", decoded by ReportDecoder.
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Whether a runway visual range value is exact, below or above the value given.
	/// </summary>
	public enum RunwayVisualRangeValueQuantifier
	{
		/// <summary>The value as given.</summary>
		None,
		/// <summary>"M": less than the lowest value the system can assess.</summary>
		LessThan,
		/// <summary>"P": more than the highest value the system can assess.</summary>
		MoreThan
	}

	/// <summary>
	/// The tendency of a runway visual range over the last ten minutes.
	/// </summary>
	public enum RunwayVisualRangeTendency
	{
		/// <summary>No tendency given.</summary>
		None,
		/// <summary>"U": upward.</summary>
		Increasing,
		/// <summary>"D": downward.</summary>
		Decreasing,
		/// <summary>"N": no distinct change.</summary>
		NoChange
	}

	/// <summary>
	/// A decoded runway visual range, in metres whatever unit the report used.
	/// </summary>
	public class RunwayVisualRange
	{
		internal RunwayVisualRange(string runwayIdentifier,
			RunwayVisualRangeValueQuantifier valueQuantifier, double valueInMetres,
			RunwayVisualRangeValueQuantifier upperValueQuantifier, double upperValueInMetres,
			RunwayVisualRangeTendency tendency)
		{
			RunwayIdentifier = runwayIdentifier;
			ValueQuantifier = valueQuantifier;
			ValueInMetres = valueInMetres;
			UpperValueQuantifier = upperValueQuantifier;
			UpperValueInMetres = upperValueInMetres;
			Tendency = tendency;
		}

		/// <summary>Gets the runway designator, e.g. "27L".</summary>
		public string RunwayIdentifier { get; private set; }

		/// <summary>Gets the (lower) value in metres.</summary>
		public double ValueInMetres { get; private set; }

		/// <summary>Gets the quantifier of the (lower) value.</summary>
		public RunwayVisualRangeValueQuantifier ValueQuantifier { get; private set; }

		/// <summary>Gets the upper value of a varying range in metres, NaN when a single value.</summary>
		public double UpperValueInMetres { get; private set; }

		/// <summary>Gets the quantifier of the upper value.</summary>
		public RunwayVisualRangeValueQuantifier UpperValueQuantifier { get; private set; }

		/// <summary>Gets the tendency.</summary>
		public RunwayVisualRangeTendency Tendency { get; private set; }
	}
}
