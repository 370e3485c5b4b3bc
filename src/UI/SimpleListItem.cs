/*
 * Base class for one row of a SimpleList. The list sets parent and index, which lets the row tell
 * whether it is selected and ask the list to repaint or remeasure it. Subclasses override Measure
 * and Draw, and use the font factories and DrawForegroundText so their text follows the selected
 * and enabled state.
 */
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleListItem
    {
        internal SimpleList parent;
        internal int desiredHeight;
        internal int index;
        Rectangle bounds;

        public bool IsSelected
        {
            get { return parent != null && parent.SelectedIndex == index; }
        }

        /// <summary>
        /// The default reports an empty size, so a row that needs height overrides this.
        /// </summary>
        public virtual Size Measure(Graphics graphics, int availableWidth)
        {
            return Size.Empty;
        }

        protected void DrawForegroundText(Graphics graphics, string text, Font font, Rectangle bounds, 
            TextFormattingInformation textFormat)
        {
            DrawForegroundText(graphics, text, font, bounds, textFormat, Color.Black);
        }

        protected void DrawForegroundText(Graphics graphics, string text, Font font, Rectangle bounds,
            TextFormattingInformation textFormat, Color color)
        {
            PelroZoUIDrawing.DrawListItemText(graphics, text, font, bounds, textFormat, color,
                IsSelected, IsEnabled);
        }

        bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    // Only a real change triggers a repaint of this row's area.
                    Redraw();
                }
            }
        }

        public virtual void DrawBackground(Graphics graphics, Rectangle bounds)
        {
            if (parent != null && parent.SelectedIndex == index)
            {
                // Widening by the list's horizontal padding makes the selection highlight extend
                // across the padding on both sides instead of stopping at the text area.
                bounds.Inflate(parent.HorizontalPadding, 0);
                PelroZoUIDrawing.DrawListItemSelectionRectangle(graphics, bounds);
            }
        }
        public virtual void Draw(DrawingContext context, Rectangle bounds)
        {
        }

        /// <summary>
        /// Each call returns a new Font, and the caller disposes it, as FrequencyItem does with
        /// using blocks.
        /// </summary>
        protected Font CreateNormalFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Regular);
        }

        protected Font CreateLargeFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Regular);
        }

        protected Font CreateExtraLargeFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraLarge, FontStyle.Regular);
        }

        public Rectangle Bounds
        {
            get { return bounds; }
            internal set { bounds = value; }
        }

        protected internal virtual bool ProcessMouseDown(Point point)
        {
            return false;
        }

        /// <summary>
        /// Both helpers do nothing while the row has no parent list.
        /// </summary>
        protected void Redraw()
        {
            if (parent != null)
            {
                parent.Invalidate(parent.BoundsFromItem(this));
            }
        }

        protected void MeasureNeeded()
        {
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
        }
    }
}
