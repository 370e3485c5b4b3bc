// Stands in for the outside weather library (Garvelix.Aviation.Weather): present and recent
// weather groups of a METAR or TAF, e.g. "-SHRA", "+TSRAGR", "VCFG", "FZFG", "REDZ", "+FC".
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// A weather phenomenon.
	/// </summary>
	public enum WeatherType
	{
		/// <summary>"UP": unknown precipitation.</summary>
		Unknown,
		Drizzle,
		Rain,
		Snow,
		SnowGrains,
		IceCrystals,
		IcePellets,
		/// <summary>"GR".</summary>
		Hail,
		/// <summary>"GS": small hail or snow pellets.</summary>
		SmallHail,
		/// <summary>"BR".</summary>
		Mist,
		Fog,
		/// <summary>"FZFG".</summary>
		FreezingFog,
		/// <summary>"FU".</summary>
		Smoke,
		/// <summary>"VA": volcanic ash.</summary>
		Volcanic,
		Dust,
		Sand,
		Haze,
		/// <summary>"PY".</summary>
		Spray,
		/// <summary>"PO": dust or sand whirls.</summary>
		DustWhirls,
		/// <summary>"SQ".</summary>
		Squall,
		/// <summary>"FC": funnel cloud.</summary>
		Funnel,
		/// <summary>"+FC": tornado or waterspout.</summary>
		Tornado,
		/// <summary>"SS".</summary>
		Sandstorm,
		/// <summary>"DS".</summary>
		Duststorm,
		/// <summary>"TS" with no precipitation.</summary>
		Thunderstorm,
		/// <summary>"SH" with no precipitation (as in "VCSH").</summary>
		Showers
	}

	/// <summary>
	/// Intensity of a phenomenon.
	/// </summary>
	public enum WeatherStrength
	{
		/// <summary>"-".</summary>
		Light,
		/// <summary>No sign.</summary>
		Moderate,
		/// <summary>"+".</summary>
		Heavy
	}

	/// <summary>
	/// The descriptor of a phenomenon.
	/// </summary>
	public enum WeatherVariant
	{
		None,
		/// <summary>"MI".</summary>
		Shallow,
		/// <summary>"BC".</summary>
		Patches,
		/// <summary>"PR".</summary>
		Partial,
		/// <summary>"DR".</summary>
		LowDrifting,
		/// <summary>"BL".</summary>
		Blowing,
		/// <summary>"SH".</summary>
		Showers,
		/// <summary>"TS".</summary>
		Thunderstorm,
		/// <summary>"FZ".</summary>
		Freezing
	}

	/// <summary>
	/// One decoded phenomenon. A group with several precipitation types ("RASN") gives one each.
	/// </summary>
	public class WeatherInformation
	{
		internal WeatherInformation(WeatherType type, WeatherStrength strength, WeatherVariant variant, bool vicinity, bool recent)
		{
			Type = type;
			Strength = strength;
			Variant = variant;
			Vicinity = vicinity;
			Recent = recent;
		}

		/// <summary>Gets the phenomenon.</summary>
		public WeatherType Type { get; private set; }

		/// <summary>Gets the intensity.</summary>
		public WeatherStrength Strength { get; private set; }

		/// <summary>Gets the descriptor.</summary>
		public WeatherVariant Variant { get; private set; }

		/// <summary>Gets a value indicating whether it is in the vicinity ("VC") rather than at the aerodrome.</summary>
		public bool Vicinity { get; private set; }

		/// <summary>Gets a value indicating whether it is recent weather ("RE").</summary>
		public bool Recent { get; private set; }
	}
}
