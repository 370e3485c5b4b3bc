using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// A finger-scrolled list of owner-drawn rows. Each SimpleListItem measures its own height
    /// for the list's width and draws itself into its row; the list stacks the rows, scrolls them
    /// by dragging, passes taps to the row under them and, if SupportsSelection is set, selects
    /// the tapped row.
    /// </summary>
    internal class SimpleList : DoubleBufferedControl
    {
        private List<SimpleListItem> items = new List<SimpleListItem>();
        private int selectedIndex = -1;
        private bool supportsSelection;
        private bool border = true;

        // Rows are measured for one width; a change of width or of an item's content measures
        // them again before the next layout is used.
        private bool measureValid;
        private int measuredWidth;
        private int contentHeight;

        // How far the rows are scrolled up, in pixels, and where a drag started from.
        private int scrollOffset;
        private int panStartOffset;

        public event EventHandler SelectedIndexChanged;

        public SimpleList()
        {
            BackColor = SystemColors.Window;
            EnableGestures = true;
            MoveGestureType = MoveGestureType.Pan;
        }

        #region Items

        /// <summary>
        /// Replaces the rows. The selection is cleared, and the scroll position is kept as far as
        /// the new rows reach.
        /// </summary>
        public void SetItems(List<SimpleListItem> newItems)
        {
            SelectedIndex = -1;
            foreach (SimpleListItem item in items)
                item.parent = null;

            items = new List<SimpleListItem>(newItems);
            for (int i = 0; i < items.Count; i++)
            {
                items[i].parent = this;
                items[i].index = i;
            }

            InvalidateMeasure();
        }

        public IList<SimpleListItem> Items
        {
            get { return new ReadOnlyCollection<SimpleListItem>(items); }
        }

        #endregion

        #region Selection

        /// <summary>
        /// When false, the default, taps go to the rows only and no row is ever highlighted.
        /// </summary>
        public bool SupportsSelection
        {
            get { return supportsSelection; }
            set { supportsSelection = value; }
        }

        /// <summary>
        /// The position of the selected row, -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= items.Count)
                    throw new ArgumentOutOfRangeException("value");

                if (value != selectedIndex)
                {
                    int oldIndex = selectedIndex;
                    selectedIndex = value;
                    if (oldIndex != -1)
                        Invalidate(BoundsFromItem(items[oldIndex]));
                    if (selectedIndex != -1)
                    {
                        EnsureVisible(items[selectedIndex]);
                        Invalidate(BoundsFromItem(items[selectedIndex]));
                    }
                    OnSelectedIndexChanged(EventArgs.Empty);
                }
            }
        }

        public SimpleListItem SelectedItem
        {
            get { return selectedIndex == -1 ? null : items[selectedIndex]; }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }

        #endregion

        #region Layout

        /// <summary>
        /// Space left and right of each row's content; selection and header backgrounds widen
        /// themselves by it to reach the edges.
        /// </summary>
        public int HorizontalPadding
        {
            get { return ScaledRendering.ScaleInt(4); }
        }

        /// <summary>
        /// Whether a one-pixel frame is drawn round the list.
        /// </summary>
        public bool Border
        {
            get { return border; }
            set
            {
                if (value != border)
                {
                    border = value;
                    InvalidateMeasure();
                }
            }
        }

        private Rectangle RowArea
        {
            get
            {
                Rectangle area = ClientRectangle;
                if (border)
                    area.Inflate(-1, -1);
                return area;
            }
        }

        /// <summary>
        /// Makes the list measure every row again before it next draws or lays out, for rows
        /// whose content changed size.
        /// </summary>
        public void InvalidateMeasure()
        {
            measureValid = false;
            Invalidate();
        }

        private void EnsureMeasured()
        {
            Rectangle area = RowArea;
            if (measureValid && measuredWidth == area.Width)
                return;

            using (Graphics graphics = CreateGraphics())
            {
                Measure(graphics, area);
            }
        }

        private void Measure(Graphics graphics, Rectangle area)
        {
            int availableWidth = Math.Max(area.Width - HorizontalPadding * 2, 0);
            int y = 0;
            foreach (SimpleListItem item in items)
            {
                item.desiredHeight = item.Measure(graphics, availableWidth).Height;
                // Bounds are kept in list coordinates, unscrolled.
                item.Bounds = new Rectangle(HorizontalPadding, y, availableWidth, item.desiredHeight);
                y += item.desiredHeight;
            }

            contentHeight = y;
            measuredWidth = area.Width;
            measureValid = true;
            ScrollOffset = scrollOffset;
        }

        private int ScrollOffset
        {
            get { return scrollOffset; }
            set
            {
                int maximum = Math.Max(contentHeight - RowArea.Height, 0);
                value = Math.Max(0, Math.Min(value, maximum));
                if (value != scrollOffset)
                {
                    scrollOffset = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The row of an item, from edge to edge of the list, in client coordinates as it is
        /// scrolled now.
        /// </summary>
        public Rectangle BoundsFromItem(SimpleListItem item)
        {
            EnsureMeasured();
            Rectangle area = RowArea;
            return new Rectangle(area.X, area.Y + item.Bounds.Y - scrollOffset, area.Width, item.Bounds.Height);
        }

        /// <summary>
        /// Scrolls as little as needed for the item's whole row to be on screen, or its top if
        /// the row is taller than the list.
        /// </summary>
        public void EnsureVisible(SimpleListItem item)
        {
            EnsureMeasured();
            int top = item.Bounds.Y;
            int bottom = item.Bounds.Bottom;
            int height = RowArea.Height;

            if (top < scrollOffset || bottom - top > height)
                ScrollOffset = top;
            else if (bottom > scrollOffset + height)
                ScrollOffset = bottom - height;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A new width changes the wrapped heights; EnsureMeasured sees it on the next use.
            if (measureValid)
                ScrollOffset = scrollOffset;
        }

        private SimpleListItem ItemAt(PointF point)
        {
            EnsureMeasured();
            Rectangle area = RowArea;
            if (!area.Contains(Point.Round(point)))
                return null;

            int y = (int)point.Y - area.Y + scrollOffset;
            foreach (SimpleListItem item in items)
            {
                if (y >= item.Bounds.Y && y < item.Bounds.Bottom)
                    return item;
            }
            return null;
        }

        #endregion

        #region Touch

        public override void TouchTap(PointF point)
        {
            SimpleListItem item = ItemAt(point);
            if (item == null)
                return;

            // The row gets the tap first; a row that uses it, such as a check box, is not
            // selected by it.
            if (item.ProcessMouseDown(Point.Round(point)))
                return;

            if (supportsSelection && item.IsEnabled)
                SelectedIndex = item.index;
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            panStartOffset = scrollOffset;
        }

        public override void TouchPanMoved(PointF currentPoint, PointF delta, int numberOfTouches)
        {
            // delta is the movement since the drag started; the rows follow the finger.
            ScrollOffset = panStartOffset - (int)delta.Y;
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            ScrollOffset = panStartOffset - (int)delta.Y;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The device's direction pad moves the selection one enabled row at a time.
            if (!supportsSelection || items.Count == 0)
                return;
            int step = e.KeyCode == Keys.Down ? 1 : e.KeyCode == Keys.Up ? -1 : 0;
            if (step == 0)
                return;
            for (int i = selectedIndex + step; i >= 0 && i < items.Count; i += step)
            {
                if (items[i].IsEnabled)
                {
                    SelectedIndex = i;
                    e.Handled = true;
                    break;
                }
            }
        }

        #endregion

        #region Drawing

        protected override void Paint(DrawingContext context)
        {
            Graphics graphics = context.Graphics;
            Rectangle area = RowArea;
            if (!measureValid || measuredWidth != area.Width)
                Measure(graphics, area);

            using (Brush background = new SolidBrush(BackColor))
                graphics.FillRectangle(background, ClientRectangle);

            Region oldClip = graphics.Clip;
            graphics.SetClip(area, System.Drawing.Drawing2D.CombineMode.Intersect);
            foreach (SimpleListItem item in items)
            {
                Rectangle row = new Rectangle(area.X, area.Y + item.Bounds.Y - scrollOffset, area.Width, item.Bounds.Height);
                if (row.Bottom <= area.Y)
                    continue;
                if (row.Y >= area.Bottom)
                    break;

                // Rows draw into their content area; backgrounds widen themselves by the padding.
                Rectangle content = new Rectangle(area.X + item.Bounds.X, row.Y, item.Bounds.Width, row.Height);
                item.DrawBackground(graphics, content);
                item.Draw(context, content);
            }
            graphics.Clip = oldClip;

            // When the rows don't fit, a thumb in the right-hand padding shows which part of them
            // is on screen.
            if (contentHeight > area.Height && area.Height > 0)
            {
                int thumbHeight = Math.Max(area.Height * area.Height / contentHeight, HorizontalPadding * 2);
                int thumbY = area.Y + (int)((long)(area.Height - thumbHeight) * scrollOffset / (contentHeight - area.Height));
                PelroZoUIDrawing.DrawScrollBarThumb(graphics,
                    new Rectangle(area.Right - HorizontalPadding, thumbY, HorizontalPadding, thumbHeight));
            }

            if (border)
            {
                using (Pen pen = new Pen(SystemColors.WindowFrame))
                    graphics.DrawRectangle(pen, 0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
            }
        }

        #endregion
    }
}
