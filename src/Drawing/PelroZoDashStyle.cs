using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// A list of dash styles for drawing.  These are used for the KN62 drawing system,
    /// and must not be removed or changed.
    /// </summary>
    internal enum PelroZoDashStyle
    {
        /// <summary>
        /// The line is drawn as a continuous line.
        /// </summary>
        Solid,
        /// <summary>
        /// The line is drawn in dashes.
        /// </summary>
        Dash,
        /// <summary>
        /// The line is drawn in dots.
        /// </summary>
        Dot,
        /// <summary>
        /// The line is drawn in alternating dashes and dots.
        /// </summary>
        DashDot,
        /// <summary>
        /// The line is drawn in dashes with spaces on either end of each dash
        /// </summary>
        DotSpace,
        /// <summary>
        /// The line is drawn in longer dashes than the above - in fact 'long' dashes
        /// </summary>
        /// <remarks>
        /// .NET supports no such dash style and so this custom field has been created
        /// </remarks>
        LongDash1,
        /// <summary>
        /// The line is drawn in dotted pattern of long and short dashes interspersed with single small dots.
        /// </summary>
        LongDash2,
        /// <summary>
        /// The line is drawn in dots with a lot of space in between
        /// </summary>
        CloseDots,
        /// <summary>
        /// The line is drawn in round dots with a lot of space in between
        /// </summary>
        RoundDots
    }
}
