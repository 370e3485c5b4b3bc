/*
 * Public map follow orientation with three modes; FollowNorthUp is zero and the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	public enum MapFollowMode
	{
		FollowNorthUp,
		FollowHeadingUp,
		FollowCourseUp
	}
}
