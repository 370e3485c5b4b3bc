namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// A set of font styles for drawing.  These are used in the KN62 drawing system, and
    /// must not be removed or changed.
    /// </summary>
    public enum PelroZoFontStyle
    {
        /// <summary>
        /// The default drawing font.
        /// </summary>
        Medium,
        /// <summary>
        /// The default drawing font, in a bold style.
        /// </summary>
        MediumBold,
        /// <summary>
        /// The default drawing font, in an italic style.
        /// </summary>
        MediumItalic,
        /// <summary>
        /// The small font, used for labels.
        /// </summary>
        Small,
        /// <summary>
        /// The small font, used for labels, in italics.
        /// </summary>
        SmallItalic,
        /// <summary>
        /// The large font, used for headings.
        /// </summary>
        Large
    }
}
