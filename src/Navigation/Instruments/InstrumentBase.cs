using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// Base class for instruments that can be displayed on the map.
    /// </summary>
    internal abstract class InstrumentBase : IDisposable
    {

        /// <summary>
        /// Initializes new instance of the <see cref="InstrumentBase" /> class.
        /// </summary>
        protected InstrumentBase ()
        {
        }

        /// <summary>
        /// Gets required size for the <see cref="InstrumentBase" />
        /// when rendered using specified graphics surface.
        /// </summary>
        /// <param name="graphics">The graphics to get required size for.</param>
        /// <returns>Returns requested size.</returns>
        public virtual Size GetRequiredSize (Graphics graphics)
        {
            return Size.Empty;
        }

        /// <summary>
        /// Implements clicked behavior.
        /// </summary>
        /// <remarks>This method is called when the click on this
        /// instrument is detected by owner of the instrument.</remarks>
        protected internal virtual void NotifyClick ()
        {
            /// pass..
        }

        #region IDisposable Members

        /// <summary>
        /// Implements <see cref="M:IDisposable.Dispose" /> operation.
        /// </summary>
        public virtual void Dispose ()
        {
            /// pass...
        }

        #endregion

        #region Redraw

        /// <summary>
        /// Requests redrawing of instruments.
        /// </summary>
        /// <remarks>This method is used by instruments to notify
        /// the owner of the instrument that redrawing of the instrument
        /// is needed.</remarks>
        protected void RequestRedraw ()
        {
            this.OnRedrawRequested (EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="RedrawRequested" /> event
        /// and calls the event
        /// handler installed for this event on the given
        /// instance of this class.
        /// </summary>
        /// <param name="e">The
        /// <see cref="T:System.EventArgs" />
        /// that provides the arguments for
        /// the raised event.</param>
        protected virtual void OnRedrawRequested (EventArgs e)
        {
            if (RedrawRequested != null)
                RedrawRequested (this, e);
        }

        /// <summary>
        /// Occurs when redrawing of an instrument is requested.
        /// </summary>
        public event EventHandler RedrawRequested;

        #endregion 

        
        /// <summary>
        /// Returns true when the two values differ by at least the threshold, or when exactly one
        /// of them is NaN. Two NaN values count as equal, so a reading that stays unavailable does
        /// not report a change. For example, 10.0 and 10.4 with a threshold of 0.5 give false,
        /// while 10.0 and 10.5 give true.
        /// </summary>
        public static bool AreNumbersDifferent (double number1, double number2, double threshold)
        {
            // Check NaN first, because any subtraction that involves NaN yields NaN, and a
            // comparison against NaN is always false.
            if (double.IsNaN(number1) && double.IsNaN(number2))
                return false;

            if (double.IsNaN(number1) && !double.IsNaN(number2))
                return true;

            if (!double.IsNaN(number1) && double.IsNaN(number2))
                return true;


            // This is an inclusive comparison, so a difference exactly equal to the threshold
            // counts as different. A threshold of zero makes every pair of non-NaN values count as
            // different.
            if (Math.Abs(number1 - number2) >= threshold)
                return true;

            return false;
        }

        /// <summary>
        /// Draws instruments onto the map.
        /// </summary>
        /// <param name="context"><see cref="DrawingContext" />
        /// to draw the instruments onto.</param>
        /// <param name="bounds"><see cref="Rectangle" /> available
        /// for the instruments to use up.</param>
        public void Draw (DrawingContext context, Rectangle bounds)
        {
            // Skip an empty or inverted area entirely. A zero-sized bitmap cannot be created for
            // the background.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                // The background goes first, because the foreground text is painted over it.
                DrawBackground (context, bounds);
                DrawForeground (context, bounds);
            }
        }

        ///<summary>
        /// Draws instruments onto the map.
        /// </summary>
        /// <param name="context"><see cref="DrawingContext" />
        /// to draw the instruments onto.</param>
        /// <param name="bounds"><see cref="Rectangle" /> available
        /// for the instruments to use up.</param>
        protected virtual void DrawForeground (DrawingContext context, Rectangle bounds)
        {
            /// pass...
        }
        /// <summary>
        /// Magenta line color used by instruments.
        /// </summary>
        public static readonly Color InstrumentMagentaLineColor = Color.Magenta;

       
        /// <summary>
        /// Creates background <see cref="Brush" />.
        /// </summary>
        /// <returns>Returns created background
        /// <see cref="Brush" />.</returns>
        public static Brush CreateBackgroundBrush ()
        {
            return new SolidBrush (Color.Black);
        }

        /// <summary>
        /// Creates bitmap to be used as the instrument background.
        /// </summary>
        /// <param name="size">Size of the bitmap to create.</param>
        /// <param name="border">Flag to include a border; the bitmap
        /// is always drawn with its border.</param>
        /// <returns>Returns a <see cref="Bitmap" /> to us for instrument
        /// background.</returns>
        public static Bitmap CreateInstrumentBackgroundBitmap (Size size, bool border)
        {
            /// Create bitmap..
            Bitmap instrumentBackgroundBitmap = new Bitmap (size.Width, size.Height);

            /// Create graphics to draw upon the bitmap...
            using (Graphics g = Graphics.FromImage (instrumentBackgroundBitmap))
            {
                /// Clear the graphics..
                Rectangle rcBounds = new Rectangle (0, 0, size.Width, size.Height);
                // The fill covers the whole bitmap. The dark and highlight lines are then drawn
                // one pixel inside the right and bottom edges, so they stay within the bitmap.
                g.Clear (PelroZoColorTable.InstrumentBackColor1);

                /// Draw the border..
                using (Pen pwDarkLine =
                    new Pen (ColorUtility.AdjustColorBrightness (PelroZoColorTable.InstrumentBackColor1, -50)))
                {
                    // Draw the bottom and right edges in the darker shade, 50 below the back
                    // color. Together with the lighter top and left edges this gives a raised,
                    // bevelled look.
                    g.DrawLines (pwDarkLine,
                                 new Point[]
					{
						new Point (rcBounds.X, rcBounds.Bottom - 1),
						new Point (rcBounds.Right - 1, rcBounds.Bottom - 1),
						new Point (rcBounds.Right - 1, rcBounds.Y)
					});
                }

                /// Draw highlight..
                using (Pen pwHighlightLine =
                    new Pen (ColorUtility.AdjustColorBrightness (PelroZoColorTable.InstrumentBackColor1, +75)))
                {
                    // Draw the left and top edges in the lighter shade, 75 above the back color.
                    // They share the bottom-left corner with the dark line, and the dark line is
                    // drawn first.
                    g.DrawLines (pwHighlightLine,
                                 new Point[]
					{
						new Point (rcBounds.X, rcBounds.Bottom - 1),
						new Point (rcBounds.X, rcBounds.Y),
						new Point (rcBounds.Right, rcBounds.Y)
					});
                }
            }

            /// Done, return the instrument background..
            return instrumentBackgroundBitmap;
        }

        #region Background

        /// <summary>
        /// Draws background on given drawing context
        /// within a give rectangle.
        /// </summary>
        /// <param name="context"><see cref="DrawingContext" /> to
        /// draw background on.</param>
        /// <param name="bounds"><see cref="Rectangle" /> to draw
        /// within.</param>
        protected virtual void DrawBackground (DrawingContext context, Rectangle bounds)
        {
            /// Recreate instrument background bitmap if necessary..
            if (InstrumentBackgroundBitmap == null ||
                InstrumentBackgroundBitmap.Size != bounds.Size)
            {
                // Dispose the old bitmap before replacing it, so that resizing does not leak the
                // image.
                if (InstrumentBackgroundBitmap != null)
                    InstrumentBackgroundBitmap.Dispose ();

                // The cache is keyed only by size. It is rebuilt whenever the bounds differ from
                // those of the last draw.
                InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap (bounds.Size, true);
            }

            /// Draw the instrument background using created background bitmap...
            context.Graphics.DrawImage (InstrumentBackgroundBitmap, bounds.X, bounds.Y);
        }

        #region Fields

        /// <summary>
        /// This is static, so one cached bitmap is shared by every instrument. Instruments of
        /// different sizes will rebuild it in turn as they draw.
        /// </summary>
        private static Bitmap InstrumentBackgroundBitmap;

        #endregion

        #endregion
    }
}
