/*
 * Selects the Maps or Instruments display; Maps is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal enum FlightDisplayType
	{
		Maps,
		Instruments
	}
}
