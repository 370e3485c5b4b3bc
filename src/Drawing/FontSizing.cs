using System;
using System.Drawing;
using System.Drawing.Text;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// The program's font families and sizes. Sizes are points as they look on a screen whose
	/// dpi is the one the screen reports; ScaleFontSize corrects them when device.xml gives the
	/// device another dpi, so text keeps its physical size like every other scaled size.
	/// </summary>
	internal static class FontSizing
	{
		#region Font types

		/// <summary>
		/// Sizes of the text the user reads in windows, lists and instruments, smallest first.
		/// </summary>
		public enum NormalFontType
		{
			ExtraSmall,
			Small,
			Medium,
			Large,
			ExtraLarge,
			Huge,
			ExtraHuge
		}

		/// <summary>
		/// Sizes of the map's labels.
		/// </summary>
		public enum DetailFontType
		{
			Small,
			Medium,
			Large
		}

		#endregion

		#region Member Variables

		private const string PREFERREDREADINGFONT = "Tahoma";
		private const string PREFERREDSERIFFONT = "Times New Roman";

		// Point sizes, indexed by NormalFontType and DetailFontType.
		private static readonly float[] normalFontSizes = { 7f, 8f, 9f, 10f, 12f, 14f, 18f };
		private static readonly float[] detailFontSizes = { 7f, 8f, 9f };

		private static string readingFontFamily = PREFERREDREADINGFONT;
		private static string serifFontFamily = PREFERREDSERIFFONT;

		#endregion

		#region Families

		/// <summary>
		/// Chooses the font families once at start-up: the preferred ones where the device has
		/// them installed, otherwise its own sans serif and serif families. Fonts are looked up
		/// by family name, so only installed ones count; the data folder adds none.
		/// </summary>
		public static void ConfigureFonts(string dataFolder)
		{
			using (InstalledFontCollection installed = new InstalledFontCollection())
			{
				readingFontFamily = ChooseFamily(PREFERREDREADINGFONT, FontFamily.GenericSansSerif, installed);
				serifFontFamily = ChooseFamily(PREFERREDSERIFFONT, FontFamily.GenericSerif, installed);
			}
		}

		private static string ChooseFamily(string preferred, FontFamily fallback, FontCollection installed)
		{
			foreach (FontFamily family in installed.Families)
			{
				if (string.Compare(family.Name, preferred, StringComparison.OrdinalIgnoreCase) == 0)
					return family.Name;
			}
			return fallback.Name;
		}

		/// <summary>
		/// The family of all reading text.
		/// </summary>
		public static string ReadingFontFamily
		{
			get { return readingFontFamily; }
		}

		/// <summary>
		/// The family of serif text, e.g. the map's water labels.
		/// </summary>
		public static string SerifFontFamily
		{
			get { return serifFontFamily; }
		}

		#endregion

		#region Sizes

		/// <summary>
		/// A point size corrected for the device's dpi, e.g. 9 points stays 9 when the device's
		/// dpi is the screen's and becomes 18 when device.xml gives twice the screen's dpi.
		/// </summary>
		public static float ScaleFontSize(float size)
		{
			return size * ScaledRendering.DotsPerInch / ScaledRendering.SystemDotsPerInch;
		}

		public static float GetNormalFontSize(NormalFontType fontType)
		{
			return ScaleFontSize(normalFontSizes[(int)fontType]);
		}

		public static float GetDetailFontSize(DetailFontType fontType)
		{
			return ScaleFontSize(detailFontSizes[(int)fontType]);
		}

		#endregion

		#region Creation

		public static Font CreateReadingFont(NormalFontType fontType)
		{
			return CreateReadingFont(fontType, FontStyle.Regular);
		}

		public static Font CreateReadingFont(NormalFontType fontType, FontStyle style)
		{
			return CreateReadingFont(GetNormalFontSize(fontType), style);
		}

		/// <summary>
		/// A reading font of a size already scaled, e.g. from GetNormalFontSize or ScaleFontSize.
		/// </summary>
		public static Font CreateReadingFont(float size, FontStyle style)
		{
			return new Font(ReadingFontFamily, size, style);
		}

		/// <summary>
		/// The font of button captions.
		/// </summary>
		public static Font CreateButtonFont(NormalFontType fontType, FontStyle style)
		{
			return CreateReadingFont(fontType, style);
		}

		/// <summary>
		/// A bold font of the same family and size as the given one.
		/// </summary>
		public static Font CreateBoldFont(Font font)
		{
			return new Font(font.Name, font.Size, font.Style | FontStyle.Bold);
		}

		#endregion
	}
}
