/*
 * Lays out and paints a grid of text cells through a measure-then-draw sequence. Measure computes
 * each column's width and each row's height from text size plus padding and the cells' minimums,
 * and stores them in fields. Draw reads those stored sizes and scales them with
 * ExpandProportionally to fill the target rectangle. It then paints backgrounds, dividers, text
 * and a border. Measure must therefore run before Draw, and again after cells change. TableCell
 * carries per-cell text and styling, and TextFormattingInformation wraps a StringFormat, with
 * shared cached instances for common alignments.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    internal class GraphicsTable
    {
        /// <summary>
        /// Jagged array indexed [row][cell]; rows may hold different cell counts, and a cell's
        /// ColumnSpan makes it cover several grid columns.
        /// </summary>
        private TableCell[][] cells;
        private int horizontalPadding;
        private int verticalPadding;
        private bool allowWrap;
        /// <summary>
        /// Set by Measure and read by Draw: the natural width of each grid column and height of
        /// each row in pixels, before they are stretched to the drawing bounds.
        /// </summary>
        private int[] columnWidths;
        private int[] rowHeights;

        /// <summary>
        /// Chooses whether Draw paints row lines, column lines, both, or neither.
        /// </summary>
        private TableDividerType dividers;

        /// <summary>
        /// The constructor starts all three colours at the same value; the properties let each be
        /// changed on its own.
        /// </summary>
        private Color rowDividerColor;
        private Color columnDividerColor;
        private Color borderColor;

        public GraphicsTable(TableCell[][] cells, int horizontalCellPadding, int verticalCellPadding, TableDividerType dividers, Color borderColor)
        {
            this.cells = cells;
            horizontalPadding = horizontalCellPadding;
            verticalPadding = verticalCellPadding;
            this.dividers = dividers;
            rowDividerColor = borderColor;
            columnDividerColor = borderColor;
            this.borderColor = borderColor;
        }

        /// <summary>
        /// Wraps each string in a plain TableCell and uses row dividers with a black border; the
        /// column divider colour matches the border until changed.
        /// </summary>
        public GraphicsTable(string[][] cellText, int horizontalPadding, int verticalPadding)
            : this(ConvertCellTextToCells(cellText), horizontalPadding, verticalPadding, TableDividerType.RowDividers, ColorUtility.Black)
        {
        }

        public bool AllowWrap
        {
            get { return allowWrap; }
            set { allowWrap = value; }
        }

        public TableCell[][] Cells
        {
            get { return cells; }
        }

        public int VerticalPadding
        {
            get { return verticalPadding; }
            set { verticalPadding = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        public Color RowDividerColor
        {
            get { return rowDividerColor; }
            set { rowDividerColor = value; }
        }

        public Color ColumnDividerColor
        {
            get { return columnDividerColor; }
            set { columnDividerColor = value; }
        }

        /// <summary>
        /// Builds one TableCell per string and keeps the same jagged shape, so rows of unequal
        /// length stay unequal.
        /// </summary>
        private static TableCell[][] ConvertCellTextToCells(string[][] cellText)
        {
            TableCell[][] cells = new TableCell[cellText.Length][];

            for (int y = 0; y < cellText.Length; y++)
            {
                cells[y] = new TableCell[cellText[y].Length];

                for (int x = 0; x < cellText[y].Length; x++)
                {
                    cells[y][x] = new TableCell(cellText[y][x]);
                }
            }

            return cells;
        }

        /// <summary>
        /// Counts cells, not spanned columns: a row of two cells where one spans three counts as 2.
        /// </summary>
        private int GetMaximumNumberOfColumns(TableCell[][] cells)
        {
            int maximumNumberOfColumns = 0;

            foreach (TableCell[] row in cells)
            {
                maximumNumberOfColumns = Math.Max(maximumNumberOfColumns, row.Length);
            }

            return maximumNumberOfColumns;
        }

        public Size Measure(Graphics graphics, Font font)
        {
            return Measure(graphics, font, Int32.MaxValue);
        }

        /// <summary>
        /// availableWidth limits the text width used for measuring, after padding on both sides is
        /// subtracted; the two-argument overload passes Int32.MaxValue, so text is measured without
        /// a limit. A table with no rows returns Size.Empty and leaves any sizes stored by an
        /// earlier call in place.
        /// </summary>
        public Size Measure(Graphics graphics, Font font, int availableWidth)
        {
            if (cells.Length == 0)
                return Size.Empty;

            // Fresh arrays on every call, so sizes from an earlier measure never carry into this
            // one.
            columnWidths = new int[GetMaximumNumberOfColumns(cells)];
            rowHeights = new int[cells.Length];

            for (int row = 0; row < cells.Length; row++)
            {
                TableCell[] rowCells = cells[row];

                // colPosition tracks the grid column where the cell starts, and advances by
                // ColumnSpan rather than by one.
                for (int col = 0, colPosition = 0; col < rowCells.Length; col++)
                {
                    TableCell cell = rowCells[col];

                    Font actualFont = cell.Font != null ? cell.Font : font ;

                    bool scheduleForDisposal = false;

                    // A null Bold and a false Bold both keep the base font; only true makes a bold
                    // copy, which this method owns and disposes after measuring.
                    if (cell.Bold != null && cell.Bold.Value)
                    {
                        actualFont = FontSizing.CreateBoldFont(actualFont);

                        scheduleForDisposal = true;
                    }

                    Size size;

                    try
                    {
                        if (AllowWrap)
                        {
                            // Wrapping uses a new format (wrap on, top-left, clipped) that is
                            // disposed here; the non-wrapping path uses the shared cached format,
                            // which must not be disposed.
                            using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, true))
                            {
                                size = IndependentText.MeasureText(graphics, cell.Text, actualFont, availableWidth - horizontalPadding * 2, format);
                            }
                        }
                        else
                        {
                            size = IndependentText.MeasureText(graphics, cell.Text, actualFont, availableWidth - horizontalPadding * 2, TextFormattingInformation.LeftCentreTextFormat);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }


                    if (scheduleForDisposal)
                        actualFont.Dispose();

                    // Example: text 60 wide with padding 4 gives 60 + 8 = 68; a MinWidth of 80
                    // raises it to 80.
                    int actualWidth = Math.Max(size.Width + horizontalPadding * 2, cell.MinWidth);

                    // Spanning cells do not widen columns, because their width is shared across
                    // several; in a single-row table they still set the width of their first
                    // column.
                    if (cell.ColumnSpan == 1 || cells.Length == 1)
                        columnWidths[colPosition] = Math.Max(columnWidths[colPosition], actualWidth);

                    // Row height is the tallest cell's text height plus top and bottom padding,
                    // raised to MinHeight if that is larger, so MinHeight is measured including
                    // the padding.
                    rowHeights[row] = Math.Max(rowHeights[row], size.Height + verticalPadding * 2);
                    rowHeights[row] = Math.Max(rowHeights[row], cell.MinHeight);

                    colPosition += cell.ColumnSpan;
                }
            }

            // The natural table size is the plain sum of column widths and row heights; dividers
            // and border are drawn on cell edges and add no space.
            int totalWidth = 0;

            foreach (int width in columnWidths)
            {
                totalWidth += width;
            }

            int totalHeight = 0;

            foreach (int height in rowHeights)
            {
                totalHeight += height;
            }

            return new Size(totalWidth, totalHeight);
        }

        /// <summary>
        /// Draw relies on the sizes from the last Measure call; calling it before any Measure
        /// leaves those arrays null.
        /// </summary>
        public void Draw(DrawingContext context, Font font, Rectangle bounds)
        {
            if (cells.Length == 0)
                return;

            // Stretches or shrinks the measured sizes so they fill bounds exactly while keeping
            // their proportions.
            int[] horizontalDivisions = ExpandProportionally(columnWidths, bounds.Width);
            int[] verticalDivisions = ExpandProportionally(rowHeights, bounds.Height);

            int currentY = bounds.Y;

            for (int row = 0; row < cells.Length; row++)
            {
                TableCell[] rowCells = cells[row];

                int currentX = bounds.X;

                for (int rowCellNo = 0, colPosition = 0; rowCellNo < rowCells.Length; rowCellNo++)
                {
                    TableCell cell = rowCells[rowCellNo];

                    // Calculate width depending on column span
                    int currentWidth = horizontalDivisions[colPosition];

                    // Adds the widths of the following columns the cell spans, and the bounds
                    // check stops a span running past the last grid column. Example: divisions
                    // [80, 120, 100] and a cell at column 1 with span 2 give 120 + 100 = 220.
                    for (int k = colPosition + 1; k < colPosition + cell.ColumnSpan; k++)
                    {
                        if (k < horizontalDivisions.Length)
                            currentWidth += horizontalDivisions[k];
                    }

                    Rectangle cellBounds = new Rectangle(currentX, currentY, currentWidth, verticalDivisions[row]);

                    // The background fills the full cell, padding included, before dividers and
                    // text, so those paint over it.
                    if (cell.BackColor != Color.Transparent)
                        context.DrawRectangle(cellBounds, new PelroZoSolidBrush(cell.BackColor), null);

                    // The column line sits on each cell's right edge, so the rightmost one lands
                    // on the table's right edge.
                    if (dividers == TableDividerType.ColumnDividers || dividers == TableDividerType.BothDividers)
                    {
                        PelroZoPen columnDividerPen = new PelroZoPen(ColumnDividerColor);
                        context.DrawLine(columnDividerPen, new PointF(currentX + currentWidth, cellBounds.Y), new PointF(currentX + currentWidth, cellBounds.Bottom));
                    }

                    Font actualFont = cell.Font != null ? cell.Font : font;

                    bool scheduleForDisposal = false;

                    if (cell.Bold != null && cell.Bold.Value)
                    {
                        actualFont = FontSizing.CreateBoldFont(actualFont);
                        scheduleForDisposal = true;
                    }

                    // Custom drawing gets the unpadded bounds and the padding values so it can
                    // place its own content.
                    if (cell.CustomDraw != null)
                        cell.CustomDraw(cell, context, cellBounds, actualFont, horizontalPadding, verticalPadding);

                    // Shrinks the rectangle by the padding on every side, so text is laid out only
                    // in the inner area.
                    cellBounds.Inflate(-horizontalPadding, -verticalPadding);

                    // Default text is drawn when no custom drawer is set, or when one is set and
                    // CustomDrawDefaults is still true. The text then paints over whatever the
                    // custom drawer produced.
                    if (cell.CustomDraw == null || cell.CustomDrawDefaults)
                    {
                        context.DrawText(cell.Text, actualFont, cellBounds, cell.HorizontalAlignment, TextVAlign.Middle, AllowWrap, rowCells[rowCellNo].ForeColor, ColorUtility.Transparent);
                    }

                    if (scheduleForDisposal)
                        actualFont.Dispose();

                    // Advances by the summed spanned width, so later cells stay aligned with the
                    // grid.
                    currentX += currentWidth;
                    colPosition += cell.ColumnSpan;
                }

     

                currentY += verticalDivisions[row];

                // A row line is drawn under every row, the last one included, across the full
                // table width.
                if (dividers == TableDividerType.RowDividers || dividers == TableDividerType.BothDividers)
                {
                    PelroZoPen rowDividerPen = new PelroZoPen(rowDividerColor);
                    context.DrawLine(rowDividerPen, new PointF(bounds.X, currentY), new PointF(bounds.Right, currentY));
                }
            }

            // The border is drawn last so it sits over cell backgrounds and dividers at the edges.
            if (BorderColor != Color.Transparent)
           {
                PelroZoPen borderPen = new PelroZoPen(BorderColor);
                context.DrawRectangle(bounds, null, borderPen);
            }
        }

        // Make expanded array occupying 'totalValue' using the proportions
        // of 'inputValues'.
        public static int[] ExpandProportionally(int[] inputValues, int totalValue)
        {
            int inputSum = 0;

            foreach (int value in inputValues)
                inputSum += value;

            // When the sizes already fit, the same array is returned rather than a copy, so
            // changing the result also changes the source.
            if (inputSum == totalValue)
                return inputValues;

            // Negative when shrinking; the same loop then removes space in proportion.
            int remainingSpace = totalValue - inputSum;

            int[] returnValue = new int[inputValues.Length];

            // Each entry's share is taken from what is left, against the sum of the entries not
            // yet handled, so the last positive entry receives all that remains and rounding never
            // leaves the total off. Example: [100, 50, 50] expanded to 300 leaves 100 to add. The
            // first entry gets 50 (150), the second gets 25 of the remaining 50 (75), and the last
            // gets the final 25 (75), summing to 300.
            for (int i = 0 ; i < inputValues.Length ; i++)
            {
                // Zero entries stay zero and take no space; if every entry is zero the result is
                // all zeros whatever the total.
                if (inputValues[i] > 0)
                {
                    double percentage = (double)inputValues[i] / (double)inputSum;
                    int additionalValue = (int)Math.Round((double)remainingSpace * percentage);

                    returnValue[i] = inputValues[i] + additionalValue;

                    inputSum -= inputValues[i];
                    remainingSpace -= additionalValue;
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Holds a row's cells together with a minimum height and a background colour, which default to
    /// zero and transparent.
    /// </summary>
    internal class TableRow
    {
        public TableCell[] Cells;

        public int MinHeight;

        public Color BackColor = ColorUtility.Transparent;

        public TableRow(TableCell[] cells)
        {
            Cells = cells;
        }
    }

    internal class TableCell
    {
        private string text;

        private Color foreColor = ColorUtility.Black;
        private Color backColor = ColorUtility.Transparent;

        /// <summary>
        /// Null and false behave the same in measuring and drawing; only true switches to a bold
        /// font.
        /// </summary>
        private bool? bold = null;

        /// <summary>
        /// Number of grid columns the cell covers; 1 means a normal cell.
        /// </summary>
        private int columnSpan = 1;
      
        private int minWidth;
        private int minHeight;

        public int ExtraWidth;

        /// <summary>
        /// True by default, so setting CustomDraw still leaves the default text drawn unless this
        /// is cleared.
        /// </summary>
        private bool customDrawDefaults = true;

        private TableCellCustomDrawDelegate customDraw;

        private object tag;

        private TextHAlign horizontalAlignment;

        /// <summary>
        /// When null, the table uses the font passed to Measure or Draw.
        /// </summary>
        private Font font;

        public float FontSizeMultiplier = 1.0f;

        public TableCell(string text)
        {
            this.text = text;
        }

        public TableCell(string text, bool? bold)
            : this(text)
        {
            this.bold = bold;
        }

        public TextHAlign HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set { horizontalAlignment = value; }
        }

        public bool CustomDrawDefaults
        {
            get { return customDrawDefaults; }
            set { customDrawDefaults = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public TableCellCustomDrawDelegate CustomDraw
        {
            get { return customDraw; }
            set { customDraw = value; }
        }

        public int MinHeight
        {
            get { return minHeight; }
            set { minHeight = value; }
        }

        public int MinWidth
        {
            get { return minWidth; }
            set { minWidth = value; }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        public bool? Bold
        {
            get { return bold; }
            set { bold = value; }
        }

        public int ColumnSpan
        {
            get { return columnSpan; }
            set { columnSpan = value; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Only adds Bold: a Bold of false does not strip bold from the default, so Bold | Italic
        /// with Bold false stays Bold | Italic.
        /// </summary>
        public FontStyle GetFontStyle(FontStyle defaultFontStyle)
        {
            if (Bold != null)
            {
                if (Bold.Value == true)
                {
                    defaultFontStyle |= FontStyle.Bold;
                }
            }

            return defaultFontStyle;
        }
    }

    /// <summary>
    /// Owns a StringFormat and disposes it; the three static properties hand out shared, lazily
    /// built instances that callers must not dispose.
    /// </summary>
    internal class TextFormattingInformation : IDisposable
    {
        private static TextFormattingInformation leftCentreTextFormat;
        private static TextFormattingInformation centreCentreTextFormat;
        private static TextFormattingInformation rightCentreTextFormat;

        public StringFormat StringFormat;

        #region IDisposable Members

        public void Dispose()
        {
            StringFormat.Dispose();
        }

        #endregion

        public static TextFormattingInformation CreateFormattingInformation(
            bool rtl,
            bool allowWrap,
            StringAlignment horizontalAlignment,
            StringAlignment verticalAlignment,
            bool clipText)
        {
            TextFormattingInformation info = new TextFormattingInformation();

            StringFormat nativeFormat = new StringFormat();

            // NoWrap replaces the default flags; with wrapping allowed the flags keep their
            // default, and NoClip may still be added.
            if (!allowWrap)
                nativeFormat.FormatFlags = StringFormatFlags.NoWrap;

            nativeFormat.LineAlignment = verticalAlignment;
            nativeFormat.Alignment = horizontalAlignment;

            if (!clipText)
                nativeFormat.FormatFlags |= StringFormatFlags.NoClip;

            info.StringFormat = nativeFormat;

            return info;
        }

        /// <summary>
        /// Built on first use and then reused: no wrap, clipped and vertically centred; the three
        /// cached formats differ only in horizontal alignment.
        /// </summary>
        public static TextFormattingInformation LeftCentreTextFormat
        {
            get
            {
                if (leftCentreTextFormat == null)
                    leftCentreTextFormat = CreateFormattingInformation(false, false, StringAlignment.Near, StringAlignment.Center, true);

                return leftCentreTextFormat;
            }
        }

        public static TextFormattingInformation CentreCentreTextFormat
        {
            get
            {
                if (centreCentreTextFormat == null)
                    centreCentreTextFormat = CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true);

                return centreCentreTextFormat;
            }
        }

        public static TextFormattingInformation RightCentreTextFormat
        {
            get
            {
                if (rightCentreTextFormat == null)
                    rightCentreTextFormat = CreateFormattingInformation(false, false, StringAlignment.Far, StringAlignment.Center, true);

                return rightCentreTextFormat;
            }
        }
    }
}
