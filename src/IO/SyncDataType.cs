/*
 * Sync data kinds are numbered from 1, RoutePack as 1 to TafMetar2 as 7, so zero names no kind.
 */
namespace Garvelix.PelroZo.IO
{
    internal enum SyncDataType
    {
        RoutePack = 1,
        Notam,
        TafMetar,
        UserWaypoints,
        AircraftLibrary,
        AtmosphericModel,
        TafMetar2
    }
}
