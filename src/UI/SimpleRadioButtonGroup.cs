/*
 * Lays out a vertical stack of SimpleRadioOption rows and keeps at most one checked. Measure gives
 * every option the same row height, taken from a sample string's height scaled up and raised to
 * the minimum button height, and stores it in each option's desiredSize. Draw stacks the rows from
 * the top using those heights, draws a circle and label in each, and stores each option's bounds
 * and hit area. ProcessMouseDown selects the option whose hit area holds the point, and
 * SelectedOption updates every option's IsChecked and redraws. Measure must precede Draw, and Draw
 * must precede hit testing, since each reads what the step before wrote onto the options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleRadioButtonGroup : SimpleListControl
    {
        /// <summary>
        /// The same list passed to the constructor and returned by Options, so changes made to it
        /// elsewhere affect what is measured, drawn and accepted by SelectedOption.
        /// </summary>
        private List<SimpleRadioOption> options;
        /// <summary>
        /// Null until an option is selected or when the selection is cleared.
        /// </summary>
        private SimpleRadioOption selectedOption;

        public SimpleRadioButtonGroup(List<SimpleRadioOption> options)
        {
            this.options = options;
        }

        public List<SimpleRadioOption> Options
        {
            get
            {
                return options;
            }
        }

        protected internal override bool ProcessMouseDown(Point point)
        {
            // The first option in list order whose hit area contains the point wins; before any
            // Draw every hit area is empty, so none matches.
            foreach (SimpleRadioOption option in this.options)
            {
                if (option.hitTestBounds.Contains(point))
                {
                    // Clicking the already selected option still plays the sound and returns true,
                    // though the setter then changes nothing.
                    this.SelectedOption = option;
                    SkdButtonBase.PlayActivationSound();

                    return true;
                }
            }

            return base.ProcessMouseDown(point);
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            using (Font optionsFont = CreateLargeFont())
            {
                // This inset matches the two scaled units per side that Measure adds to the total
                // height.
                bounds.Inflate(0, -ScaledRendering.ScaleInt(2));
                // Each option is stacked in turn from the top of the inset bounds.
                int y = bounds.Y;

                foreach (SimpleRadioOption option in options)
                {
                    // Each row takes the full width and the height Measure stored in desiredSize.
                    option.bounds = new Rectangle(bounds.X, y,
                        bounds.Width, option.desiredSize.Height);
                    DrawOption(context.Graphics, option, optionsFont);
                    y += option.desiredSize.Height;
                }
            }
        }

        private void DrawOption(Graphics graphics, SimpleRadioOption option,
            Font font)
        {
            Rectangle bounds = option.bounds;
            // A further inset inside the row; the circle's diameter is the height that remains.
            bounds.Inflate(0, -ScaledRendering.ScaleInt(2));
            int radioSize = bounds.Height;
            Rectangle box = new Rectangle(bounds.X,
                bounds.Y + bounds.Height / 2 - radioSize / 2, radioSize, radioSize);
            this.DrawRadioButton(graphics, box, option.IsChecked);

            bounds.X += radioSize + ScaledRendering.ScaleInt(4);
            bounds.Width -= radioSize + ScaledRendering.ScaleInt(4);

            Size textSize = IndependentText.MeasureText(graphics, option.Text,
                font, bounds.Width, TextFormattingInformation.LeftCentreTextFormat);
            Rectangle textRectangle = new Rectangle(bounds.X,
                bounds.Y + bounds.Height / 2 - textSize.Height / 2, textSize.Width, textSize.Height);
            DrawForegroundText(graphics, option.Text, font, textRectangle,
                TextFormattingInformation.LeftCentreTextFormat);

            bounds.X += textSize.Width + ScaledRendering.ScaleInt(2);
            bounds.Width -= textSize.Width + ScaledRendering.ScaleInt(2);

            // The hit area runs from the circle's left edge to the label's right edge over the
            // inset row height.
            option.hitTestBounds = new Rectangle(box.X, bounds.Y,
                textRectangle.Right - box.X, bounds.Height);
        }

        private void DrawRadioButton(Graphics graphics, Rectangle bounds,
            bool isChecked)
        {
            // The border is 5% of the shorter side, so a 30-pixel circle gets a 1.5-pixel pen.
            float borderSize = Math.Min(bounds.Width, bounds.Height) * 0.05f;

            using (Pen pen = new Pen(Color.CornflowerBlue, borderSize))
                graphics.DrawEllipse(pen, bounds);
            // With a 1.5 border the inset is Math.Round(4.5), which rounds to even and gives 4
            // pixels a side.
            bounds.Inflate(-(int)Math.Round(borderSize * 3),
                -(int)Math.Round(borderSize * 3));

            if (isChecked)
            {
                // The darker green disc is drawn first; the lighter one goes inside it, inset by
                // Math.Round(2 × border), 3 pixels for a 1.5 border, leaving a dark ring.
                using (Brush brush = new SolidBrush(Color.FromArgb(41, 170, 24)))
                    graphics.FillEllipse(brush, bounds);
                bounds.Inflate(-(int)Math.Round((borderSize * 2)),
                    -(int)Math.Round((borderSize * 2)));
                using (Brush brush = new SolidBrush(Color.FromArgb(140, 207, 115)))
                    graphics.FillEllipse(brush, bounds);
            }
        }

        public override Size Measure(Graphics graphics, int availableWidth)
        {
            int height;

            using (Font optionsFont = CreateLargeFont())
            {
                height = 0;
                foreach (SimpleRadioOption option in options)
                {
                    Font font = optionsFont;
                    // Every option measures the same sample string rather than its own text, so
                    // all rows share one height.
                    Size actualSize = IndependentText.MeasureText(graphics, "AaBbCcWw",
                        font, TextFormattingInformation.LeftCentreTextFormat);
                    // A 20-pixel sample becomes 24, then 28 when ScaleInt(2) is 2, then is raised
                    // to MinimumButtonSize.Height if that is larger.
                    actualSize.Height = (int)(actualSize.Height * 1.2);
                    actualSize.Height += ScaledRendering.ScaleInt(2) * 2;
                    actualSize.Height = Math.Max(actualSize.Height,
                        SkdColorButton.MinimumButtonSize.Height);
                    option.desiredSize = actualSize;

                    height += option.desiredSize.Height;
                }

                // Two scaled units above and below the stack, matching Draw's inset.
                height += ScaledRendering.ScaleInt(2) * 2;
            }

            return new Size(0, height);
        }

        public SimpleRadioOption SelectedOption
        {
            get
            {
                return selectedOption;
            }

            set
            {
                // Null is accepted and clears the selection; an option not in the list throws
                // InvalidOperationException.
                if (value != null && !options.Contains(value))
                    throw new InvalidOperationException();

                if (value != selectedOption)
                {
                    selectedOption = value;
                    // Every option is updated, so only the selected one, or none when clearing,
                    // ends up checked.
                    foreach (SimpleRadioOption option in options)
                        option.IsChecked = (option == selectedOption);
                    this.Redraw();
                }
            }
        }
    }
}
