using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Turns the sizes the program is written in into device pixels. Pixel sizes in the code are
	/// those of a 96 dpi screen (the designer's AutoScaleDimensions); millimetres and inches are
	/// physical sizes. The device's dots per inch come from the screen unless device.xml gives
	/// them (see SetDpi).
	/// </summary>
	internal static class ScaledRendering
	{
		#region Member Variables

		/// <summary>
		/// The dpi that the pixel sizes written in the code assume.
		/// </summary>
		private const int REFERENCEDPI = 96;

		/// <summary>
		/// The smallest area a finger can comfortably hit, in inches.
		/// </summary>
		private const float HITTESTINCHES = 0.33f;

		/// <summary>
		/// A screen whose shorter side is below this many inches is a phone's.
		/// </summary>
		private const float PHONESCREENINCHES = 2.0f;

		private static int dotsPerInch;
		private static int systemDotsPerInch;

		#endregion

		#region Dpi

		/// <summary>
		/// Sets the device's dots per inch, e.g. from the Dpi attribute of device.xml, for screens
		/// that report a wrong value. Every size given afterwards follows it.
		/// </summary>
		public static void SetDpi(int dpi)
		{
			if (dpi <= 0)
				throw new ArgumentOutOfRangeException("dpi");
			dotsPerInch = dpi;
		}

		/// <summary>
		/// The device's dots per inch: the value set by SetDpi, otherwise the screen's own.
		/// </summary>
		public static int DotsPerInch
		{
			get
			{
				if (dotsPerInch == 0)
					dotsPerInch = SystemDotsPerInch;
				return dotsPerInch;
			}
		}

		/// <summary>
		/// The dots per inch the screen reports, which is what fonts given in points are drawn
		/// at. A screen that can't be asked counts as the reference 96 dpi.
		/// </summary>
		internal static int SystemDotsPerInch
		{
			get
			{
				if (systemDotsPerInch == 0)
				{
					try
					{
						using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
						{
							systemDotsPerInch = (int)Math.Round(graphics.DpiX);
						}
					}
					catch (Exception)
					{
						systemDotsPerInch = REFERENCEDPI;
					}
					if (systemDotsPerInch <= 0)
						systemDotsPerInch = REFERENCEDPI;
				}
				return systemDotsPerInch;
			}
		}

		/// <summary>
		/// Device pixels per reference pixel, e.g. 2 at 192 dpi.
		/// </summary>
		public static float Scale
		{
			get { return DotsPerInch / (float)REFERENCEDPI; }
		}

		#endregion

		#region Conversions

		/// <summary>
		/// Scales a size in reference (96 dpi) pixels to whole device pixels, e.g. 4 becomes 8 at
		/// 192 dpi.
		/// </summary>
		public static int ScaleInt(int pixels)
		{
			return (int)Math.Round(pixels * (double)DotsPerInch / REFERENCEDPI);
		}

		/// <summary>
		/// Millimetres to device pixels, rounded to whole pixels.
		/// </summary>
		public static float MM(float mm)
		{
			return (float)Math.Round(MMPrecise(mm));
		}

		/// <summary>
		/// Millimetres to device pixels without rounding, e.g. 25.4 mm is 96 pixels at 96 dpi.
		/// </summary>
		public static float MMPrecise(float mm)
		{
			return MMPrecise(mm, DotsPerInch);
		}

		/// <summary>
		/// Millimetres to pixels at the given dpi, e.g. for a printer.
		/// </summary>
		public static float MMPrecise(float mm, int dpi)
		{
			return mm / 25.4f * dpi;
		}

		/// <summary>
		/// Inches to device pixels.
		/// </summary>
		public static float Inches(float inches)
		{
			return inches * DotsPerInch;
		}

		#endregion

		#region Hit testing

		/// <summary>
		/// The size in device pixels of the smallest area that can be hit with a finger.
		/// </summary>
		public static float HitTestSize
		{
			get { return Inches(HITTESTINCHES); }
		}

		/// <summary>
		/// Grows a rectangle about its centre so that each side is at least HitTestSize; larger
		/// sides are kept.
		/// </summary>
		public static RectangleF EnsureHitTestSize(this RectangleF rect)
		{
			float size = HitTestSize;
			float width = Math.Max(rect.Width, size);
			float height = Math.Max(rect.Height, size);
			return new RectangleF(rect.X + (rect.Width - width) / 2, rect.Y + (rect.Height - height) / 2, width, height);
		}

		#endregion

		#region Screen

		/// <summary>
		/// The shorter side of the screen in inches.
		/// </summary>
		public static float MinimumScreenSizeInches
		{
			get
			{
				Rectangle bounds = Screen.PrimaryScreen.Bounds;
				return Math.Min(bounds.Width, bounds.Height) / (float)DotsPerInch;
			}
		}

		/// <summary>
		/// True on a screen as narrow as a phone's, where text must be kept short.
		/// </summary>
		public static bool IsPhone
		{
			get { return MinimumScreenSizeInches < PHONESCREENINCHES; }
		}

		#endregion

		#region Fonts

		/// <summary>
		/// A font like the given one at another size in points.
		/// </summary>
		public static Font AlterFontSize(Font font, float size)
		{
			return new Font(font.Name, size, font.Style);
		}

		#endregion
	}
}
