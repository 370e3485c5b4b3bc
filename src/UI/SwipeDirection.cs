/*
 * Four swipe directions; Up is zero, so default-valued fields read Up.
 */
namespace Garvelix.PelroZo.UI
{
	internal enum SwipeDirection
	{
		Up,
		Down,
		Left,
		Right,
	}
}
