// Stands in for the outside weather library (Garvelix.Aviation.Weather): cloud groups of a METAR
// or TAF ("FEW012", "BKN025CB", "OVC008TCU", "///015///") and the sky descriptions "SKC", "CLR",
// "NCD", "NSC" and "CAVOK".
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Amount of a cloud layer in oktas bands.
	/// </summary>
	public enum CloudCoverage
	{
		/// <summary>Amount not given ("///").</summary>
		None,
		/// <summary>"FEW": 1-2 oktas.</summary>
		Few,
		/// <summary>"SCT": 3-4 oktas.</summary>
		Scattered,
		/// <summary>"BKN": 5-7 oktas.</summary>
		Broken,
		/// <summary>"OVC": 8 oktas.</summary>
		Overcast
	}

	/// <summary>
	/// Convective cloud type given with a layer.
	/// </summary>
	public enum CloudType
	{
		/// <summary>No type given.</summary>
		None,
		/// <summary>"CB".</summary>
		Cumulonimbus,
		/// <summary>"TCU".</summary>
		ToweringCumulus
	}

	/// <summary>
	/// What a report says about the sky when it gives no cloud layers.
	/// </summary>
	public enum CloudCoverageDescription
	{
		/// <summary>No description: layers are given, or nothing is said.</summary>
		None,
		/// <summary>"SKC", "CLR" or "NCD": no cloud.</summary>
		SkyClear,
		/// <summary>"CAVOK": ceiling and visibility OK.</summary>
		CAVOK,
		/// <summary>"NSC": no significant cloud.</summary>
		NoSignificantCloud
	}

	/// <summary>
	/// A decoded cloud layer.
	/// </summary>
	public class CloudInformation
	{
		internal CloudInformation(CloudCoverage coverage, int bottom, CloudType type)
		{
			Coverage = coverage;
			Bottom = bottom;
			Type = type;
		}

		/// <summary>Gets the amount.</summary>
		public CloudCoverage Coverage { get; private set; }

		/// <summary>Gets the height of the base above the aerodrome in feet.</summary>
		public int Bottom { get; private set; }

		/// <summary>Gets the convective type, if any.</summary>
		public CloudType Type { get; private set; }

		/// <summary>
		/// Gets the layer as text, e.g. "Broken at 1200" or "Few at 3000 CB".
		/// </summary>
		public override string ToString()
		{
			string text = (Coverage == CloudCoverage.None ? "Cloud" : Coverage.ToString()) + " at " + Bottom;
			if (Type == CloudType.Cumulonimbus)
				text += " CB";
			else if (Type == CloudType.ToweringCumulus)
				text += " TCU";
			return text;
		}
	}
}
