/*
 * Paints a push button from two cached gradient bitmaps, a normal one and one darkened by 40 for
 * the pressed state, framed by a light and a dark bevel. The four gradient colours and two border
 * colours come from SetColors, which rebuilds both bitmaps; setting BackColor derives all six from
 * that colour, so the constructor's default BackColor already gives a full colour set.
 * PaintBackground picks the bitmap and border shades from IsPressed, and PaintForeground centres
 * the text, with a one-pixel offset gray shadow when enabled and a darkened colour when disabled.
 * Static helpers size buttons to text and draw a fixed gray button into any Graphics without a
 * control.
 */
using System;
using Garvelix.PelroZo.Drawing;
using System.Drawing;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.UI
{
    internal class SkdColorButton : SkdButtonBase
    {
        /// <summary>
        /// Created on first use by GrayBitmap and reused by every later DrawGrayButton call.
        /// </summary>
        private static Bitmap grayBitmap;

        /// <summary>
        /// Owned by the instance: replaced on each SetColors call and disposed in Dispose.
        /// </summary>
        private Bitmap normalBitmap;
        private Bitmap pressedBitmap;
        /// <summary>
        /// The four gradient colours; color3 also sets the disabled text shade in PaintForeground.
        /// </summary>
        private Color color1;
        private Color color2;
        private Color color3;
        private Color color4;
        private Color borderColorLight;
        private Color borderColorDark;

        public SkdColorButton()
        {
            // Goes through the overridden BackColor setter, which fills in the colour set and
            // builds both bitmaps.
            this.BackColor = Color.FromArgb(184, 67, 44);
            this.ForeColor = Color.White;
        }

        public static Size MinimumButtonSize
        {
            get
            {
                // Four tenths by three tenths of an inch; at 96 DPI this is (int)38.4 = 38 by
                // (int)28.8 = 28 pixels.
                return new Size(
                    (int)(ScaledRendering.DotsPerInch * 0.4),
                    (int)(ScaledRendering.DotsPerInch * 0.3));
            }
        }

        private static Bitmap GrayBitmap
        {
            get
            {
                if (grayBitmap == null)
                {
                    // Four fixed grays stepping from lighter to darker.
                    grayBitmap =
                        ColorUtility.CreateDoubleLinearGradientBitmap(
                            25, Color.FromArgb(104, 104, 104),
                            Color.FromArgb(92, 92, 92), Color.FromArgb(92, 92, 92),
                            Color.FromArgb(71, 71, 71));
                }

                return grayBitmap;
            }
        }

        public static Size GetButtonSize(Graphics graphics, string text, Font font)
        {
            // Measured without a width limit, so the text is not wrapped.
            Size size = IndependentText.MeasureText(graphics, text, font,
                TextFormattingInformation.CentreCentreTextFormat);

            // Add border
            size.Width += 2 * 2 + ScaledRendering.ScaleInt(2) + ScaledRendering.ScaleInt(2);
            // As with the width: 2 border pixels and 2 scaled units per side, so with ScaleInt(2)
            // returning 2, 16 pixels of text gives 24, which the minimum then raises to 28 at 96
            // DPI.
            size.Height += 2 * 2 + ScaledRendering.ScaleInt(2) + ScaledRendering.ScaleInt(2);

            // Bound to minimum size
            size.Width = Math.Max(size.Width, MinimumButtonSize.Width);
            size.Height = Math.Max(size.Height, MinimumButtonSize.Height);

            return size;
        }

        public static void DrawGrayButton(Graphics graphics, Rectangle bounds,
            string text, Font font)
        {
            // Full background image
            ColorUtility.DrawGradient(graphics, GrayBitmap, bounds);

            // Outer border
            using (Pen pen = new Pen(Color.FromArgb(24, 24, 24)))
                graphics.DrawRectangle(pen,
                    new Rectangle(bounds.X, bounds.Y,
                        bounds.Width - 1, bounds.Height - 1));
            // Step inside the one-pixel outer border before drawing the inner bevel.
            bounds.Inflate(-1, -1);

            // A darker bevel line along the bottom and right edges.
            using (Pen pen = new Pen(Color.FromArgb(77, 77, 77)))
                graphics.DrawLines(pen, new Point[] {
                    new Point(bounds.X, bounds.Bottom - 1),
                    new Point(bounds.Right - 1, bounds.Bottom - 1),
                    new Point(bounds.Right - 1, bounds.Y) });

            // A lighter bevel line along the left and top edges.
            using (Pen pen = new Pen(Color.FromArgb(123, 123, 123)))
                graphics.DrawLines(pen, new Point[] {
                    new Point(bounds.X, bounds.Bottom - 1),
                    new Point(bounds.X, bounds.Y),
                    new Point(bounds.Right, bounds.Y) });

            // Past the bevel and then the scaled padding, the same margins GetButtonSize adds, so
            // text sized by it fits.
            bounds.Inflate(-1, -1);
            bounds.Inflate(-ScaledRendering.ScaleInt(2), -ScaledRendering.ScaleInt(2));
            
            InstrumentDrawingUtilities.DrawGlowingText(graphics, text, font,
                bounds, TextFormattingInformation.CentreCentreTextFormat,
                Color.White, Color.Black);
        }

        /// <summary>
        /// These four factories leave construction and colouring to PelroZoUIDrawing.
        /// </summary>
        public static SkdColorButton CreateOrange(string text)
        {
            return PelroZoUIDrawing.CreateOrangeButton(text);
        }

        public static SkdColorButton CreateBlue(string text)
        {
            return PelroZoUIDrawing.CreateBlueButton(text);
        }

        public static SkdColorButton CreateGreen(string text)
        {
            return PelroZoUIDrawing.CreateGreenButton(text);
        }

        public static SkdColorButton CreateRed(string text)
        {
            return PelroZoUIDrawing.CreateRedButton(text);
        }

        public void SetColors(Color backColor, Color lightColor, Color darkColor)
        {
            // The top colour moves 30% toward lightColor and the bottom 20% toward darkColor, the
            // middle two stay backColor, and both border colours pass through unchanged.
            Color color1 = ColorUtility.InterpolateColors(backColor, lightColor, 0.3f);
            Color color2 = ColorUtility.InterpolateColors(backColor, darkColor, 0.2f);

            this.SetColors(color1, backColor, backColor, color2, lightColor, darkColor);
        }

        public void SetColors(Color color1, Color color2, Color color3, Color color4,
            Color borderColorLight, Color borderColorDark)
        {
            this.color1 = color1;
            this.color2 = color2;
            this.color3 = color3;
            this.color4 = color4;
            this.borderColorLight = borderColorLight;
            this.borderColorDark = borderColorDark;

            // Each call disposes and rebuilds both bitmaps.
            this.CreateBitmaps();
        }

        public SkdColorButton(string text)
            : this()
        {
            this.Text = text;
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;

                // Top +50 brightness, second and fourth +30, third the colour itself; the light
                // border is halfway to white and the dark border 20% toward white, so both borders
                // are lighter than the face.
                this.SetColors(
                    ColorUtility.AdjustColorBrightness(value, 50),
                    ColorUtility.AdjustColorBrightness(value, 30),
                    value,
                    ColorUtility.AdjustColorBrightness(value, 30),
                    ColorUtility.InterpolateColors(value, Color.White, 0.5f),
                    ColorUtility.InterpolateColors(value, Color.White, 0.2f));
            }
        }

        private void CreateBitmaps()
        {
            // Dispose the previous pair before replacing it; both are null on the first call.
            if (normalBitmap != null)
                normalBitmap.Dispose();
            if (pressedBitmap != null)
                pressedBitmap.Dispose();

            this.normalBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(
                35, this.color1, this.color2, this.color3, this.color4);

            // The pressed gradient is the same four colours made 40 darker, the same offset
            // PaintBackground applies to the border colours.
            int pressedAdditive = -40;
            this.pressedBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(
                35,
                ColorUtility.AdjustColorBrightness(this.color1, pressedAdditive),
                ColorUtility.AdjustColorBrightness(this.color2, pressedAdditive),
                ColorUtility.AdjustColorBrightness(this.color3, pressedAdditive),
                ColorUtility.AdjustColorBrightness(this.color4, pressedAdditive));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (normalBitmap != null)
                    normalBitmap.Dispose();
                if (pressedBitmap != null)
                    pressedBitmap.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints only the background; no text is drawn.
        /// </summary>
        public void PaintTo(Graphics graphics)
        {
            PaintBackground(graphics);
        }

        protected override void PaintBackground(Graphics graphics)
        {
            Rectangle bounds = this.ClientRectangle;

            Color borderColorLight = this.borderColorLight;
            Color borderColorDark = this.borderColorDark;

            if (this.IsPressed)
            {
                borderColorLight = ColorUtility.AdjustColorBrightness(
                    this.borderColorLight, -40);
                borderColorDark = ColorUtility.AdjustColorBrightness(
                    this.borderColorDark, -40);
            }
            
            // Clearing fills the whole surface with the dark border colour, which shows in the
            // 2-pixel frame left around the gradient.
            graphics.Clear(borderColorDark);
            bounds.Inflate(-2, -2);
            ColorUtility.DrawGradient(graphics, this.IsPressed ?
                this.pressedBitmap : this.normalBitmap, bounds);
            // Restore the full bounds for the bevel lines.
            bounds.Inflate(2, 2);

            float penSize = 1f;

            // Bottom and right of button
            borderColorDark = ColorUtility.InterpolateColors(borderColorDark, borderColorLight, 0.5f);
            // The dark bevel uses the colour halfway between dark and light, drawn one pixel in
            // from the edge, with its corner cut by one pixel.
            using (Pen pen = new Pen(borderColorDark, penSize))
                graphics.DrawLines(pen, new Point[] {
                    new Point(bounds.X + 2, bounds.Bottom - 2),
                    new Point(bounds.Right - 3, bounds.Bottom - 2),
                    new Point(bounds.Right - 2, bounds.Bottom - 3),
                    new Point(bounds.Right - 2, bounds.Y + 1)
                    });

            // Top and left of button
            using (Pen pen = new Pen(borderColorLight, penSize))
                graphics.DrawLines(pen, new Point[] {
                    new Point(bounds.X + 1, bounds.Bottom - 3),
                    new Point(bounds.X + 1, bounds.Y + 2),
                    new Point(bounds.X + 2, bounds.Y + 1),
                    new Point(bounds.Right - 2, bounds.Y + 1)
                    });
        }

        protected override void PaintForeground(Graphics graphics)
        {
            // The disabled text colour is color3 darkened by 50.
            Color dropShadowColor = this.color3;
            Color darkTextColor = ColorUtility.AdjustColorBrightness(dropShadowColor, -50);

            using (TextFormattingInformation textFormat =
                TextFormattingInformation.CreateFormattingInformation(
                    false, true, StringAlignment.Center, StringAlignment.Center, true))
            {
                if (this.Enabled)
                {
                    Rectangle textBounds = this.ClientRectangle;
                    // The shadow is drawn first, one pixel down and right in a fixed dark gray, so
                    // the main text covers it; it is skipped when disabled.
                    textBounds.Offset(1, 1);
                    IndependentText.DrawText(graphics, this.Text, this.Font,
                        textBounds, textFormat, Color.FromArgb(64, 64, 64));
                    textBounds.Offset(-1, -1);
                }

                Color textColor = this.Enabled ? this.ForeColor : darkTextColor;
                IndependentText.DrawText(graphics, this.Text, this.Font,
                    this.ClientRectangle, textFormat, textColor);
            }
        }
    }
}
