/*
 * Lists five map commands; ZoomOutFixed is zero, so it is the default value.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum MapCommands
	{
		ZoomOutFixed,
		ZoomInFixed,
		ShowLayers,
		ShowOrientation,
		ZoomDefault,
	}
}
