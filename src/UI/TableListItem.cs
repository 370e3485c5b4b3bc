/*
 * Shows a GraphicsTable as a list row, shrinking its font until the table fits. Measure starts at
 * the preferred size and steps down one named size at a time until the measured width fits or
 * ExtraSmall is reached, and remembers the size it stopped at; Draw creates a regular font at that
 * size. Measure must run before Draw.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class TableListItem : SimpleListItem
    {
        private GraphicsTable table;
        private FontSizing.NormalFontType preferredFontSize;
        /// <summary>
        /// Size chosen by the latest Measure; before any Measure it holds the enum's default value.
        /// </summary>
        private FontSizing.NormalFontType actualFontSize;

        public TableListItem(GraphicsTable table, FontSizing.NormalFontType fontSize)
        {
            this.table = table;
            this.preferredFontSize = fontSize;
        }

        public override Size Measure(Graphics graphics, int availableWidth)
        {
            actualFontSize = preferredFontSize;

            // Each pass either returns or moves one size down, so the loop ends; with Large
            // preferred, 400 pixels available, a 420-wide table at Large and 380 at Medium,
            // Measure returns at Medium.
            while (true)
            {
                Size size;
                using (Font font = FontSizing.CreateReadingFont(actualFontSize, FontStyle.Regular))
                {
                    size = table.Measure(graphics, font, availableWidth);
                }

                // OK, happy with this size
                if (size.Width <= availableWidth)
                {
                    return size;
                }

                // Try next size
                if (actualFontSize == FontSizing.NormalFontType.ExtraSmall)
                {
                    // Returned even though it is wider than the available width.
                    return size; // give up, here's the best we can do.
                }
                else
                {
                    actualFontSize = ReduceFontSize(actualFontSize);
                }
            }
        }

        private FontSizing.NormalFontType ReduceFontSize(
            FontSizing.NormalFontType fontSize)
        {
            switch (fontSize)
            {
                case FontSizing.NormalFontType.ExtraHuge:
                    return FontSizing.NormalFontType.Huge;
                case FontSizing.NormalFontType.Huge:
                    return FontSizing.NormalFontType.ExtraLarge;
                case FontSizing.NormalFontType.ExtraLarge:
                    return FontSizing.NormalFontType.Large;
                case FontSizing.NormalFontType.Large:
                    return FontSizing.NormalFontType.Medium;
                case FontSizing.NormalFontType.Medium:
                    return FontSizing.NormalFontType.Small;
                case FontSizing.NormalFontType.Small:
                    return FontSizing.NormalFontType.ExtraSmall;
                // Any size not listed here throws NotSupportedException, so a preferred size
                // outside these cases fails if its table does not fit at it.
                default:
                    throw new NotSupportedException();
            }
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            using (Font font =
                FontSizing.CreateReadingFont(actualFontSize, FontStyle.Regular))
            {
                table.Draw(context, font, bounds);
            }
        }
    }
}
