/*
 * Public track reference in true or magnetic degrees; DegreesTrue is the default.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	public enum TrackDisplayType
	{
		DegreesTrue,
		DegreesMagnetic
	}
}
