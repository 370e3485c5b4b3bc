/*
 * Shows a dismissable notice: a black box with a bevelled border, a heading, a message and a
 * "touch to dismiss" hint in the bottom-right corner. LayoutMessageControls sizes each
 * MessageControl child of a parent from Measure and centres it. Measure also stores the hint's
 * size, which OnPaint uses to reserve a strip at the bottom, so without a prior Measure no space
 * is kept for the hint. A left-button release inside the box disposes the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
    internal class MessageControl : System.Windows.Forms.Control
    {
        public MessageControl(string heading, string message, Color borderColor, Color foregroundColor)
        {
            this.heading = heading;
            this.message = message;
            this.borderColor = borderColor;
            this.foregroundColor = foregroundColor;
            this.BackColor = Color.Black;
        }

        /// <summary>
        /// Each message box may use up to 80% of the parent's client area and is centred in it.
        /// Example: a 1000 × 600 parent allows 800 × 480, and a preferred 400 × 200 lands at (300,
        /// 200). Bounds are assigned only when they differ.
        /// </summary>
        public static void LayoutMessageControls(Control parentControl)
        {
            foreach (Control c in parentControl.Controls)
            {
                MessageControl mc = c as MessageControl;
                if (mc != null)
                {
                    int w = (int)(parentControl.ClientRectangle.Width * 0.8);
                    int h = (int)(parentControl.ClientRectangle.Height * 0.8);

                    Size preferredSize = mc.Measure(w, h);

                    Rectangle bounds = new Rectangle(
                        parentControl.ClientRectangle.X + parentControl.ClientRectangle.Width / 2 - preferredSize.Width / 2,
                        parentControl.ClientRectangle.Y + parentControl.ClientRectangle.Height / 2 - preferredSize.Height / 2,
                        preferredSize.Width, preferredSize.Height);

                    if (bounds != mc.Bounds)
                    {
                        mc.Bounds = Rectangle.Round(bounds);
                    }

                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Only a left-button release inside the box disposes it; a release dragged outside is
            // ignored.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (ClientRectangle.Contains(e.X, e.Y))
                {
                    Dispose();
                }
            }
        }

        string heading;
        string message;
        Color borderColor;
        Color foregroundColor;
        /// <summary>
        /// Set by Measure and read by OnPaint; it stays zero until Measure has run.
        /// </summary>
        Size dismissTextSize;

        /// <summary>
        /// Width is the widest of heading, message and hint, and height stacks heading and message,
        /// each wrapped to the space inside two ScaleInt(6) margins. Margins and the hint's height
        /// are then added, and both sides are clamped to the maximums. Example: 6-pixel margins
        /// with a 300 × 30 heading, 500 × 90 message and 120 × 15 hint give 512 × 147.
        /// </summary>
        public Size Measure(int maximumWidth, int maximumHeight)
        {
            Size measuredSize = new Size(0, 0);

            int availableTextWidth = maximumWidth - ScaledRendering.ScaleInt(6) - ScaledRendering.ScaleInt(6);
            using (Graphics g = this.CreateGraphics())
            {
                using (TextFormattingInformation textFormat = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false))
                {
                    using (Font headingFont = this.CreateHeadingFont())
                    {
                        Size textSize = IndependentText.MeasureText(g, this.heading, headingFont, availableTextWidth, textFormat);
                        measuredSize.Width = Math.Max(measuredSize.Width, textSize.Width);
                        measuredSize.Height += textSize.Height;
                    }

                    using (Font messageFont = this.CreateMessageFont())
                    {
                        Size textSize = IndependentText.MeasureText(g, this.message, messageFont, availableTextWidth, textFormat);
                        measuredSize.Width = Math.Max(measuredSize.Width, textSize.Width);
                        measuredSize.Height += textSize.Height;
                    }

                    using (Font dismissFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
                    {
                        this.dismissTextSize = IndependentText.MeasureText(g, dismissText, dismissFont, TextFormattingInformation.LeftCentreTextFormat);
                        measuredSize.Width = Math.Max(measuredSize.Width, this.dismissTextSize.Width);
                    }
                }
            }

            measuredSize.Width += ScaledRendering.ScaleInt(6) + ScaledRendering.ScaleInt(6); // Margin.
            measuredSize.Width = Math.Min(measuredSize.Width, maximumWidth);

            measuredSize.Height += ScaledRendering.ScaleInt(6) + ScaledRendering.ScaleInt(6); // Margin.
            measuredSize.Height += this.dismissTextSize.Height;

            measuredSize.Height = Math.Min(measuredSize.Height, maximumHeight);
            return measuredSize;
        }

        Font CreateHeadingFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Bold);
        }

        Font CreateMessageFont()
        {
            return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Bold);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Lighter strips run along the top and left and darker ones along the right and
            // bottom, each ScaleInt(2) thick and inset by ScaleInt(1), giving a raised edge.
            int reflectionSize = ScaledRendering.ScaleInt(1);
            int reflectionSizeUnnormalized = ScaledRendering.ScaleInt(2);

            // Create brushes for borders:
            using (Brush b = new SolidBrush(ColorUtility.AdjustColorBrightness(this.borderColor, 30)))
            {
                g.FillRectangle(b, reflectionSize, reflectionSize, this.ClientRectangle.Width - (reflectionSize * 2), reflectionSizeUnnormalized);
                g.FillRectangle(b, reflectionSize, reflectionSize, reflectionSizeUnnormalized, this.ClientRectangle.Height - (reflectionSize * 2));
            }

            Brush shadowBrush = new SolidBrush(ColorUtility.AdjustColorBrightness(this.borderColor, -40));
            try
            {
                g.FillRectangle(shadowBrush,
                    this.ClientRectangle.Right - reflectionSizeUnnormalized - reflectionSize, reflectionSize,
                    reflectionSizeUnnormalized, this.ClientRectangle.Height - (reflectionSize * 2));

                g.FillRectangle(shadowBrush,
                    reflectionSize, this.ClientRectangle.Bottom - reflectionSizeUnnormalized - reflectionSize,
                    this.ClientRectangle.Width - (reflectionSize * 2), reflectionSizeUnnormalized);
            }
            finally
            {
                if (shadowBrush != null)
                {
                    shadowBrush.Dispose();
                }
            }

            // Put the main rendering in a central rectangle over this background:
            Rectangle mainArea = this.ClientRectangle;
            // The text area sits inside the scaled 6-pixel margin, less the hint strip at the
            // bottom.
            mainArea.Inflate(-ScaledRendering.ScaleInt(6), -ScaledRendering.ScaleInt(6));
            mainArea.Height -= this.dismissTextSize.Height;

            using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false))
            {
                using (Font headingFont = this.CreateHeadingFont())
                {
                    Size headingSize = IndependentText.MeasureText(g, this.heading, headingFont, mainArea.Width, format);
                    Rectangle headingArea = new Rectangle(mainArea.X, mainArea.Y, mainArea.Width, headingSize.Height);
                    IndependentText.DrawText(g, this.heading, headingFont, headingArea, format, Color.White);

                    mainArea.Y += headingSize.Height;
                    mainArea.Height -= headingSize.Height;
                }

                // The message starts at the medium reading size and shrinks by 0.25 until its
                // wrapped height fits below the heading; it is then drawn centred vertically. Size
                // 5 is the last one tried, and if even that is too tall the message is not drawn.
                float messageFontSize = FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Medium);
                while (true)
                {
                    using (Font messageFont = FontSizing.CreateReadingFont(messageFontSize, FontStyle.Regular))
                    {
                        Size messageSize = IndependentText.MeasureText(g, this.message, messageFont, mainArea.Width, format);
                        if (messageSize.Height <= mainArea.Height)
                        {
                            IndependentText.DrawText(g, this.message, messageFont,
                                new Rectangle(mainArea.X, mainArea.Y + (mainArea.Height / 2) - (messageSize.Height / 2), mainArea.Width, messageSize.Height), format, Color.White);
                            break;
                        }

                        messageFontSize -= 0.25F;
                        if (messageFontSize < 5F)
                        {
                            break;
                        }
                    }
                }
            }

            using (Font dismissFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, FontStyle.Regular))
            {
                // The hint sits in a box 4 pixels larger than its text in the bottom-right corner,
                // filled with the background colour so nothing beneath shows through.
                Size bgSize = this.dismissTextSize;
                bgSize.Width += 4;
                bgSize.Height += 4;

                Rectangle bgArea = this.ClientRectangle;
                bgArea = new Rectangle(bgArea.Right - bgSize.Width, this.ClientRectangle.Bottom - bgSize.Height, bgSize.Width, bgSize.Height);
                using (SolidBrush brush = new SolidBrush(this.BackColor))
                {
                    e.Graphics.FillRectangle(brush, bgArea);
                }

                bgArea.Height -= 2;
                IndependentText.DrawText(e.Graphics, dismissText, dismissFont, bgArea, TextFormattingInformation.CentreCentreTextFormat, Color.DeepSkyBlue);

                // DrawRectangle covers Width + 1 and Height + 1 pixels, so the box is cut by one
                // pixel each way to keep the outline inside the filled area; with the earlier
                // 2-pixel cut, the height ends one pixel short.
                bgArea.Height += 1;
                bgArea.Width -= 1;
                using (Pen p = new Pen(this.borderColor))
                {
                    e.Graphics.DrawRectangle(p, bgArea);
                }
            }
        }

        /// <summary>
        /// Shared by Measure and OnPaint so the measured hint size matches the drawn text.
        /// </summary>
        static string dismissText = "touch to dismiss";
    }
}
