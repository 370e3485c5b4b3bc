namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// An enumeration of possible airspace fill rules.
    /// </summary>
    public enum AirspaceFillRule
    {
        /// <summary>
        /// Airspaces will never be filled.
        /// </summary>
        NeverFill,
        /// <summary>
        /// Airspaces will always be fillled.
        /// </summary>
        AlwaysFill,
        /// <summary>
        /// Airspaces will only be filled when they are 'at ground level'.
        /// </summary>
        FillAtGroundLevel
    }
}
