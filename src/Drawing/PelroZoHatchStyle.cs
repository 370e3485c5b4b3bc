namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Defines a set of hatch styles for drawing.
    /// </summary>
    internal enum PelroZoHatchStyle
    {
        /// <summary>
        /// A hatch style that displays upward diagonal lines.
        /// </summary>
        LightUpwardDiagonal,
        /// <summary>
        /// A hatch style that displays downward diagonal lines.
        /// </summary>
        LightDownwardDiagonal,
        /// <summary>
        /// Small grid hatch
        /// </summary>
        SmallGrid,
        /// <summary>
        /// A hatch style that displays a diagonal cross.
        /// </summary>
        DiagonalCross,
        /// <summary>
        /// A hatch style that displays a series of small dots
        /// </summary>
        Dots,
        /// <summary>
        /// A hatch style that displays a large checkerboard.
        /// </summary>
        LargeCheckerBoard,
        /// <summary>
        /// A hatch style that displays forward diagonal lines.
        /// </summary>
        ForwardDiagonal,
        /// <summary>
        /// A hatch style that displays backward diagonal lines.
        /// </summary>
        BackwardDiagonal,
    }
}
