/*
 * Six course states; NoCourse is zero, so default-valued fields read it.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal enum CourseStatus
	{
		NoCourse,
		OnCourse,
		OffCourseDiverging,
		OffCourseConverging,
		OnDirectBack,
		OffDirectBack
	}
}
