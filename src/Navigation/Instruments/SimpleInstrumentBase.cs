using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// Base class for simple instruments (<see cref="GpsInstruments" />, <see cref="AltimeterInstruments" />, etc...).
    /// </summary>
    internal abstract class SimpleInstrumentBase : InstrumentBase
    {
        #region Fields

        /// <summary>
        /// The instument label.
        /// </summary>
        private string headingText = string.Empty,
        /// <summary>
        /// Value of the instrument.
        /// </summary>
        readingText = string.Empty,
        /// <summary>
        /// Maximum string to show in the label.
        /// </summary>
        maximumHeadingText,
        /// <summary>
        /// Maximum value to show in the instrument.
        /// </summary>
        maximumValueText;

        /// <summary>
        /// The drawing options to use when drawing.
        /// </summary>
        InstrumentOptions drawingOptions;

        #endregion

        #region Constructors..

        /// <summary>
        /// Initialises new instance of the
        /// <see cref="SimpleInstrumentBase" />
        /// with specified label, maximum label string
        /// and maximum value string.
        /// </summary>
        /// <param name="drawingOptions">Drawing
        /// options to use when drawing this
        /// instrument.</param>
        /// <param name="maximumHeadingText">The maximum label string to show.</param>
        /// <param name="maximumValueText">The maximum value string to show.</param>
        protected SimpleInstrumentBase (InstrumentOptions drawingOptions,
            string maximumHeadingText, string maximumValueText)
        {
            this.drawingOptions = drawingOptions;
            this.maximumHeadingText = maximumHeadingText;
            this.maximumValueText = maximumValueText;
        }
        #endregion

        #region Overridden - InstrumentBase - Paint Event

        /// <summary>
        /// Returns required size given graphics.
        /// </summary>
        /// <param name="graphics">The graphics to measure with.</param>
        /// <returns>Returns the required size.</returns>
        public override Size GetRequiredSize (Graphics graphics)
        {
            // The width is the widest of the current heading, the maximum heading and the maximum
            // value. The height is one heading line plus one data line, plus a one-pixel border on
            // each side and padding on each side. For example, a 40x12 heading and a 60x20 value
            // with padding 3 and 2 give 60+2+6 = 68 wide and 32+2+4 = 38 high.
            Size size = new Size (0, 0);
            using (TextFormattingInformation fi =
                TextFormattingInformation.CreateFormattingInformation (false, false, StringAlignment.Center, StringAlignment.Center, true))
            {
                /// Get heading size..
                using (Font fntHeading = drawingOptions.CreateHeadingFont ())
                {
                    Size sizeHeading = IndependentText.MeasureText (graphics, HeadingText, fntHeading,
                        fi);

                    // The width is sized for both the current heading and the maximum heading, so
                    // the instrument does not shrink when a shorter heading is shown.
                    size.Width = Math.Max (size.Width, sizeHeading.Width);
                    size.Width = Math.Max (size.Width,
                        IndependentText.MeasureText (graphics, this.maximumHeadingText, fntHeading,
                        fi).Width);

                    size.Height += sizeHeading.Height;

                }

                /// Get data size..
                using (Font fntData = drawingOptions.CreateDataFont ())
                {
                    // The data line is measured from the maximum value text, not the current
                    // reading, so the size stays stable while readings change.
                    Size sizeData = IndependentText.MeasureText (graphics, this.maximumValueText, fntData, fi);

                    size.Width = Math.Max (size.Width, sizeData.Width);
                    size.Height += sizeData.Height;

                }

                /// Add border width..
                size.Width += 2;
                // This adds one pixel on each side for the bevel lines drawn around the background
                // bitmap.
                size.Height += 2;

                /// Add padding..
                size.Width += drawingOptions.LeftRightPadding * 2;
                // Padding is added per side, so it appears twice in each dimension. DrawForeground
                // removes the same amounts before laying out text.
                size.Height += drawingOptions.TopBottomPadding * 2;
            }

            /// Done...
            return size;
        }
        #endregion

        #region InstrumentBase - Overridden - Draw

        /// <summary>
        /// The layout mirrors GetRequiredSize. It strips one pixel of border and the padding,
        /// places the heading at the top, and gives the remaining height to the reading or the
        /// no-data flag.
        /// </summary>
        protected override void DrawForeground (DrawingContext context, Rectangle bounds)
        {
            /// Reduce the bounds for border..
            bounds.Inflate (-1, -1);

            /// Inflate the bounds for padding..
            bounds.Inflate (-drawingOptions.LeftRightPadding, -drawingOptions.TopBottomPadding);

            /// Calculate things...
            using (Font fntHeading = drawingOptions.CreateHeadingFont ())
            {
                using (Font fntData = drawingOptions.CreateDataFont ())
                {
                    // The heading takes the height of its own measured text. Everything below it,
                    // down to the bottom of the bounds, belongs to the reading.
                    int nOffset = bounds.Top;

                    Size szHeading = IndependentText.MeasureText (context.Graphics, HeadingText,
                        fntHeading);

                    /// Draw the heading..
                    DrawHeading (context, fntHeading,
                        new Rectangle (bounds.X, nOffset, bounds.Width, szHeading.Height));

                    /// Update offset..
                    nOffset += szHeading.Height;

                    /// Draw the reading or the no-data flag...
                    if (ReadingText.Length == 0)
                        InstrumentDrawingUtilities.DrawNoDataFlag (context.Graphics, new Rectangle (
                            bounds.X, nOffset, bounds.Width, bounds.Bottom - nOffset));
                    else
                        DrawReading (context, fntData, new Rectangle (
                            bounds.X, nOffset, bounds.Width, bounds.Bottom - nOffset));
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws instrument heading.
        /// </summary>
        /// <param name="context">The context to draw heading upon.</param>
        /// <param name="headingFont">The font used to draw the heading.</param>
        /// <param name="bounds">Rectangle bounds within
        /// which the heading will be put.</param>
        protected virtual void DrawHeading (DrawingContext context, Font headingFont,
            Rectangle bounds)
        {

            /// Draw the text...
            IndependentText.DrawText (context.Graphics, HeadingText, headingFont, bounds,
                TextHAlign.Center, TextVAlign.Middle, Color.Yellow);
        }


        /// <summary>
        /// Draws an instrument's readings.
        /// </summary>
        /// <param name="context">The context to draw readings upon.</param>
        /// <param name="dataFont">The font used to draw the readings.</param>
        /// <param name="bounds">Bounds within which the
        /// readings will be put.</param>
        protected virtual void DrawReading (DrawingContext context, Font dataFont, Rectangle bounds)
        {
            /// Draw the text...
            IndependentText.DrawText (context.Graphics, ReadingText, dataFont, bounds,
                TextHAlign.Center, TextVAlign.Middle, Color.White);
        }

        /// <summary>
        /// Gets or sets the label text upon the instrument.
        /// </summary>
        public string HeadingText
        {
            get
            {
                return this.headingText;
            }
            set
            {
                // Only a real change triggers a redraw. Setting the same text again causes no
                // repaint.
                if (value != this.headingText)
                {
                    this.headingText = value;
                    RequestRedraw ();
                }
            }
        }

        /// <summary>
        /// Gets or sets the instrument reading text.
        /// </summary>
        public string ReadingText
        {
            get
            {
                return this.readingText;
            }
            set
            {
                // An empty reading is drawn as the no-data flag rather than as blank text.
                // Changing the reading to or from empty triggers a redraw.
                if (value != this.readingText)
                {
                    this.readingText = value;
                    RequestRedraw ();
                }
            }
        }
    }
}
