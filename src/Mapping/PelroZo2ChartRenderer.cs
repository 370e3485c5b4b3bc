/*
 * Defines the PelroZo 2 chart style on top of PelroZo1ChartRenderer. It overrides only the style's
 * names, its terrain colour table and one ground-cover case; all other drawing comes from the base
 * class.
 */
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using SD = System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Chart renderer for PelroZo 2 charts
	/// </summary>
	class PelroZo2ChartRenderer : PelroZo1ChartRenderer
	{	
		/// <summary>
		/// Nine entries with keys in ascending order up to 15000. GetTerrainColors returns this
		/// same array at every scale.
		/// </summary>
		private static readonly KeyValuePair<int, SD.Color>[] terrainColors = new KeyValuePair<int, SD.Color>[] {
			new KeyValuePair<int, SD.Color>(250, ColorUtility.FromArgb(255, 255, 255)),
			new KeyValuePair<int, SD.Color>(500, ColorUtility.FromArgb(244, 242, 240)),
			new KeyValuePair<int, SD.Color>(1000, ColorUtility.FromArgb(225, 235, 180)),
			new KeyValuePair<int, SD.Color>(3000, ColorUtility.FromArgb(210, 220, 140)),
			new KeyValuePair<int, SD.Color>(5000, ColorUtility.FromArgb(204 , 211 , 107)),
			new KeyValuePair<int, SD.Color>(7500, ColorUtility.FromArgb(234,194,145)),
			new KeyValuePair<int, SD.Color>(10000, ColorUtility.FromArgb(226, 186, 124)),
			new KeyValuePair<int, SD.Color>(12500, ColorUtility.FromArgb(225, 225, 255)),
			new KeyValuePair<int, SD.Color>(15000, ColorUtility.FromArgb(201, 201, 255))};
		
		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;
			switch (type) {
				// MisfittingWood gets no brush in this style. Every other type goes to the base
				// method, which then assigns borderPen.
				case GroundCoverType.MisfittingWood:
					return null;
			}
			return base.CreateGroundCoverBrush(projection, type, out borderPen);
		}


		public override string ShortName {
			get { return "sd2"; }
		}

		public override string FriendlyName {
			get { return "PelroZo 2"; }
		}

		public override KeyValuePair<int, SD.Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}
	}
}
