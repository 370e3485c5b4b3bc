namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Top is zero, so an unset alignment aligns to the top.
    /// </summary>
    internal enum TextVAlign
    {
        /// <summary>
        /// The text should be aligned to the top of the available space.
        /// </summary>
        Top,
        /// <summary>
        /// The text should be aligned to the middle of the available space.
        /// </summary>
        Middle,
        /// <summary>
        /// The text should be aligned to the bottom of the available space.
        /// </summary>
        Bottom,
    }

}
