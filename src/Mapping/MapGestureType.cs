/*
 * Names seven map gesture kinds, from Pan to Swipe; Pan is zero and the default.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum MapGestureType
	{
		Pan,
		DoubleTap,
		Tap,
		Pinch,
		Rotate,
		LongPress,
		Swipe,
	}
}
