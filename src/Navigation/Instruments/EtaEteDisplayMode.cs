/*
 * Four ETA and ETE modes, for the next point or the end; EtaNext is the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal enum EtaEteDisplayMode
	{
		EtaNext,
		EteNext,
		EtaEnd,
		EteEnd
	}
}
