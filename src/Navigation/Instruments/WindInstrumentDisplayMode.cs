/*
 * Wind instrument shows WindValue or ComponentValue; WindValue is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal enum WindInstrumentDisplayMode
	{
		WindValue,
		ComponentValue,
	}
}
