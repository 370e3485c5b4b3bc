/*
 * Public trajectory display: None, DistanceAhead or TimeAhead; None is the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	public enum TrajectoryDisplayType
	{
		None,
		DistanceAhead,
		TimeAhead
	}
}
