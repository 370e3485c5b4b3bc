using System.Drawing;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Per-device drawing styles, fixed once in the static constructor from the hardware type and
	/// shared by every list, menu and button drawn afterwards.
	/// </summary>
	static class PelroZoUIDrawing
	{
		/// <summary>
		/// The mobile and PC types get the shiny gradient look; every other hardware type gets
		/// flat, single-colour fills, and it stays that way for the life of the process.
		/// </summary>
		static PelroZoUIDrawing()
		{
			switch(PelroZoHardware.HardwareType)
			{
				case PelroZoHardwareType.MobileSD:
				case PelroZoHardwareType.MobileMD:
				case PelroZoHardwareType.PC:
					// Shiny mode switches the buttons to their six-colour form and turns on the
					// bevel on scrollbar thumbs.
					shinyDrawing = true;
					listItemSelectedColor = Color.White;
					// A non-empty shadow colour is what turns on the drop shadow in
					// DrawListItemText.
					listItemSelectedShadowColor = Color.FromArgb(64, 64, 64);
					listItemSelectionTopBorderColor = Color.FromArgb(80, 150, 0);
					listItemSelectionBottomBorderColor = Color.FromArgb(63, 119, 0);
					listItemSelectionBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(30,
						Color.FromArgb(177, 227, 122), Color.FromArgb(128, 208, 35),
						Color.FromArgb(107, 201, 0), Color.FromArgb(107, 201, 0));
					menuItemBackgroundBitmap = ColorUtility.CreateLinearGradientBitmap(30, false,
						Color.FromArgb(40, 40, 40), Color.FromArgb(0, 0, 0));
					break;
				default:
					shinyDrawing = false;
					listItemSelectedColor = Color.White;
					// Empty here means selected list text is drawn with no drop shadow.
					listItemSelectedShadowColor = Color.Empty;
					listItemSelectionTopBorderColor = Color.Blue;
					// The bottom border repeats the top colour so the selection looks like one
					// solid block.
					listItemSelectionBottomBorderColor = listItemSelectionTopBorderColor;
					// Passing the same colour four times gives a gradient bitmap with no visible
					// gradient, so the drawing code can stay the same in both modes.
					listItemSelectionBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(30,
						listItemSelectionTopBorderColor, listItemSelectionTopBorderColor,
						listItemSelectionTopBorderColor, listItemSelectionTopBorderColor);
					menuItemBackgroundBitmap = ColorUtility.CreateLinearGradientBitmap(30, false,
						Color.Black, Color.Black);
					break;
			}
		}

		/// <summary>
		/// Draws a thumb on a scrollbar.
		/// </summary>
		/// <param name="graphics">The graphics to use.</param>
		/// <param name="bounds">The bounds of the thumb.</param>
		public static void DrawScrollBarThumb(Graphics graphics, Rectangle bounds)
		{
			Color baseColor = Color.DarkSlateBlue;
			
			if(!ShinyDrawing)
			{
				using(Brush brush = new SolidBrush(baseColor))
					graphics.FillRectangle(brush, bounds);
			}
			else
			{
				// The fill is shrunk by one pixel on each side so the bevel lines drawn below sit
				// around it, not on top of it.
				bounds.Inflate(-1, -1);
				using(Brush brush = new SolidBrush(baseColor))
					graphics.FillRectangle(brush, bounds);
				// Restore the full bounds, since the bevel is drawn on the outer edge.
				bounds.Inflate(1, 1);

				// A lighter top-left and darker bottom-right give the raised look.
				Color topColor = ColorUtility.AdjustColorBrightness(baseColor, 50);
				Color bottomColor = ColorUtility.AdjustColorBrightness(baseColor, -30);

				// The top line ends at bounds.Right rather than Right - 1, so it reaches one pixel
				// past the right edge where the bottom pen's vertical line is drawn.
				using(Pen topPen = new Pen(topColor))
					graphics.DrawLines(topPen,
						new Point[]
						{
							new Point(bounds.X, bounds.Bottom - 1),
							new Point(bounds.X, bounds.Y),
							new Point(bounds.Right, bounds.Y)
						});

				using(Pen bottomPen = new Pen(bottomColor))
					graphics.DrawLines(bottomPen,
						new Point[]
						{
							new Point(bounds.X, bounds.Bottom - 1),
							new Point(bounds.Right - 1, bounds.Bottom - 1),
							new Point(bounds.Right - 1, bounds.Y)
						});
			}
		}


		/// <summary>
		/// The button factories differ only in their palettes: the shiny form passes six colours,
		/// the flat form three.
		/// </summary>
		public static SkdColorButton CreateOrangeButton(string text)
		{
			SkdColorButton button = new SkdColorButton();
			// The flat palette reuses the last two colours of the shiny one, so both modes share
			// the same light and dark edge colours.
			if(shinyDrawing)
				button.SetColors(Color.FromArgb(255, 219, 192), Color.FromArgb(255, 144, 55), Color.FromArgb(255, 121, 3),
					Color.FromArgb(255, 185, 11), Color.FromArgb(255, 237, 224), Color.FromArgb(193, 94, 19));
			else
				button.SetColors(Color.FromArgb(255, 119, 10), Color.FromArgb(255, 237, 224), Color.FromArgb(193, 94, 19));
			button.ForeColor = Color.White;
			button.Text = text;
			return button;
		}

		public static SkdColorButton CreateGreenButton(string text)
		{
			SkdColorButton button = new SkdColorButton();
			if(shinyDrawing)
				button.SetColors(Color.FromArgb(193, 230, 196), Color.FromArgb(68, 182, 61), Color.FromArgb(23, 162, 11),
					Color.FromArgb(24, 208, 14), Color.FromArgb(215, 229, 216), Color.FromArgb(17, 112, 8));
			else
				button.SetColors(Color.FromArgb(19, 161, 15), Color.FromArgb(215, 229, 216), Color.FromArgb(17, 112, 8));
			button.ForeColor = Color.White;
			button.Text = text;
			return button;
		}

		public static SkdColorButton CreateRedButton(string text)
		{
			SkdColorButton button = new SkdColorButton();
			if(shinyDrawing)
				button.SetColors(Color.FromArgb(251, 195, 198), Color.FromArgb(241, 63, 63), Color.FromArgb(208, 20, 21),
					Color.FromArgb(237, 34, 37), Color.FromArgb(249, 219, 221), Color.FromArgb(150, 34, 36));
			else
				button.SetColors(Color.FromArgb(195, 19, 21), Color.FromArgb(249, 219, 221), Color.FromArgb(150, 34, 36));
			button.ForeColor = Color.White;
			button.Text = text;
			return button;
		}

		public static SkdColorButton CreateBlueButton(string text)
		{	
			SkdColorButton button = new SkdColorButton();
			if(shinyDrawing)
				button.SetColors(Color.FromArgb(183, 197, 223), Color.FromArgb(56, 124, 209), Color.FromArgb(9, 96, 202),
					Color.FromArgb(60, 196, 255), Color.FromArgb(199, 207, 221), Color.FromArgb(6, 73, 160));
			else
				button.SetColors(Color.FromArgb(7, 91, 207), Color.FromArgb(199, 207, 221), Color.FromArgb(6, 73, 160));
			button.ForeColor = Color.White;
			button.Text = text;
			return button;
		}
		
		/// <summary>
		/// Draws a background for a menu item.
		/// </summary>
		/// <param name="graphics">The graphics to draw with.</param>
		/// <param name="bounds">The region to fill.</param>
		public static void DrawMenuItemBackground(Graphics graphics, Rectangle bounds)
		{
			ColorUtility.DrawGradient(graphics, menuItemBackgroundBitmap, bounds);
		}

		private static bool shinyDrawing;
		/// <summary>
		/// True if the 'shiny' drawing attribute is on. The background and everything else
		/// is varied in small ways in this mode.
		/// </summary>
		public static bool ShinyDrawing
		{
			get { return shinyDrawing; }
		}


		private static Color listItemSelectedShadowColor;
		private static Color listItemSelectedColor;
		private static Color listItemSelectionTopBorderColor;
		private static Color listItemSelectionBottomBorderColor;
		private static Bitmap listItemSelectionBitmap;

		/// <summary>
		/// Draws the selection rectangle of a list item.
		/// </summary>
		/// <param name="graphics">The graphics to use.</param>
		/// <param name="bounds">The bounds of the selected area.</param>
		public static void DrawListItemSelectionRectangle(Graphics graphics, Rectangle bounds)
		{
			// Draw the top-left-to-bottom-left vertical gradient.
			ColorUtility.DrawGradient(graphics, listItemSelectionBitmap, bounds);
			using(Pen topPen = new Pen(listItemSelectionTopBorderColor, 1))
				graphics.DrawLine(topPen, bounds.X, bounds.Y, bounds.Right - 1, bounds.Y);
			using(Pen bottomPen = new Pen(listItemSelectionBottomBorderColor, 1))
				graphics.DrawLine(bottomPen, bounds.X, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
		}

		/// <summary>
		/// Draws an onscreen list item.
		/// </summary>
		/// <param name="graphics">The graphics to use when drawing.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="font">The font to use to draw the text.</param>
		/// <param name="bounds">The bounds of the area in which to draw.</param>
		/// <param name="textFormat">The format in which to draw the text.</param>
		/// <param name="color">The color in which to draw the text.</param>
		/// <param name="selected">True if the item is selected, false otherwise.</param>
		/// <param name="enabled">True if the item is enabled, false otherwise.</param>
		public static void DrawListItemText(Graphics graphics, string text, Font font, Rectangle bounds,
			TextFormattingInformation textFormat, Color color, bool selected, bool enabled)
		{
			// Selected text is always drawn in white, and the enabled flag and the caller's colour
			// are not used for it.
			if(selected)
			{
				// Draw the item in white - possibly with a black drop shadow first.
				if(listItemSelectedShadowColor != Color.Empty)
				{
					// Offset by one pixel to draw the shadow, then put the bounds back for the
					// main text. The shadow uses a fixed grey, not listItemSelectedShadowColor;
					// that field only decides whether a shadow is drawn.
					bounds.Offset(1, 1);
					IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.FromArgb(64, 64, 64));
					bounds.Offset(-1, -1);
				}
				IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.White);
			}
			else
			{
				// Disabled items that aren't selected are greyed out whatever colour is passed in.
				if(!enabled)
					IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.Gray);
				else
					IndependentText.DrawText(graphics, text, font, bounds, textFormat, color);
			}
		}

		private static Bitmap menuItemBackgroundBitmap;
	}
}
