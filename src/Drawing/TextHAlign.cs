namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Left is zero, so an unset alignment aligns to the left.
    /// </summary>
    internal enum TextHAlign
    {
        /// <summary>
        /// The text should be aligned to the left of the available space.
        /// </summary>
        Left,
        /// <summary>
        /// The text should be aligned to the centre of the available space.
        /// </summary>
        Center,
        /// <summary>
        /// The text should be aligned to the right of the available space.
        /// </summary>
        Right,
    }
}
