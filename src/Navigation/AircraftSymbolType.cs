/*
 * Seven public aircraft symbol kinds; Aeroplane, with value zero, is the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	public enum AircraftSymbolType
	{
		Aeroplane,
		Helicopter,
		Glider,
		Microlight,
		Airliner,
		FastJet,
		Balloon,
	}
}
