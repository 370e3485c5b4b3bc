using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Contains the font styles used in the PelroZo map. These are cached for performance.
	/// </summary>
	internal class MapFonts : IDisposable
	{
		private System.Drawing.Font smallFont, mediumFont, mediumItalicFont, smallItalicFont, mediumBoldFont, largeFont, largeBoldFont, smallBoldFont;
		private Dictionary<PelroZoFontStyle, System.Drawing.Font> fontStyleLookup;
		private float scale;

		/// <summary>
		/// scale multiplies every detail font size. For example, a scale of 2 doubles each point
		/// size given by FontSizing.
		/// </summary>
		public MapFonts(float scale)
		{
			this.scale = scale;
			// These two fonts are created eagerly because their properties have no lazy path. Note
			// that mediumBoldFont uses the Small detail size.
			this.smallItalicFont = new System.Drawing.Font(Garvelix.PelroZo.Drawing.FontSizing.ReadingFontFamily, FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Small) * scale, System.Drawing.FontStyle.Italic);
			this.mediumBoldFont = new System.Drawing.Font(Garvelix.PelroZo.Drawing.FontSizing.ReadingFontFamily, FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Small) * scale, System.Drawing.FontStyle.Bold);

			// The lookup is filled through the properties, so these fonts are created here rather
			// than on first use. Styles not added, such as large bold and small bold, make GetFont
			// throw KeyNotFoundException.
			this.fontStyleLookup = new Dictionary<PelroZoFontStyle, System.Drawing.Font>();
			this.fontStyleLookup[PelroZoFontStyle.Medium] = this.MediumFont;
			this.fontStyleLookup[PelroZoFontStyle.MediumBold] = this.MediumBoldFont;
			this.fontStyleLookup[PelroZoFontStyle.MediumItalic] = this.MediumItalicFont;
			this.fontStyleLookup[PelroZoFontStyle.Small] = this.SmallFont;
			this.fontStyleLookup[PelroZoFontStyle.SmallItalic] = this.SmallItalicFont;
			this.fontStyleLookup[PelroZoFontStyle.Large] = this.LargeFont;
		}

		public MapFonts()
			: this(1f)
		{
		}

		/// <summary>
		/// Gets a font associated with a given style.
		/// </summary>
		/// <param name="fontStyle">The style to get the font for.</param>
		/// <returns>The font.</returns>
		public System.Drawing.Font GetFont(PelroZoFontStyle fontStyle)
		{
			return this.fontStyleLookup[fontStyle];
		}

		/// <summary>
		/// Gets the small bold map font.
		/// </summary>
		/// <value>The small bold map font.</value>
		public System.Drawing.Font SmallBoldFont
		{
			get
			{
				if (this.smallBoldFont == null)
				{
					this.smallBoldFont = new System.Drawing.Font("Tahoma", FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Small) * scale, System.Drawing.FontStyle.Bold);
				}

				return this.smallBoldFont;
			}
		}

		/// <summary>
		/// Gets the large bold map font.
		/// </summary>
		/// <value>The large bold map font.</value>
		public System.Drawing.Font LargeBoldFont
		{
			get
			{
				if (this.largeBoldFont == null)
				{
					// Built from LargeFont, so reading this property also creates the large font
					// if it has not been created yet.
					this.largeBoldFont = FontSizing.CreateBoldFont(this.LargeFont);
				}

				return this.largeBoldFont;
			}
		}

		///<summary>
		/// Gets the large map font.
		///</summary>
		public System.Drawing.Font LargeFont
		{
			get
			{
				if (this.largeFont == null)
				{
					this.largeFont = new System.Drawing.Font("Tahoma", FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Large) * scale, System.Drawing.FontStyle.Regular);
				}

				return this.largeFont;
			}
		}

		///<summary>
		/// Gets the small map font.
		///</summary>
		public System.Drawing.Font SmallFont
		{
			get
			{
				if (this.smallFont == null)
				{
					this.smallFont = new System.Drawing.Font("Tahoma", FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Small) * scale, System.Drawing.FontStyle.Regular);
				}

				return this.smallFont;
			}
		}

		///<summary>
		///Gets the medium map font.
		///</summary>
		public System.Drawing.Font MediumFont
		{
			get
			{
				if (this.mediumFont == null)
				{
					this.mediumFont = new System.Drawing.Font("Tahoma", FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Medium) * scale, System.Drawing.FontStyle.Regular);
				}

				return this.mediumFont;
			}
		}

		///<summary>
		///Gets the medium italic map font.
		///</summary>
		public System.Drawing.Font MediumItalicFont
		{
			get
			{
				if (this.mediumItalicFont == null)
				{
					this.mediumItalicFont = new System.Drawing.Font("Tahoma", FontSizing.GetDetailFontSize(FontSizing.DetailFontType.Medium) * scale, System.Drawing.FontStyle.Italic);
				}

				return this.mediumItalicFont;
			}
		}

		///<summary>
		/// Gets the medium bold map font.
		/// </summary>
		public System.Drawing.Font MediumBoldFont
		{
			get
			{
				return this.mediumBoldFont;
			}
		}

		///<summary>
		/// Gets the small italic map font.
		///</summary>
		public System.Drawing.Font SmallItalicFont
		{
			get
			{
				return this.smallItalicFont;
			}
		}

		/// <summary>
		/// Each lazily created font may still be null, so every field is checked before it is
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			if (this.smallFont != null) this.smallFont.Dispose();
			if (this.mediumFont != null) this.mediumFont.Dispose();
			if (this.smallItalicFont != null) this.smallItalicFont.Dispose();
			if (this.mediumBoldFont != null) this.mediumBoldFont.Dispose();
			if (this.largeFont != null) this.largeFont.Dispose();
			if (this.smallBoldFont != null) this.smallBoldFont.Dispose();
			if (this.mediumItalicFont != null) this.mediumItalicFont.Dispose();
			if (this.largeBoldFont != null) this.largeBoldFont.Dispose();
		}
	}
}
