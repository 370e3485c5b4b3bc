using System;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Lets a handler supply the fonts the overlays are drawn with; the raiser creates defaults when
	/// none is given and disposes the fonts after use.
	/// </summary>
	internal class MapFontsEventArgs : EventArgs
	{
		public MapFonts MapFonts;
	}
}
