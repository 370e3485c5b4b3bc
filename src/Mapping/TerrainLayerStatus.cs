/*
 * Three terrain layer states; a default value reads Invalid, which is zero.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum TerrainLayerStatus
	{
		Invalid,
		Valid,
		ValidAndComplete
	}
}
