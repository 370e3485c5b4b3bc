/*
 * Draws a checkbox row: a square box as tall as the row, less a small vertical inset, at the left,
 * then the label vertically centred after a small gap. Draw records a hit area covering box and
 * label, and ProcessMouseDown toggles IsChecked on clicks inside it and plays the shared click
 * sound; before the first Draw the hit area is empty, so every click passes to the base class.
 * Changing IsChecked redraws the control. The tick image comes from an embedded resource, loaded
 * once for all instances.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleCheckBox : SimpleListControl
    {
        /// <summary>
        /// Loaded by the static constructor; it stays null if loading throws, because the catch
        /// discards every exception.
        /// </summary>
        private static Bitmap tickImage;
        private string text;
        private bool isChecked;
        private Rectangle hitTestBounds;

        static SimpleCheckBox()
        {
            try
            {
                // Reads the resource stream from the assembly that contains StartButton.
                tickImage = new Bitmap(typeof(StartButton).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.tick.bmp"));
            }
            catch
            {
            }
        }

        public SimpleCheckBox(string text)
        {
            this.text = text;
        }

        public SimpleCheckBox(string text, bool isChecked)
            : this(text)
        {
            this.isChecked = isChecked;
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                // Setting the current value again does nothing and causes no redraw.
                if (value != this.isChecked)
                {
                    this.isChecked = value;
                    this.Redraw();
                }
            }
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            Graphics graphics = context.Graphics;
            using (Font font = CreateLargeFont())
            {
                // Shrink top and bottom by two scaled units; the remaining height becomes the side
                // of the box.
                bounds.Inflate(0, -ScaledRendering.ScaleInt(2));
                int checkBoxSize = bounds.Height;
                // The box is square and as tall as the inset bounds, so its top lands on the inset
                // top: a height of 30 gives Y + 15 - 15.
                Rectangle box = new Rectangle(bounds.X,
                    bounds.Y + bounds.Height / 2 - checkBoxSize / 2, checkBoxSize, checkBoxSize);
                this.DrawCheckBox(graphics, box, this.IsChecked);

                // Move past the box and a gap of four scaled units.
                bounds.X += checkBoxSize + ScaledRendering.ScaleInt(4);
                bounds.Width -= checkBoxSize + ScaledRendering.ScaleInt(4);

                // Measured at the width that remains, so long labels wrap; the rectangle is the
                // measured size, centred vertically.
                Size textSize = IndependentText.MeasureText(graphics, text, font,
                    bounds.Width, TextFormattingInformation.LeftCentreTextFormat);
                Rectangle textRectangle = new Rectangle(bounds.X,
                    bounds.Y + bounds.Height / 2 - textSize.Height / 2, textSize.Width, textSize.Height);
                DrawForegroundText(graphics, text, font, textRectangle,
                    TextFormattingInformation.LeftCentreTextFormat);

                bounds.X += textSize.Width + ScaledRendering.ScaleInt(2);
                bounds.Width -= textSize.Width + ScaledRendering.ScaleInt(2);

                // The hit area runs from the box's left edge to the label's right edge over the
                // full inset height, so the gap between them counts but space right of the label
                // does not.
                this.hitTestBounds = new Rectangle(box.X, bounds.Y,
                    textRectangle.Right - box.X, bounds.Height);
            }
        }

        protected internal override bool ProcessMouseDown(Point point)
        {
            if (hitTestBounds.Contains(point))
            {
                SkdButtonBase.PlayActivationSound();
                this.IsChecked = !this.IsChecked;
                return true;
            }

            return base.ProcessMouseDown(point);
        }

        private void DrawCheckBox(Graphics graphics, Rectangle bounds,
            bool isChecked)
        {
            // The shared helper draws the border and returns its thickness; shrinking by twice
            // that on each side keeps the tick clear of the border.
            float borderSize = SimpleListControl.DrawControlBorder(graphics, bounds, this.IsEnabled);
            bounds.Inflate(-(int)Math.Round(borderSize * 2),
                -(int)Math.Round((borderSize * 2)));

            if (isChecked)
            {
                // The whole bitmap is scaled into the inner rectangle.
                graphics.DrawImage(tickImage, bounds,
                    new Rectangle(0, 0, tickImage.Width, tickImage.Height),
                    GraphicsUnit.Pixel);
            }
        }
    }
}
