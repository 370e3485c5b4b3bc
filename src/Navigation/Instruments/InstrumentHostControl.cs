/*
 * Windows Forms control that wraps one instrument. It paints by calling the instrument's Draw over
 * the client area and invalidates itself on resize or when the instrument asks for a redraw. A
 * left-button press followed by a nearby release becomes the instrument's NotifyClick. The control
 * owns the instrument and disposes it with itself. GetRequiredSize queries the instrument and
 * caches the result as DesiredSize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// A control to host an instrument background, contents and border outside the DSI
	/// </summary>
	internal class InstrumentHostControl : DoubleBufferedControl
	{
		InstrumentBase instrument;

		Point mouseDownPoint;
		Size desiredSize;

		public InstrumentHostControl(InstrumentBase instrument)
		{
			this.instrument = instrument;
			EnableGestures = true;
			MoveGestureType = UI.MoveGestureType.Flick;

			instrument.RedrawRequested += new EventHandler(OnRedrawRequested);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				instrument.Dispose();
			}

			base.Dispose(disposing);
		}
		
		public InstrumentBase Instrument
		{
			get
			{
				return instrument;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			Invalidate();
		}

		private void OnRedrawRequested(object sender, EventArgs e)
		{
			Invalidate();
		}
		
		protected override void Paint(DrawingContext context)
		{
			instrument.Draw(context, ClientRectangle);
		}

		/// <summary>
		/// The press point is stored so OnMouseUp can tell a tap from a drag.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				mouseDownPoint = new Point(e.X, e.Y);
			}
		}

		/// <summary>
		/// A click counts only if the release lands within ±0.25 inch of the press. At 96 DPI that
		/// is a 48×48 square centred on the press point.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (e.Button == MouseButtons.Left)
			{
				Rectangle dragRectangle = CreateDragRectangle();
				if (dragRectangle.Contains(e.X, e.Y))
				{
					instrument.NotifyClick();
				}
			}
		}

		private Rectangle CreateDragRectangle()
		{
			int size = (int)(ScaledRendering.DotsPerInch * 0.25);
			return new Rectangle(mouseDownPoint.X - size, mouseDownPoint.Y - size, size * 2, size * 2);
		}

		/// <summary>
		/// This stays 0×0 until GetRequiredSize has been called.
		/// </summary>
		public Size DesiredSize
		{
			get
			{
				return desiredSize;
			}
		}

		public Size GetRequiredSize(Graphics graphics)
		{
			desiredSize = instrument.GetRequiredSize(graphics);
			return desiredSize;
		}
	}
}
