using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Custom drawing callback for the contents of a table cell.
    /// </summary>
    /// <param name="sender">The cell being drawn</param>
    /// <param name="graphics">The graphics to use</param>
    /// <param name="bounds">The boundaries of this cell to draw the contents within</param>
    /// <param name="font">The font to use</param>
    /// <param name="horizontalPadding">The amount of space to the left and right of the text</param>
    /// <param name="verticalPadding">The amount of space above and below the text</param>
    /// <remarks>
    /// The graphics will not be clipped to the area within the padding of the cell - custom drawing that
    /// gets too close to the boundaries of the cell will cause the neighbours to be overdrawn.
    /// </remarks>
    internal delegate void TableCellCustomDrawDelegate(TableCell sender, DrawingContext graphics, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding);
}
