using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Base for list rows that hold an input control, such as a check box or a group of radio
    /// buttons, drawn in the list's own style.
    /// </summary>
    internal class SimpleListControl : SimpleListItem
    {
        /// <summary>
        /// One line of large text, padded by 20% plus 2 scaled units above and below, and never
        /// less than a button's minimum height so the control can be hit with a finger.
        /// </summary>
        public override Size Measure(Graphics graphics, int availableWidth)
        {
            using (Font font = CreateLargeFont())
            {
                Size size = IndependentText.MeasureText(graphics, "AaBbCcWw", font,
                    TextFormattingInformation.LeftCentreTextFormat);
                int height = (int)(size.Height * 1.2);
                height += ScaledRendering.ScaleInt(2) * 2;
                height = Math.Max(height, SkdColorButton.MinimumButtonSize.Height);
                return new Size(0, height);
            }
        }

        /// <summary>
        /// Draws the square frame of a control on a white ground, blue when enabled and grey when
        /// not, and returns the width of its line: 5% of the shorter side, e.g. 2 pixels for a
        /// 40-pixel box.
        /// </summary>
        public static float DrawControlBorder(Graphics graphics, Rectangle bounds, bool enabled)
        {
            float borderSize = Math.Max(Math.Min(bounds.Width, bounds.Height) * 0.05f, 1f);

            using (Brush brush = new SolidBrush(Color.White))
                graphics.FillRectangle(brush, bounds);
            using (Pen pen = new Pen(enabled ? Color.CornflowerBlue : Color.Gray, borderSize))
            {
                // The pen is centred on the line, so the frame is inset by half its width to stay
                // inside the bounds.
                float inset = borderSize / 2;
                graphics.DrawRectangle(pen, bounds.X + inset, bounds.Y + inset,
                    bounds.Width - borderSize, bounds.Height - borderSize);
            }

            return borderSize;
        }
    }
}
