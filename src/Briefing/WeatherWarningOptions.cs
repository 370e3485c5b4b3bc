using System;
using System.Linq;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Options for weather warninng.
	/// </summary>
	public class WeatherWarningOptions : BufferedOptions
	{
		private bool showRainfall;
		private TafMetarSortType sortType;

		/// <summary>
		/// Show rainfall?
		/// </summary>
		internal bool ShowRainfall
		{
			get { return showRainfall; }
			set
			{
				if (value != this.showRainfall)
				{
					this.showRainfall = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool decode = true;
		/// <summary>
		/// Decode weather observations?
		/// </summary>
		public bool Decode
		{
			get { return decode; }
			set
			{
				if (value != this.decode)
				{
					this.decode = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool showTafMetar = true;
		/// <summary>
		/// Include TAF & METAR text?
		/// </summary>
		public bool ShowTafMetar
		{
			get { return showTafMetar; }
			set
			{
				if (value != this.showTafMetar)
				{
					this.showTafMetar = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool showGafor = true;
		/// <summary>
		/// Include GAFOR symbols?
		/// </summary>
		public bool ShowGafor
		{
			get { return showGafor; }
			set
			{
				if (value != this.showGafor)
				{
					this.showGafor = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool showWind = true;
		/// <summary>
		/// Include wind barb?
		/// </summary>
		public bool ShowWind
		{
			get { return showWind; }
			set
			{
				if (value != this.showWind)
				{
					this.showWind = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Method to use when sorting TAF & METARs.
		/// </summary>
		public TafMetarSortType SortType
		{
			get { return sortType; }
			set
			{
				if (value != this.sortType)
				{
					this.sortType = value;
					NotifyPropertyChanged();
				}
			}
		}
		#region horizontal visibility

		private float goodHorizontalVisibility = 8000f;
		/// <summary>
		/// Visibilty (metres) to consider good.
		/// </summary>
		public float GoodHorizontalVisibility
		{
			get { return goodHorizontalVisibility; }
			set
			{
				// NaN is rejected because Math.Max and the != test would store it, and every later
				// comparison against NaN is false, so all visibilities would rate Bad.
				if (float.IsNaN(value))
					throw new ArgumentException("value");
				
				// Good visibility is never below 2000 m. Lowering it drags the marginal limit down
				// with it, so marginal never exceeds good; e.g. good 3000 with marginal 5000
				// leaves both at 3000.
				value = Math.Max(value, 2000);
				if (value != this.goodHorizontalVisibility)
				{
					this.goodHorizontalVisibility = value;
					this.marginalHorizontalVisibility = Math.Min(this.marginalHorizontalVisibility, this.goodHorizontalVisibility);
					NotifyPropertyChanged();
				}
			}
		}

		private float marginalHorizontalVisibility = 5000f;
		/// <summary>
		/// Visibility (metres) to consider marginal.
		/// </summary>
		public float MarginalHorizontalVisibility
		{
			get { return marginalHorizontalVisibility; }
			set
			{
				if (float.IsNaN(value))
					throw new ArgumentException("value");

				// Marginal visibility is never below 1000 m. Raising it above good lifts good to
				// match, so the ordering marginal <= good holds whichever setter runs last.
				value = Math.Max(value, 1000);
				if (value != this.marginalHorizontalVisibility)
				{
					this.marginalHorizontalVisibility = value;
					this.goodHorizontalVisibility = Math.Max(this.goodHorizontalVisibility, this.marginalHorizontalVisibility);
					NotifyPropertyChanged();
				}
			}
		}

		#endregion

		#region cloud base

		private int goodOvercastBrokenCloudBase = 3000;
		/// <summary>
		/// Broken or overcast cloud base (feet) to consider good.
		/// </summary>
		public int GoodOvercastBrokenCloudBase
		{
			get { return goodOvercastBrokenCloudBase; }
			set
			{
				// Floor of 1000 ft for a good broken or overcast base. The marginal limit is
				// pulled down to keep marginal <= good.
				value = Math.Max(value, 1000);
				if (value != this.goodOvercastBrokenCloudBase)
				{
					this.goodOvercastBrokenCloudBase = value;
					this.marginalOvercastBrokenCloudBase = Math.Min(this.marginalOvercastBrokenCloudBase, this.goodOvercastBrokenCloudBase);
					NotifyPropertyChanged();
				}
			}
		}

		private int goodScatteredCloudBase = 2000;
		/// <summary>
		/// Scattered cloud base (feet) to consider good.
		/// </summary>
		public int GoodScatteredCloudBase
		{
			get { return goodScatteredCloudBase; }
			set
			{
				// Floor of 500 ft for a good scattered base, with the marginal scattered limit
				// capped to it.
				value = Math.Max(value, 500);
				if (value != this.goodScatteredCloudBase)
				{
					this.goodScatteredCloudBase = value;
					this.marginalScatteredCloudBase = Math.Min(this.marginalScatteredCloudBase, this.goodScatteredCloudBase);
					NotifyPropertyChanged();
				}
			}
		}

		private int marginalOvercastBrokenCloudBase = 1000;
		/// <summary>
		/// Broken or overcast cloud base (feet) to consider marginal.
		/// </summary>
		public int MarginalOvercastBrokenCloudBase
		{
			get { return marginalOvercastBrokenCloudBase; }
			set
			{
				// Floor of 500 ft. A marginal base above the good one raises good to match; e.g.
				// marginal 4000 with good 3000 makes good 4000.
				value = Math.Max(value, 500);
				if (value != this.marginalOvercastBrokenCloudBase)
				{
					this.marginalOvercastBrokenCloudBase = value;
					this.goodOvercastBrokenCloudBase = Math.Max(this.goodOvercastBrokenCloudBase, this.marginalOvercastBrokenCloudBase);
					NotifyPropertyChanged();
				}
			}
		}

		private int marginalScatteredCloudBase = 800;
		/// <summary>
		/// Scattered cloud base (feet) to consider marginal.
		/// </summary>
		public int MarginalScatteredCloudBase
		{
			get { return marginalScatteredCloudBase; }
			set
			{
				// Floor of 200 ft. Good scattered is raised to stay at least this value.
				value = Math.Max(value, 200);
				if (value != this.marginalScatteredCloudBase)
				{
					this.marginalScatteredCloudBase = value;
					this.goodScatteredCloudBase = Math.Max(this.goodScatteredCloudBase, this.marginalScatteredCloudBase);
					NotifyPropertyChanged();
				}
			}
		}

		#endregion
		#region colouring rules

		/// <summary>
		/// Determine the conditions for the given temperature (dewpoint).
		/// </summary>
		/// <param name="options">The filter configuration</param>
		/// <param name="temperature">The temperature</param>
		/// <returns>The VFR conditions for the temperature</returns>
		public static VfrConditionsType GetTemperatureConditions(WeatherWarningOptions options, TemperatureInformation temperature) {
			// Only a temperature strictly below dewpoint counts as Marginal; equal values rate
			// Good. The options argument is not consulted.
			if (temperature.Temperature < temperature.Dewpoint) {
				return VfrConditionsType.Marginal;
			}

			return VfrConditionsType.Good;
		}

		/// <summary>
		/// Determine the conditions for the given METAR.
		/// </summary>
		/// <param name="metar">The METAR</param>
		/// <param name="options">The filter configuration</param>
		/// <returns>The VFR conditions for the METAR</returns>
		public static VfrConditionsType GetVfrConditions(Metar metar, WeatherWarningOptions options) {
			// Closure due to snow overrides everything else
			if (metar.ClosedDueSnow) {
				return VfrConditionsType.Bad;
			}

			// A missing temperature group rates Good rather than unknown.
			VfrConditionsType temperature = VfrConditionsType.Good;
			if (metar.TemperatureInformation != null) {
				temperature = WeatherWarningOptions.GetTemperatureConditions(options, metar.TemperatureInformation);
			}

			VfrConditionsType weather = VfrConditionsType.Good;
			// The worst phenomenon wins; this relies on the enum ordering Good < Marginal < Bad.
			// An empty list leaves Good.
			foreach (WeatherInformation y in metar.Weather) {
				VfrConditionsType weatherLayer = WeatherWarningOptions.GetWeatherConditions(y);
				if (weatherLayer > weather) {
					weather = weatherLayer;
				}
			}

			VfrConditionsType visibility = WeatherWarningOptions.GetVisibilityConditions(options, metar.PrevailingVisibility);

			VfrConditionsType clouds = VfrConditionsType.Good;
			foreach (CloudInformation cloud in metar.CloudLayers) {
				VfrConditionsType c = WeatherWarningOptions.GetCloudConditions(options, cloud);
				if (c > clouds) {
					clouds = c;
				}
			}

			// All four factors Good gives Good, any Bad gives Bad, and any other mix is Marginal.
			if (temperature == VfrConditionsType.Good && weather == VfrConditionsType.Good && visibility == VfrConditionsType.Good && clouds == VfrConditionsType.Good) 
			{
				return VfrConditionsType.Good;
			}
			if (temperature == VfrConditionsType.Bad || weather == VfrConditionsType.Bad || visibility == VfrConditionsType.Bad || clouds == VfrConditionsType.Bad) {
				return VfrConditionsType.Bad;
			}
			return VfrConditionsType.Marginal;
		}

		/// <summary>
		/// Determines the VFR conditions of a TAF prediction.
		/// </summary>
		/// <param name="part">The TAF part</param>
		/// <param name="options">The filter configuration</param>
		/// <returns>The VFR conditions</returns>
		public static VfrConditionsType GetVfrConditions(TafPart part, WeatherWarningOptions options) {
			// Same rules as the METAR overload, except there is no snow closure check for a
			// forecast part.
			VfrConditionsType temperature = VfrConditionsType.Good;
			if (part.TemperatureInformation != null) {
				temperature = WeatherWarningOptions.GetTemperatureConditions(options, part.TemperatureInformation);
			}

			VfrConditionsType weather = VfrConditionsType.Good;
			foreach (WeatherInformation y in part.Weather) {
				VfrConditionsType weatherLayer = WeatherWarningOptions.GetWeatherConditions(y);
				if (weatherLayer > weather) {
					weather = weatherLayer;
				}
			}

			VfrConditionsType visibility = WeatherWarningOptions.GetVisibilityConditions(options, part.PrevailingVisibility);

			VfrConditionsType clouds = VfrConditionsType.Good;
			foreach (CloudInformation cloud in part.CloudLayers) {
				VfrConditionsType c = WeatherWarningOptions.GetCloudConditions(options, cloud);
				if (c > clouds) {
					clouds = c;
				}
			}

			if (temperature == VfrConditionsType.Good && weather == VfrConditionsType.Good && visibility == VfrConditionsType.Good && clouds == VfrConditionsType.Good) 
			{
				return VfrConditionsType.Good;
			}
			if (temperature == VfrConditionsType.Bad || weather == VfrConditionsType.Bad || visibility == VfrConditionsType.Bad || clouds == VfrConditionsType.Bad) {
				return VfrConditionsType.Bad;
			}
			return VfrConditionsType.Marginal;
		}

		/// <summary>
		/// Determine the conditions for the given weather observation.
		/// </summary>
		/// <param name="weather">The weather observation</param>
		/// <returns>The VFR conditions</returns>
		public static VfrConditionsType GetWeatherConditions(WeatherInformation weather) {
			switch (weather.Type) {
				case WeatherType.Duststorm:
				case WeatherType.Sandstorm:
				case WeatherType.Fog:
				case WeatherType.Volcanic:
				// Unrecognised phenomena are treated as Bad.
				case WeatherType.Unknown:
				case WeatherType.Squall:
				case WeatherType.Tornado:
				case WeatherType.Funnel:
				case WeatherType.Hail:
				case WeatherType.FreezingFog:
					return VfrConditionsType.Bad;
				case WeatherType.Mist:
					return VfrConditionsType.Marginal;
				case WeatherType.Rain:
				case WeatherType.Snow:
				case WeatherType.Drizzle:
					// Light intensity falls through to Good; moderate intensity, or any strength
					// other than Heavy or Light, rates Marginal.
					if (weather.Strength == WeatherStrength.Heavy) {
						return VfrConditionsType.Bad;
					}
					else if (weather.Strength != WeatherStrength.Light) {
						return VfrConditionsType.Marginal;
					}
					break;
			}
			return VfrConditionsType.Good;
		}

		/// <summary>
		/// Determine the conditions due to the visibility.
		/// </summary>
		/// <param name="options">The filter configuration</param>
		/// <param name="visibility">The visibility</param>
		/// <returns>The VFR conditions</returns>
		public static VfrConditionsType GetVisibilityConditions(WeatherWarningOptions options, VisibilityInformation visibility) {
			// A missing visibility group rates Good. Inside this block the repeated null tests are
			// always true.
			if (visibility != null) {
				VfrConditionsType condition = VfrConditionsType.Bad;
				// Limits are inclusive; with defaults 8000 and 5000, 8000 m is Good, 5000 m
				// Marginal, 4999 m Bad.
				if (visibility != null && visibility.Value >= options.GoodHorizontalVisibility) {
					condition = VfrConditionsType.Good;
				}
				else if (visibility != null && visibility.Value >= options.MarginalHorizontalVisibility) {
					condition = VfrConditionsType.Marginal;
				}
				return condition;
			}
			return VfrConditionsType.Good;
		}

		/// <summary>
		/// Determine the conditions for the given cloud layer.
		/// </summary>
		/// <param name="options">The filter configuration</param>
		/// <param name="cloud">The cloud layer</param>
		/// <returns>The VFR conditions</returns>
		public static VfrConditionsType GetCloudConditions(WeatherWarningOptions options, CloudInformation cloud) {
			// Cumulonimbus and towering cumulus cap at Marginal regardless of base height, even if
			// low enough to be Bad otherwise.
			if (cloud.Type == CloudType.Cumulonimbus || cloud.Type == CloudType.ToweringCumulus) {
				return VfrConditionsType.Marginal;
			}
			else if (cloud.Coverage == CloudCoverage.None || cloud.Coverage == CloudCoverage.Few) {
				return VfrConditionsType.Good;
			}
			else if ((cloud.Coverage == CloudCoverage.Overcast || cloud.Coverage == CloudCoverage.Broken) && cloud.Bottom >= options.GoodOvercastBrokenCloudBase) {
				return VfrConditionsType.Good;
			}
			else if (cloud.Coverage == CloudCoverage.Scattered && cloud.Bottom >= options.GoodScatteredCloudBase) {
				return VfrConditionsType.Good;
			}
			else if ((cloud.Coverage == CloudCoverage.Overcast || cloud.Coverage == CloudCoverage.Broken) && cloud.Bottom >= options.MarginalOvercastBrokenCloudBase) {
				return VfrConditionsType.Marginal;
			}
			else if (cloud.Coverage == CloudCoverage.Scattered && cloud.Bottom >= options.MarginalScatteredCloudBase) {
				return VfrConditionsType.Marginal;
			}
			// Any coverage not listed and any base below the marginal limit rates Bad.
			return VfrConditionsType.Bad;
		}

		/// <summary>
		/// Determine if the given cloud layer gives less than good conditions.
		/// </summary>
		/// <param name="options">The filter configuration</param>
		/// <param name="cloud">The cloud layer</param>
		/// <returns>True if the cloud layer gives marginal or bad conditions, otherwise false</returns>
		public static bool IsBadCloud(WeatherWarningOptions options, CloudInformation cloud) {
			// True for both Marginal and Bad.
			return WeatherWarningOptions.GetCloudConditions(options, cloud) != VfrConditionsType.Good;
		}

		#endregion
	}
}
