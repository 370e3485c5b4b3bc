namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Sizes shared by on-screen elements, in device pixels.
	/// </summary>
	internal static class UIElementSize
	{
		/// <summary>
		/// The space left between a label's text and its box, 4 pixels at 96 dpi.
		/// </summary>
		public static int StandardPadding
		{
			get { return ScaledRendering.ScaleInt(4); }
		}
	}
}
