namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Indicates how Taf / Metar data will be sorted.
    /// </summary>
    public enum TafMetarSortType
    {
        /// <summary>
        /// Sort by distance along route.
        /// </summary>
        DistanceAlongRoute,
        /// <summary>
        /// Sort alphabetically by ICAO identifier.
        /// </summary>
        Alphabetical
    }
}
