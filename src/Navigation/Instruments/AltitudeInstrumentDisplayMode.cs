/*
 * Altitude display shows Altitude or Height; Altitude is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal enum AltitudeInstrumentDisplayMode
	{
		Altitude,
		Height
	}
}
