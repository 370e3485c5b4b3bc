namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Portrait is zero, so a default value suggests portrait, not Neither.
    /// </summary>
    internal enum SuggestedOrientation
    {
        /// <summary>
        /// Indicates that it would be beneficial to orient the device in portrait mode (i.e. taller than it is wide)
        /// when showing this data.
        /// </summary>
        Portrait,
        /// <summary>
        /// Indicates that it would be beneficial to orient the device in landscape mode (i.e. wider than it is tall)
        /// when showing this data.
        /// </summary>
        Landscape,
        /// <summary>
        /// Indicates that orientation is not an issue - either way would be fine.
        /// </summary>
        Neither,
    }

}
