/*
 * Lets the user draw freehand with the stylus or left mouse button. Each stroke is drawn twice:
 * straight onto the screen so it shows at once, and into an off-screen bitmap that OnPaint copies
 * back whenever the window repaints. A press starts a stroke and stamps a dot, each drag joins the
 * last point to the new one, and release ends the stroke. On closing, the bitmap is handed to a
 * static field that the next instance picks up, so the drawing survives reopening the window.
 */
using Microsoft.WindowsCE.Forms;

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Garvelix.PelroZo;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Window for scribbling freehand notes
	/// </summary>
	internal class NotepadWindow : ScaledUIControl
	{
		private SkdButtonBase clearButton;
		private Container components = null;
		/// <summary>
		/// Last pen position of the current stroke; (-1, -1) means no stroke is in progress, and
		/// OnMouseMove draws nothing while it holds that value.
		/// </summary>
		private PointF lastPoint = new PointF(-1f, -1f);
		private Bitmap bitmap;

		/// <summary>
		/// Shared by all instances: OnClosing writes it and the constructor reads it, so a new
		/// window starts with the previous drawing.
		/// </summary>
		public static Bitmap savedBitmap;
		
		public NotepadWindow()
		{
			InitializeComponent();

			// Create buttons
			clearButton = SkdColorButton.CreateBlue("Clear");
			clearButton.Activate += OnClearButtonActivate;

			// Add buttons, which will automatically unregister the event handlers upon form disposal
			Buttons.AddRange(new SkdButtonBase[] {clearButton});

			bitmap = savedBitmap;
		}

		protected internal override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			savedBitmap = bitmap;
		}

		private void OnClearButtonActivate(object sender, EventArgs e)
		{
			// Clearing drops the bitmap entirely; the next press or drag creates a blank one
			// through EnsureBitmap.
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}

			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (bitmap != null)
			{
				e.Graphics.DrawImage(bitmap, 0, 0);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			if ((e.Button == MouseButtons.Left) && (lastPoint != new PointF(-1f, -1f)))
			{
				EnsureBitmap();

				PointF newPoint = new PointF(e.X, e.Y);

				using (Pen pen = new Pen(SystemColors.WindowText, ScaledRendering.ScaleInt(1)))
				{
					using (Graphics g = CreateGraphics())
					{
						g.DrawLine(pen, lastPoint, newPoint);
					}
					using (Graphics clippingG = Graphics.FromImage(bitmap))
					{
						clippingG.DrawLine(pen, lastPoint, newPoint);
					}
				}

				lastPoint = newPoint;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			if (e.Button == MouseButtons.Left)
			{
				lastPoint = new PointF(-1f, -1f);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			if (e.Button == MouseButtons.Left)
			{
				EnsureBitmap();

				int size = ScaledRendering.ScaleInt(1);

				lastPoint = new PointF(e.X, e.Y);

				using (Brush brush = new SolidBrush(SystemColors.WindowText))
				{
					using (Graphics g = CreateGraphics())
					{
						// size / 2 is integer division, so a size of 1 puts the dot's corner
						// exactly on the point and a size of 3 shifts it back by 1 pixel in each
						// direction.
						g.FillRectangle(brush, lastPoint.X - (size / 2), lastPoint.Y - (size / 2), size, size);
					}
					using (Graphics clippingG = Graphics.FromImage(bitmap))
					{
						clippingG.FillRectangle(brush, lastPoint.X - (size / 2), lastPoint.Y - (size / 2), size, size);
					}
				}
			}
		}

		private void EnsureBitmap()
		{
			// A size mismatch also rebuilds the bitmap, so resizing the window throws away what
			// was drawn; the new bitmap is filled with the window colour to match the background.
			if ((bitmap == null) || (bitmap.Width != ClientRectangle.Width) || (bitmap.Height != ClientRectangle.Height))
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
				bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(SystemColors.Window);
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// NotepadWindow
			// 
			this.AutoScaleDimensions = new SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Name = "NotepadWindow";
			this.Size = new Size(220, 268);
			this.Title = "Notepad";
			this.ResumeLayout( false );

		}
		#endregion
	}
}
