/*
 * Outcomes of drawing a terrain layer; Cancelled is zero, so it is the default value.
 */
namespace Garvelix.PelroZo.Mapping
{
    internal enum DrawTerrainLayerResult
    {
        Cancelled,
        Completed,
        CompletedWithAllTiles,
        NoTiles
    }
}
