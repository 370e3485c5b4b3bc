#region Using statements

using System;
using System.Drawing;
using System.Drawing.Imaging;

using Garvelix.PelroZo.Drawing;

#endregion Using statements

namespace Garvelix.PelroZo.Drawing
{
	internal class ColorUtility
	{
		#region Standard Colours

		public static readonly Color Black = FromArgb(0, 0, 0);
		public static readonly Color White = FromArgb(255, 255, 255);
		public static readonly Color Transparent = FromArgb(0, 255, 255, 255);
		public static readonly Color Blue = FromArgb(0, 0, 255);
		public static readonly Color DarkBlue = FromArgb(0, 0, 139);
		public static readonly Color DarkGreen = FromArgb(0, 100, 0);
		public static readonly Color Lime = FromArgb(0, 255, 0);
		public static readonly Color Red = FromArgb(255, 0, 0);
		public static readonly Color Green = FromArgb(0, 128, 0);
		public static readonly Color Yellow = FromArgb(255, 255, 0);
		public static readonly Color Magenta = FromArgb(255, 0, 255);
		public static readonly Color Gray = FromArgb(128, 128, 128);
		public static readonly Color Orange = FromArgb(255, 165, 0);
		public static readonly Color Brown = FromArgb(165, 42, 42);
		public static readonly Color Cyan = FromArgb(0, 255, 255);


		#endregion Standard Colours

		#region FromArgb

		/// <summary>
		/// Converts an RGB Colour
		/// </summary>
		/// <param name="r">The R component</param>
		/// <param name="g">The G component</param>
		/// <param name="b">The B component</param>
		/// <returns>A Colour</returns>
		public static Color FromArgb(Int32 r, Int32 g, Int32 b)
		{
			return Color.FromArgb(r, g, b);
		}

		public static Color FromArgb(int alpha, Color color)
		{
			// Each component must be within 0 to 255. They are shifted unmasked, so larger values
			// spill into the neighbouring byte. An alpha of 128 or more gives a negative int,
			// which Color.FromArgb(int) accepts.
			int colorValue = (alpha << 24) | (color.R << 16) | (color.G << 8) | (color.B);
			return Color.FromArgb(colorValue);
		}

		public static Color FromArgb(int alpha, int r, int g, int b)
		{
			int colorValue = (alpha << 24) | (r << 16) | (g << 8) | (b);
			return Color.FromArgb(colorValue);
		}

		#endregion FromArgb

		#region Build colour bitmaps

		public static Bitmap CreateDoubleLinearGradientBitmap(int size, Color c1, Color c2, Color c3, Color c4)
		{
			Bitmap gradient = new Bitmap(1, size);
			using (Graphics g = Graphics.FromImage(gradient))
			{
				// bitmap gradient from Top to Centre
				using (Bitmap topCenter = CreateLinearGradientBitmap(size/2, false, c1, c2))
				{
					using (Bitmap centerBottom = CreateLinearGradientBitmap(size/2, false, c3, c4))
					{
						g.DrawImage(topCenter, 0, 0);
						// The bottom half is stretched into size - size/2 rows so odd sizes leave
						// no gap. For size 9, the top 4 rows are copied and the 4-row bottom
						// gradient fills rows 4 to 8.
						g.DrawImage(centerBottom, new Rectangle(0, size/2, 1, size-size/2), new Rectangle(0,0, centerBottom.Width, centerBottom.Height), GraphicsUnit.Pixel);
					}
				}
			}
			return gradient;
		}

		public static unsafe Bitmap CreateLinearGradientBitmap(int size, bool horizontal, Color startColor, Color endColor)
		{
			Bitmap bmp = new Bitmap(horizontal ? size : 1, horizontal ? 1 : size, NativeSupport.DisplayPixelFormat);
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, NativeSupport.DisplayPixelFormat);

			// Pixels per unit of channel change. When both ends share a channel value, the divisor
			// is zero and the double result is infinity, so i/delta is 0 and that channel stays
			// constant. For 0 to 255 over 256 pixels, the last pixel gets 254, so the end colour
			// itself is never drawn.
			double deltaRed = (double)size / (double)(endColor.R - startColor.R);
			double deltaGreen = (double)size / (double)(endColor.G - startColor.G);
			double deltaBlue = (double)size / (double)(endColor.B - startColor.B);
			if (horizontal)
			{
				for (int i = 0; i < size; i++)
				{
					int red = Math.Max(Math.Min(startColor.R + (int)((double)i / deltaRed), 255), 0);
					int green = Math.Max(Math.Min(startColor.G + (int)((double)i / deltaGreen), 255), 0);
					int blue = Math.Max(Math.Min(startColor.B + (int)((double)i / deltaBlue), 255), 0);
					NativeSupport.WriteDisplayPixel(data, i, 0, red, green, blue);
				}
			}
			else
			{
				for (int i = 0; i < size; i++)
				{
					int red = Math.Max(Math.Min(startColor.R + (int)((double)i / deltaRed), 255), 0);
					int green = Math.Max(Math.Min(startColor.G + (int)((double)i / deltaGreen), 255), 0);
					int blue = Math.Max(Math.Min(startColor.B + (int)((double)i / deltaBlue), 255), 0);
					NativeSupport.WriteDisplayPixel(data, 0, i, red, green, blue);
				}
			}

			// The bitmap must be unlocked before it is returned and drawn.
			bmp.UnlockBits(data);
			return bmp;
		}

		public static void DrawGradient(Graphics graphics, Bitmap gradient, Rectangle bounds)
		{
			graphics.DrawImage(gradient, bounds, new Rectangle(0, 0, gradient.Width, gradient.Height), GraphicsUnit.Pixel);
		}

		#endregion Build colour bitmaps

		// Converts a colour from RGB to HSV
		// In: color in RGB, Out: color in HSV
		internal static Hsv ColorToHsv(Color color)
		{
			double hue;
			double saturation;
			double value;

			double r = (double)color.R / 0xFF;
			double g = (double)color.G / 0xFF;
			double b = (double)color.B / 0xFF;
			double max = Math.Max(Math.Max(r, g), b);
			double min = Math.Min(Math.Min(r, g), b);

			value = max;

			double delta = max - min;

			if (max == 0 || delta == 0)
			{
				// R, G, and B must be 0, or all the same.
				// In this case, S is 0, and H is undefined.
				// Using H = 0 is as good as any...
				hue = 0;
				saturation = 0;
			}
			else
			{
				saturation = delta / max;
				if (r == max)
				{
					// Between Yellow and Magenta
					hue = (g - b) / delta;
				}
				else if (g == max)
				{
					// Between Cyan and Yellow
					hue = 2 + (b - r) / delta;
				}
				else
				{
					// Between Magenta and Cyan
					hue = 4 + (r - g) / delta;
				}
			}
			// Scale Hue to be between 0 and 360.
			hue *= 60;
			// A negative hue comes from the red-max branch when blue exceeds green.
			if (hue < 0)
			{
				hue = hue + 360;
			}

			// Hue is stored on the same 0-255 scale as saturation and value, not in degrees. For
			// example, green at 120 degrees becomes 85. The casts truncate, so a round trip
			// through HsvToColor can drift by one step.
			return new Hsv((int)(hue/360*0xFF), (int)(saturation*0xFF), (int)(value*0xFF));
		}

		// Converts a color from HSV to RGB
		// In: color in HSV, Out: color in RGB
		internal static Color HsvToColor(Hsv HSV)
		{
			double r = 0;
			double g = 0;
			double b = 0;

			// Expects Hue between 0 and 255. The modulo folds 255 (360 degrees) back to 0, so
			// sectorNumber stays between 0 and 5 and every case of the switch is reachable.
			double hue = ((double)HSV.Hue) / 0xFF * 360 % 360;
			double saturation = (double)HSV.Saturation/0xFF;
			double value = (double)HSV.Value/0xFF;

			if (saturation == 0)
			{
				// If s is 0, all colors are the same.
				// This is some flavor of gray.
				r = value;
				g = value;
				b = value;						  
			}
			else
			{
				double p;
				double q;
				double t;
 
				double fractionalSector;
				int sectorNumber;
				double sectorPos;

				// The color wheel consists of 6 sectors.
				// Figure out which sector you're in.
				sectorPos = hue / 60;
				sectorNumber = (int)(Math.Floor(sectorPos));
 
				// get the fractional part of the sector 
				// (that is, how many degrees into the sector
				// you are).
				fractionalSector = sectorPos - sectorNumber;

				// Calculate values for the three axes
				// of the color.
				p = value * (1 - saturation);
				q = value * (1 - (saturation * fractionalSector));
				t = value * (1 - (saturation * (1 - fractionalSector)));

				// Assign the fractional colors to r, g, and b
				// based on the sector the angle is in.
				switch (sectorNumber)
				{
					case 0:
						r = value;
						g = t;
						b = p;
						break;
					case 1:
						r = q;
						g = value;
						b = p;
						break;
					case 2:
						r = p;
						g = value;
						b = t;
						break;
					case 3:
						r = p;
						g = q;
						b = value;
						break;
					case 4:
						r = t;
						g = p;
						b = value;
						break;
					case 5:
						r = value;
						g = p;
						b = q;
						break;
				}
			}  
		    
			// return a Color structure based on the values of r, g, and b.
			// Multiply each value by 0xff, which is the range of an RGB component.
			int red = Math.Max(Math.Min((int)(r*0xFF), 0xFF), 0x00);
			int green = Math.Max(Math.Min((int)(g*0xFF), 0xFF), 0x00);
			int blue = Math.Max(Math.Min((int)(b*0xFF), 0xFF), 0x00);
			return FromArgb(red, green, blue);
		}
		
		public static Color InterpolateColors(Color color1, Color color2, float percentage)
		{
			// Out-of-range percentages are clamped, so the result always lies between the two
			// colours.
			if (percentage < 0)
			{
				percentage = 0;
			}
			else if (percentage > 1)
			{
				percentage = 1;
			}
			
			double red1 = (double)color1.R/(double)255;
			double green1 = (double)color1.G/(double)255;
			double blue1 = (double)color1.B/(double)255;

			double red2 = (double)color2.R/(double)255;
			double green2 = (double)color2.G/(double)255;
			double blue2 = (double)color2.B/(double)255;

			// Convert.ToByte rounds half to even instead of truncating. Blending 0 and 255 at 0.5
			// gives 127.5, which becomes 128. Alpha is not carried over, so the result is opaque.
			byte red = Convert.ToByte((red1 + (red2 - red1)*percentage)*255);
			byte green = Convert.ToByte((green1 + (green2 - green1)*percentage)*255);
			byte blue = Convert.ToByte((blue1 + (blue2 - blue1)*percentage)*255);
			
			return Color.FromArgb(red, green, blue);
		}
		
		/// <summary>
		/// Takes a colour and just increases or decreases the 'Value' in the HSV scale
		/// </summary>
		/// <param name="baseColor">the base color to start with</param>
		/// <param name="factor">the increase/decrease factor ( -255 to +255 )</param>
		/// <returns>the new color</returns>
		public static Color AdjustColorBrightness(Color baseColor, Int32 factor)
		{
			// to hsv
			Hsv hsv = ColorToHsv(baseColor);
			// adjust it
			hsv.Value += factor;
			// Clamped after adding the factor, so any factor is accepted and saturates at black or
			// full brightness.
			hsv.Value = Math.Min(hsv.Value, 255);
			hsv.Value = Math.Max(hsv.Value, 0);

			// back to RGB
			Color adjusted = HsvToColor(hsv);

			// copy previous alpha
			adjusted = ColorUtility.FromArgb(baseColor.A, adjusted);

			// return it
			return adjusted;
		}
	
		public static int GetColorBrightness(Color color)
		{
			// Equals the HSV value on the 0-255 scale, without the conversion.
			return Math.Max( Math.Max(color.R, color.G), color.B);
		}
		
		public static String GetHtmlColor(Color color)
		{
			// Produces #RRGGBB. Alpha is left out.
			return "#" + 
				color.R.ToString("X2") +
				color.G.ToString("X2") +
				color.B.ToString("X2");
		}
	}
}

#region Structs

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// All three fields use a 0-255 range, including Hue.
	/// </summary>
	internal struct Hsv
	{
		public Int32 Hue;
		public Int32 Saturation;
		public Int32 Value;

		public Hsv(Int32 hue, Int32 saturation, Int32 value)
		{
			this.Hue = hue;
			this.Saturation = saturation;
			this.Value = value;
		}
	}
}

#endregion Structs
