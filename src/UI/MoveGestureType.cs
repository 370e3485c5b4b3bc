/*
 * Move gesture is Pan or Flick; Pan is zero and the default.
 */
namespace Garvelix.PelroZo.UI
{
	internal enum MoveGestureType
	{
		Pan,
		Flick
	}
}
