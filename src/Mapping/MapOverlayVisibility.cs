/*
 * Three overlay visibility states; a field left at its default value reads Hidden, which is zero.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum MapOverlayVisibility
	{
		Hidden,
		Visible,
		VisibleWhenNoTouch
	}
}
