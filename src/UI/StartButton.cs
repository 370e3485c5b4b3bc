using System;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Class representing the start button. Clicking on it displays a menu of the main applications.
	/// </summary>
	class StartButton : Control
	{
		#region Initialisation
		/// <summary>
		/// Class constructor.
		/// </summary>
		public StartButton()
		{
			this.BackColor = Color.Black;
		}

		/// <summary>
		/// The start image is loaded once and shared by every start button.
		/// </summary>
		static StartButton()
		{
			// A missing or unreadable resource leaves startImage null, and the button falls back
			// to a drawn blue circle with an "S".
			try
			{
				startImage = new Bitmap(
					typeof(StartButton).Assembly.GetManifestResourceStream(
						"Garvelix.PelroZo.Resources.start.bmp"));
			}
			catch
			{
				// The resource isn't there. So use the fallback form of drawing.
			}
		}
		#endregion

		#region Drawing
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// The drawing depends on the client size, so a resize must repaint it.
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			this.DrawStartButton(e.Graphics, this.ClientRectangle);
		}

		/// <summary>
		/// Draws the start button.
		/// </summary>
		/// <param name="graphics">The graphics to draw to.</param>
		/// <param name="startBounds">The bounds of the area in which to draw the start button.</param>
		private void DrawStartButton(Graphics graphics, Rectangle startBounds)
		{
			// The value is half the shorter side, so it is really a radius, and the square drawn
			// is centred and as large as fits. For example, a 100x60 area gives 30, which makes a
			// 60x60 square starting at (20, 0).
			int startButtonDiameter = Math.Min(startBounds.Width, startBounds.Height) / 2;
			Rectangle buttonArea = new Rectangle(
				startBounds.X + startBounds.Width / 2 - startButtonDiameter,
				startBounds.Y + startBounds.Height / 2 - startButtonDiameter,
				startButtonDiameter * 2,
				startButtonDiameter * 2);

			// The whole image is scaled into the square, whatever its own size.
			if(startImage != null)
				graphics.DrawImage(startImage, buttonArea,
					new Rectangle(0, 0, startImage.Width, startImage.Height), GraphicsUnit.Pixel);
			else
			{
				using(Brush brush = new SolidBrush(Color.FromArgb(70, 129, 207)))
					graphics.FillEllipse(brush, buttonArea);
				// A font is created and disposed on each paint.
				using(Font sFont = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(16), FontStyle.Regular))
					IndependentText.DrawText(graphics, "S", sFont, buttonArea,
						TextFormattingInformation.CentreCentreTextFormat, Color.White);
			}
		}

		static Image startImage = null;
		#endregion
	}
}
