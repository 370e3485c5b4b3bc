/*
 * Public choice of Immediate or Delayed terrain rendering; Immediate is zero and the default.
 */
namespace Garvelix.PelroZo.Mapping
{
	public enum TerrainRenderingSchedule
	{
		Immediate,
		Delayed
	}
}
