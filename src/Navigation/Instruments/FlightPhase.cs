/*
 * Public flight phase, Enroute or Approach; Enroute is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	public enum FlightPhase
	{
		Enroute,
		Approach,
	}
}
