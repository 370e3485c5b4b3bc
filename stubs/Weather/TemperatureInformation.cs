// Stands in for the outside weather library (Garvelix.Aviation.Weather): the temperature and
// dewpoint group of a report, e.g. "M02/M05", decoded by ReportDecoder.
namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Air temperature and dewpoint in whole degrees Celsius.
	/// </summary>
	public class TemperatureInformation
	{
		internal TemperatureInformation(int temperature, int dewpoint)
		{
			Temperature = temperature;
			Dewpoint = dewpoint;
		}

		/// <summary>Gets the air temperature in degrees Celsius.</summary>
		public int Temperature { get; private set; }

		/// <summary>Gets the dewpoint in degrees Celsius.</summary>
		public int Dewpoint { get; private set; }
	}
}
