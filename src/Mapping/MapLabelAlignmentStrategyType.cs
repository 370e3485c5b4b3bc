/*
 * Lists six label alignment strategies; Point, with value zero, is the default.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum MapLabelAlignmentStrategyType
	{
		Point,
		Circle,
		PolygonEdge,
		RectangleDown,
		RectangleUp,
		RectangleVRAirspace,
	}
}
