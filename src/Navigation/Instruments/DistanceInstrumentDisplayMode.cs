/*
 * Three distance display modes; DistanceNext is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal enum DistanceInstrumentDisplayMode
	{
		DistanceNext,
		DistanceEnd,
		DistanceThreshold
	}
}
