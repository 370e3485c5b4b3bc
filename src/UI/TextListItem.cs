/*
 * Shows wrapped plain text as a list row, at the medium reading size in the window text colour
 * unless the second constructor supplies a size and colour. Measure wraps the text to the full
 * available width and stores its height and the padding; Draw insets by that padding and draws the
 * text aligned to the top left.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class TextListItem : SimpleListItem
    {
        private string text;
        private int textHeight;
        /// <summary>
        /// Set only by Measure; before then it is zero and Draw applies no inset.
        /// </summary>
        private int padding;
        private float fontSize = FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Medium);
        private Color foreColor = SystemColors.WindowText;

        public TextListItem(string text)
        {
            this.text = text;
        }

        public TextListItem(string text, float fontSize, Color foreColor)
            : this(text)
        {
            this.fontSize = fontSize;
            this.foreColor = foreColor;
        }

        private Font CreateFont()
        {
            return FontSizing.CreateReadingFont(this.fontSize, FontStyle.Regular);
        }

        private TextFormattingInformation CreateTextFormat()
        {
            return TextFormattingInformation.CreateFormattingInformation(
                false, true, StringAlignment.Near, StringAlignment.Near, false);
        }

        public override Size Measure(Graphics graphics, int availableWidth)
        {
            using (Font font = this.CreateFont())
            {
                using (TextFormattingInformation textFormat = this.CreateTextFormat())
                {
                    this.textHeight = IndependentText.MeasureText(graphics, this.text,
                        font, availableWidth, textFormat).Height;
                }
            }

            // Measure adds 2 units of padding above and below, and Draw insets by the same
            // padding on each side. With padding 2, a 24-pixel text height gets a 28-pixel row,
            // and the text is drawn into a 24-pixel box.
            this.padding = ScaledRendering.ScaleInt(2);
            return new Size(0, this.textHeight + this.padding * 2);
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            // Only a vertical inset; the width stays full, matching Measure, which wrapped the
            // text at the full available width.
            bounds.Inflate(0, -this.padding);

            using (Font font = this.CreateFont())
            {
                using (TextFormattingInformation textFormat = this.CreateTextFormat())
                {
                    IndependentText.DrawText(context.Graphics, this.text,
                        font, bounds, textFormat, this.foreColor);
                }
            }
        }
    }
}
