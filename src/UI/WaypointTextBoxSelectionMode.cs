/*
 * Waypoint box selects from AllWaypoints or Aerodromes; AllWaypoints is zero and the default.
 */
namespace Garvelix.PelroZo.UI
{
	internal enum WaypointTextBoxSelectionMode
	{
		AllWaypoints,
		Aerodromes
	}
}
