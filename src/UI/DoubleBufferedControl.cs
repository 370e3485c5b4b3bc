/*
 * Draws the control through a kept offscreen bitmap and turns a held left press into a
 * context-menu request. OnPaint rebuilds the bitmap whenever the client size changes, lets a
 * subclass draw into it through Paint, then copies only the clipped area to the screen.
 * OnPaintBackground does nothing, so the screen is not erased before that copy. A left press
 * starts a 500 ms timer whose tick calls ShowContextMenu at the press point, unless the pointer is
 * then more than a quarter inch away. A second left press within 500 ms goes to OnMouseDoubleClick
 * instead and skips the base press handling.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	internal class DoubleBufferedControl : GestureAwareControl
	{
		internal Bitmap offscreenBitmap = null;
		int debugFrame = 0;

		DateTime lastMouseDown = DateTime.MinValue;
		/// <summary>
		/// (-1, -1) means no press is in progress, and OnMouseMove ignores moves while it holds
		/// that value.
		/// </summary>
		Point mouseDownPoint = new Point(-1, -1);
		Timer contextMenuTimer;
		bool contextMenuEligible;

		protected DoubleBufferedControl()
		{
			contextMenuTimer = new Timer();
		
			contextMenuTimer.Tick += OnContextMenuTimerTick;
			contextMenuTimer.Interval = 500;
		}

		void OnContextMenuTimerTick(object sender, EventArgs e)
		{
			contextMenuTimer.Enabled = false;
			if (contextMenuEligible)
				ShowContextMenu(mouseDownPoint);
		}

		protected void DisableContextMenuTimer()
		{
			contextMenuTimer.Enabled = false;
		}

		protected virtual void ShowContextMenu(Point position)
		{
		}

		protected sealed override void OnPaintBackground(PaintEventArgs e)
		{
			// Ignore this call in order to avoid flicker due to overpainting.
		}

		protected virtual void OnMouseDoubleClick(MouseEventArgs e) { }

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			contextMenuTimer.Enabled = false;
			mouseDownPoint = new Point(-1, -1);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if ((e.Button == MouseButtons.Left) &&
				(mouseDownPoint != new Point(-1, -1)))
			{
				// Allow wide margins for moving the mouse off the cursor due to stylus inaccuracy.
				Rectangle rect = new Rectangle(mouseDownPoint.X, mouseDownPoint.Y, 0, 0);
				// Moving back inside the square sets eligibility true again. At 96 DPI the square
				// reaches 24 px from the press point on each side.
				rect.Inflate((int)(ScaledRendering.DotsPerInch * 0.25), (int)(ScaledRendering.DotsPerInch * 0.25));
				contextMenuEligible = rect.Contains(e.X, e.Y);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			contextMenuTimer.Enabled = false;
			mouseDownPoint = new Point(e.X, e.Y);

			if (e.Button == MouseButtons.Left)
			{
				// Example: a press at T and another at T+300 ms count as a double click.
				// lastMouseDown is reset so that a third quick press starts a new pair. The return
				// skips base.OnMouseDown, so the gesture layer never sees the second press.
				if (DateTime.Now < lastMouseDown.AddMilliseconds(500))
				{
					OnMouseDoubleClick(e);
					lastMouseDown = DateTime.MinValue;
					return;
				}
				else
				{
					lastMouseDown = DateTime.Now;
					contextMenuTimer.Enabled = true;
					contextMenuEligible = true;
				}
			}

			base.OnMouseDown(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);

			if (contextMenuTimer.Enabled)
				contextMenuTimer.Enabled = false;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (offscreenBitmap != null)
				{
					offscreenBitmap.Dispose();
					offscreenBitmap = null;
				}
			}
			base.Dispose(disposing);
		}

		protected virtual PixelFormat PixelFormat
		{
			get { return NativeSupport.DisplayPixelFormat; }
		}

		protected sealed override void OnPaint(PaintEventArgs e)
		{
			// The bitmap is kept between paints, so regions outside the clip keep the previous
			// frame. Example: a resize from 200x100 to 300x100 disposes the old bitmap and
			// allocates a new one.
			if (offscreenBitmap == null || offscreenBitmap.Size != ClientRectangle.Size)
			{
				if (offscreenBitmap != null)
					offscreenBitmap.Dispose();

				offscreenBitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height, PixelFormat);
			}

			using (Graphics graphics = Graphics.FromImage(offscreenBitmap))
			{
				// The clip limits Paint to the invalidated area, which is the same rectangle
				// copied to the screen below.
				graphics.Clip = new Region(e.ClipRectangle);

				try
				{
					DrawingContext context = new DrawingContext(graphics, offscreenBitmap);
					Paint(context);
				}
				catch (Exception ex)
				{
					// A failing Paint is logged, and black is painted instead of a partial frame.
					CrashReporter.LogException(ex, "Drawing");
					// Let's clear the screen here instead.
					graphics.Clear(Color.Black);
				}
			}

			// The source and destination rectangles are the same, so bitmap pixels land at
			// matching screen positions.
			e.Graphics.DrawImage(offscreenBitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, GraphicsUnit.Pixel);
		}

		protected virtual void Paint(DrawingContext context)
		{
		}
	}
}
