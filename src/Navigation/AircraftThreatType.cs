/*
 * Orders threats from NoThreat (zero, the default) up to Urgent, then Unspecified as value 4.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal enum AircraftThreatType
	{
		NoThreat,
		LowLevel,
		Important,
		Urgent,
		Unspecified
	}
}
