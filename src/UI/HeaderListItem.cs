/*
 * Draws a bold heading row in a list. Measure wraps the text to the width left after a tenth-inch
 * margin on each side, stores the wrapped height and asks for a row 1.5 times that tall. Draw
 * centres a band of that height plus two thin gradient heights in the row, paints a gradient line
 * along the band's bottom across the full width including the parent's horizontal padding, and
 * draws the text inside the same margin. DrawBackground fills the padded width with
 * BackgroundColor when it is not transparent. Measure must run before Draw, because Draw relies on
 * the stored text height.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class HeaderListItem : SimpleListItem
    {
        /// <summary>
        /// Shared by every header and created on the first Draw; later draws reuse it unchanged.
        /// </summary>
        private static Bitmap gradientBitmap;
        private string text;
        private Color backgroundColor;
        /// <summary>
        /// Wrapped text height from the latest Measure; it stays zero until Measure has run, and
        /// Draw sizes the centred band from it.
        /// </summary>
        private int textHeight;

        public HeaderListItem(string text)
        {
            this.text = text;
        }

        public Color BackgroundColor
        {
            get { return this.backgroundColor; }
            set
            {
                // Only a real change triggers a redraw.
                if (value != this.backgroundColor)
                {
                    this.backgroundColor = value;
                    this.Redraw();
                }
            }
        }

        private Font CreateFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Bold);
        }

        private TextFormattingInformation CreateTextFormat()
        {
            return TextFormattingInformation.CreateFormattingInformation(
                false, true, StringAlignment.Near, StringAlignment.Near, false);
        }

        public override Size Measure(Graphics graphics, int availableWidth)
        {
            using (Font font = CreateFont())
            {
                using (TextFormattingInformation textFormat = CreateTextFormat())
                {
                    // Take a tenth of an inch off each side, the same inset Draw applies before
                    // drawing, so wrapping agrees; at 96 DPI, (int)9.6 gives 9 pixels a side, 18
                    // in all.
                    availableWidth -= (int)(ScaledRendering.DotsPerInch * 0.1) * 2;
                    this.textHeight = IndependentText.MeasureText(graphics, text,
                        font, availableWidth, textFormat).Height;
                    // Width 0 leaves the width to the container; the height is truncated, so 21
                    // pixels of text gives a 31-pixel row.
                    return new Size(0, (int)(this.textHeight * 1.5));
                }
            }
        }

        public override void DrawBackground(Graphics graphics, Rectangle bounds)
        {
            base.DrawBackground(graphics, bounds);

            // A fully transparent colour, which includes the default Color value, skips the fill.
            if (this.backgroundColor.A != 0)
            {
                // Widen the fill into the parent's horizontal padding so the colour runs edge to
                // edge.
                bounds.Inflate(parent.HorizontalPadding, 0);
                graphics.DrawRectangle(bounds, new PelroZoSolidBrush(this.backgroundColor), null);
            }
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            // Widen to the full padded width for the gradient line; the padding is removed again
            // after the line is drawn.
            bounds.Inflate(parent.HorizontalPadding, 0);

            if (gradientBitmap == null)
            {
                gradientBitmap = ColorUtility.CreateLinearGradientBitmap(
                    30, true, PelroZoColorTable.HeadingGradientColor1,
                    Color.White);
            }

            int gradientHeight = ScaledRendering.ScaleInt(2);
            // With 20 pixels of text and a 2-pixel gradient the band is 24 high; in a 30-pixel row
            // at Y=100 it starts at 100 + 15 - 12 = 103.
            int itemHeight = this.textHeight + gradientHeight * 2;
            bounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - itemHeight / 2,
                bounds.Width, itemHeight);
            // The gradient fills the bottom gradientHeight pixels of the band.
            ColorUtility.DrawGradient(context.Graphics, gradientBitmap,
                new Rectangle(bounds.X, bounds.Bottom - gradientHeight, bounds.Width, gradientHeight));
            bounds.Inflate(-parent.HorizontalPadding, 0);

            // The same tenth-inch margin Measure subtracted, so the text wraps as measured.
            bounds.Inflate(-(int)(ScaledRendering.DotsPerInch * 0.1), 0);

            using (Font font = CreateFont())
            {
                using (TextFormattingInformation textFormat = CreateTextFormat())
                {
                    IndependentText.DrawText(context.Graphics, this.text, font,
                        bounds, textFormat, PelroZoColorTable.HeadingForegroundColor);
                }
            }
        }
    }
}
