using System.Windows.Forms;
using Graphics=System.Drawing.Graphics;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using System;
using System.Drawing.Text;
using Garvelix.PelroZo.Navigation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Drawing
{
	public class PrintingOptions
	{
		private static PrintingOptions screen;
		
		private string fontName = "Tahoma";
		private float fontSize = 9.0f;
						
		public PrintingOptions() {}

		public static PrintingOptions Screen
		{
			get
			{
				// A new instance is returned on each call while the screen field is null, so
				// changes to it are not kept.
				if (screen == null)
					return new PrintingOptions()
					{
						FontName = FontSizing.ReadingFontFamily,
						FontSize = 11.0f
						// Not bolded, normal
					};
				else
					return screen;
			}
		}

		public float GetFontSizeForPrinting(Rectangle marginBounds)
		{
			// Scales by the longer page side, so the result is the same for portrait and
			// landscape. For example, a side of 1476 doubles a 9-point font to 18.
			float printPage = Math.Max(marginBounds.Width, marginBounds.Height);
			float factor = printPage / 738.0f;	/* Factor of 738 obtained by printing a fixed size
												 * page and measuring the pixels in the printer's
												 * page when printing at normal scaling */
			return fontSize * factor;
		}

		#region Properties

		public string FontName
		{
			get { return fontName; }
			set { fontName = value; }
		}

		public float FontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}

		#endregion
	}
}
