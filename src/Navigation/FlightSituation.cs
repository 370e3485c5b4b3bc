/*
 * Three flight situations; None, with value zero, is the default value.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal enum FlightSituation
	{
		None,
		Stopped,
		Flying
	}
}
