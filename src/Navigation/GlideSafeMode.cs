/*
 * Public glide safe setting: Off, WhenOverWater or On; Off is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	public enum GlideSafeMode
	{
		Off,
		WhenOverWater,
		On
	}
}
