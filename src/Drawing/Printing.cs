using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// What printed pages have in common.
	/// </summary>
	internal static partial class Printing
	{
		/// <summary>
		/// The background of every other table row or column on paper, light enough for black
		/// text and for printers that print it as a grey.
		/// </summary>
		public static readonly Color AlternateRowColor = Color.FromArgb(235, 235, 235);
	}
}
