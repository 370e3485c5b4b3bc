/*
 * Defines the PelroZo 3 chart style from PelroZo1ChartRenderer. It changes only the names, the
 * terrain table, one ground-cover brush and the land fill colour.
 */
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using SD = System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Chart renderer for PelroZo 3 charts
	/// </summary>
	class PelroZo3ChartRenderer : PelroZo1ChartRenderer
	{	
		/// <summary>
		/// Only two keys, 10000 and 15000. GetTerrainColors returns this same array whatever the
		/// scale.
		/// </summary>
		private static readonly KeyValuePair<int, SD.Color>[] terrainColors = new KeyValuePair<int, SD.Color>[] {
			new KeyValuePair<int, SD.Color>(10000, ColorUtility.FromArgb(255, 255, 255)),
			new KeyValuePair<int, SD.Color>(15000, ColorUtility.FromArgb(234, 194, 145))};
		
		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;
			switch (type) {
				case GroundCoverType.MisfittingWood:
					// Translucent green at alpha 80. borderPen stays null in this case.
					return new PelroZoSolidBrush(ColorUtility.FromArgb(80,160,225,50));
			}
			return base.CreateGroundCoverBrush(projection, type, out borderPen);
		}


		public override string ShortName {
			get { return "sd3"; }
		}

		public override string FriendlyName {
			get { return "PelroZo 3"; }
		}

		public override KeyValuePair<int, SD.Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}
		
		public override SD.Color LandFillColor
		{
			get {
				// Near-white land fill in place of the base class's value.
				return ColorUtility.FromArgb(250, 250, 250);
			}
		}

	}
}
