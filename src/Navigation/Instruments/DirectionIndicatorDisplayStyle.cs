/*
 * Public direction indicator styles Wheel and Cci; Wheel is the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	public enum DirectionIndicatorDisplayStyle
	{
		Wheel,
		Cci,
	}
}
