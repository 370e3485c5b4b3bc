namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Describes the different types of table dividers that are supported.
    /// </summary>
    internal enum TableDividerType
    {
        /// <summary>
        /// Draws separators between all the rows of the table that have a row divider setting.
        /// </summary>
        RowDividers,
        /// <summary>
        /// Draws separators between all the columns of the table that have a column divider setting.
        /// </summary>
        ColumnDividers,
        /// <summary>
        /// Draws separators between all the rows of the table that have a row divider setting, and between
        /// all the columns of the table that have a column divider setting.
        /// </summary>
        BothDividers,
        /// <summary>
        /// No dividers are drawn.
        /// </summary>
        None
    }
}
