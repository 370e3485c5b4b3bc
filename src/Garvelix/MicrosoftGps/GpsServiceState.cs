/*
 * Service states run from Off as 0 to Uninitialized as 5, while Unknown is set to -1, outside that
 * range.
 */
namespace Garvelix.MicrosoftGps
{
    internal enum GpsServiceState
    {
        Off,
        On,
        StartingUp,
        ShuttingDown,
        Unloading,
        Uninitialized,
        Unknown = -1,
    }
}
