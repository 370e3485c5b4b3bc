using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Lets a handler ask for a render-ahead job: the projection to render and the bitmap size.
	/// AheadProjection stays null when nothing should be rendered ahead.
	/// </summary>
	internal class MapRenderAheadEventArgs : EventArgs
	{
		public MercatorProjection AheadProjection;
		public Size PixelSize;
	}
}
