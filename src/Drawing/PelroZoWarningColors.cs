using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// The colours of one kind of warning: a shiny bar filled with a double gradient from
	/// Background1 to Background2 over its top half and Background3 to Background4 over its bottom
	/// half, edged with Border, with Text drawn over it (TextShadow behind it, Color.Empty for
	/// none). Instances are shared from PelroZoColorTable and compared by reference.
	/// </summary>
	internal class PelroZoWarningColors
	{
		private Color text;
		private Color textShadow;
		private Color background1, background2, background3, background4;
		private Color border;

		public PelroZoWarningColors(Color text, Color textShadow, Color background1, Color background2,
			Color background3, Color background4, Color border)
		{
			this.text = text;
			this.textShadow = textShadow;
			this.background1 = background1;
			this.background2 = background2;
			this.background3 = background3;
			this.background4 = background4;
			this.border = border;
		}

		public Color Text
		{
			get { return text; }
		}

		public Color TextShadow
		{
			get { return textShadow; }
		}

		public Color Background1
		{
			get { return background1; }
		}

		public Color Background2
		{
			get { return background2; }
		}

		public Color Background3
		{
			get { return background3; }
		}

		public Color Background4
		{
			get { return background4; }
		}

		public Color Border
		{
			get { return border; }
		}
	}
}
