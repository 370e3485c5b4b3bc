/*
 * Supplies the colours, pens and brushes for a chart styled after French SIA charts, through
 * overrides that the base chart renderer calls while it draws. Airspace outline and fill are
 * chosen by airspace type. Controlled and CTR airspace take their colours from two lookups keyed
 * by classification, which the outline and fill methods share. Temporarily inactive airspace keeps
 * 30% alpha only on the red and blue outlines and the red hatch fills. Colours and the urban-area
 * pen and brush are static, so one instance serves every call.
 */
namespace Garvelix.PelroZo.Mapping {
	using System.Collections.Generic;
	using System.Drawing;
	using Garvelix.Aviation;

	using Garvelix.PelroZo.Drawing;

	internal class FrenchChartRenderer : PelroZo1ChartRenderer {
		/// <summary>
		/// Red is used for restricted, danger and warning outlines and hatches. Blue is used for
		/// Class/TMA outlines and is the default controlled-airspace border.
		/// </summary>
		static readonly Color redColor = ColorUtility.FromArgb (235, 70, 70);
		static readonly Color blueColor = ColorUtility.FromArgb (70, 70, 130);

		static readonly Color seaColor = ColorUtility.FromArgb (179, 229, 251);
		static readonly Color landOutlineColor = ColorUtility.FromArgb (0, 152, 228);
		static readonly Color riverColor = ColorUtility.FromArgb (0, 152, 228);
		static readonly Color radioAidColor = ColorUtility.FromArgb (0, 0, 255);
		static readonly Color obstructionColor = ColorUtility.FromArgb (57, 44, 119);
		static readonly Color obstructionMultipleColor = ColorUtility.FromArgb (128, 128, 128);

		public FrenchChartRenderer () {}

		public override string ShortName {
			get {
				return "frvfr";
			}
		}

		public override string FriendlyName {
			get {
				return "French SIA";
			}
		}

		/// <summary>
		/// Keys ascend from 1000 to 20000. GetTerrainColors returns this same array instance for
		/// every scale, so changing its entries changes them for all later callers.
		/// </summary>
		static readonly KeyValuePair <int, Color> [] terrainColors = new KeyValuePair <int, Color> [] {
			 new KeyValuePair <int, Color> (1000, ColorUtility.FromArgb (250, 250, 250)),
			 new KeyValuePair <int, Color> (2000, ColorUtility.FromArgb (250, 250, 227)),
			 new KeyValuePair <int, Color> (3000, ColorUtility.FromArgb (250, 250, 200)),
			 new KeyValuePair <int, Color> (5000, ColorUtility.FromArgb (250, 234, 162)),
			 new KeyValuePair <int, Color> (8000, ColorUtility.FromArgb (250, 211, 147)),
			 new KeyValuePair <int, Color> (12000, ColorUtility.FromArgb (247, 177, 125)),
			 new KeyValuePair <int, Color> (20000, ColorUtility.FromArgb (215, 233, 237)),
		 };

		 static readonly Color roadColor = ColorUtility.Gray;
		 static readonly Color roadMedianColor = ColorUtility.White;

		 static readonly Color railwayColor = ColorUtility.Black;

		 /// <summary>
		 /// The same brush and pen draw built-up ground cover and town waypoints, so the two always
		 /// match.
		 /// </summary>
		 static readonly PelroZoBrush urbanAreaBrush = new PelroZoSolidBrush (ColorUtility.FromArgb (254, 249, 68));
		 static readonly PelroZoPen urbanAreaPen = new PelroZoPen (ColorUtility.FromArgb (0, 0, 10));

		 /// <summary>
		 /// borderPen starts as null and only BuiltUpArea assigns one. Unlisted types pass the out
		 /// parameter on to the base renderer, which sets it there.
		 /// </summary>
		 public override PelroZoBrush CreateGroundCoverBrush (PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen) {
			 borderPen = null;

			 switch (type) {
			 case GroundCoverType.WoodedArea:
				 return new PelroZoSolidBrush (ColorUtility.FromArgb (201, 221, 108));
			 case GroundCoverType.Lake:
			 case GroundCoverType.Reservoir:
				 return new PelroZoSolidBrush (ColorUtility.FromArgb (185, 232, 250));
			 case GroundCoverType.BuiltUpArea:
				 borderPen = urbanAreaPen;
				 return urbanAreaBrush;
			 default:
				 return base.CreateGroundCoverBrush (projection, type, out borderPen);
			 }

		 }

		 public override bool CanAirspaceBeAggregated (AirspaceEntity airspace) {
			 return false;
		 }

		 public override PelroZoPen CreateAirspaceOutlinePen (AirspaceEntity airspace, float eighthMile) {
			 // The 0.30 factor gives (int)(255 * 0.30) = 76 alpha. Only the red and Class/TMA pens
			 // apply it; the other pens ignore Active.
			 float alpha = airspace.Active == AirspaceActive.TemporarilyInactive ? 0.30f : 1f;

			 switch (airspace.Type) {
			 case AirspaceType.Prohibited:
				 return new PelroZoPen (ColorUtility.Black, eighthMile);

			 case AirspaceType.Restricted:
			 case AirspaceType.Danger:
			 case AirspaceType.Warning:
				 return new PelroZoPen (ColorUtility.FromArgb ((int) (255 * alpha), redColor), eighthMile);

			 case AirspaceType.Controlled:
				 // Controlled borders are 1.33 eighth-miles wide. Class A stays solid and every
				 // other class is dotted. Class G makes the colour lookup throw
				 // NotSupportedException.
				 var pen = new PelroZoPen (GetControlledAirspaceBorderColor (airspace.Classification), eighthMile * 1.33f);
				 if (airspace.Classification != AirspaceClassification.A)
					 pen.DashStyle = PelroZoDashStyle.Dot;
				 return pen;

			 case AirspaceType.Class:
			 case AirspaceType.TMA:
				 return new PelroZoPen (ColorUtility.FromArgb ((int) (255 * alpha), blueColor), eighthMile * 1.33f) { DashStyle = PelroZoDashStyle.Dot };

			 case AirspaceType.CTR:
				 var penB = new PelroZoPen (GetControlledAirspaceBorderColor (airspace.Classification), eighthMile * 1.33f);
				 // The comparison is exact and case-sensitive. Only a SubType of exactly "CTR" is
				 // dashed; other CTR subtypes stay solid.
				 if (airspace.SubType == "CTR")
					 penB.DashStyle = PelroZoDashStyle.Dash;

				 return penB;

			 case AirspaceType.Military:
			 case AirspaceType.Alert:
				 return new PelroZoPen (ColorUtility.Gray, eighthMile);

			 case AirspaceType.Notam:
				 // An airspace typed Notam that is not a Notam object gets a fixed 1-unit pen with
				 // 100 alpha instead of the Notam styling.
				 Notam notam = airspace as Notam;
				 if (notam != null)
					 return CreateNotamPen (notam, eighthMile);
				 else
					 return new PelroZoPen (ColorUtility.FromArgb (100, 140, 0, 139), 1);

			 case AirspaceType.Boundary:
				 PelroZoPen pen1 = new PelroZoPen (ColorUtility.FromArgb (150, ColorUtility.FromArgb (0, 0, 138)), eighthMile);
				 pen1.DashStyle = PelroZoDashStyle.Dash;
				 return pen1;

			 default:
				 // Types not listed get a null pen.
				 return null;
			 }
		 }

		 public override PelroZoBrush CreateAirspaceFillBrush (AirspaceEntity airspace, out AirspaceFillRule fillRule) {
			 // No path in this method reassigns fillRule, so every returned brush is paired with
			 // NeverFill.
			 fillRule = AirspaceFillRule.NeverFill;

			 float alpha = airspace.Active == AirspaceActive.TemporarilyInactive ? 0.30f : 1f;

			 switch (airspace.Type) {
			 case AirspaceType.Prohibited:
				 return null;

			 case AirspaceType.Restricted:
				 // Restricted uses a diagonal cross hatch, while Danger and Warning use a single
				 // upward diagonal. Both have a transparent background, so the underlying map
				 // shows through.
				 return new PelroZoHatchBrush (PelroZoHatchStyle.DiagonalCross, ColorUtility.FromArgb ((int) (255 * alpha), redColor), Color.Transparent);

			 case AirspaceType.Danger:
			 case AirspaceType.Warning:
				 return new PelroZoHatchBrush (PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb ((int) (255 * alpha), redColor), Color.Transparent);

			 case AirspaceType.Controlled:
				 return new PelroZoSolidBrush (GetControlledAirspaceFillColor (airspace.Classification));

			 case AirspaceType.Class:
			 case AirspaceType.TMA:
				 return null;

			 case AirspaceType.CTR:
				 return new PelroZoSolidBrush (GetControlledAirspaceFillColor (airspace.Classification));

			 case AirspaceType.Military:
			 case AirspaceType.Alert:
				 return new PelroZoSolidBrush (ColorUtility.FromArgb (40, ColorUtility.Gray));

			 case AirspaceType.Notam:
				 return ChartRenderer.CreateNotamBrush (airspace as Notam);

			 case AirspaceType.Boundary:
				 return null;

			 default:
				 return null;
			 }
		 }

		 /// <summary>
		 /// Class A and the default use 153 alpha, while D (41) and E (50) are much lighter.
		 /// Unclassified and any unlisted class share the default colour. Class G throws.
		 /// </summary>
		 static Color GetControlledAirspaceFillColor (AirspaceClassification classification) {
			 switch (classification) {
			 case AirspaceClassification.A:
				 return ColorUtility.FromArgb (153, ColorUtility.FromArgb (231, 26, 41));

			 case AirspaceClassification.Unclassified:
			 default:
				 return ColorUtility.FromArgb (153, ColorUtility.FromArgb (49, 48, 123));

			 case AirspaceClassification.D:
				 return ColorUtility.FromArgb (41, ColorUtility.FromArgb (68, 68, 160));

			 case AirspaceClassification.E:
				 return ColorUtility.FromArgb (50, ColorUtility.FromArgb (218, 165, 33));

			 case AirspaceClassification.G:
				 throw new System.NotSupportedException ();
			 }
		 }

		 /// <summary>
		 /// D, Unclassified and any unlisted class fall to the blue border. E reuses the fill
		 /// colour's RGB with full opacity. Class G throws, as in the fill lookup.
		 /// </summary>
		 Color GetControlledAirspaceBorderColor (AirspaceClassification classification) {
			 switch (classification) {
			 case AirspaceClassification.A:
				 return ColorUtility.FromArgb (209, 52, 63);

			 case AirspaceClassification.Unclassified:
			 case AirspaceClassification.D:
			 default:
				 return blueColor;

			 case AirspaceClassification.E:
				 return ColorUtility.FromArgb (218, 165, 33);

			 case AirspaceClassification.G:
				 throw new System.NotSupportedException ();
			 }
		 }

		public override KeyValuePair <int, Color> [] GetTerrainColors (double scale) {
			return terrainColors;
		}
			 
		 public override PelroZoBrush TownWaypointBrush {
			 get {
				 return urbanAreaBrush;
			 }
		 }
		 public override PelroZoPen TownWaypointPen {
			 get {
				 return urbanAreaPen;
			 }
		 }
		 /// <summary>
		 /// Widths scale with the eighth-mile length but have a floor. For example, a median road
		 /// at EighthMile 2 gives max(3, 2.4) = 3, and at EighthMile 5 it gives 6. A plain road at
		 /// EighthMile 5 gives max(1.5, 3.5) = 3.5. Only median roads return a 1-unit white median
		 /// pen; otherwise it is null.
		 /// </summary>
		 public override PelroZoPen CreateRoadPen (Road road, MercatorProjection projection, out PelroZoPen medianPen) {
			 medianPen = null;
			 if (road.Median) {
				 medianPen = new PelroZoPen (roadMedianColor, 1);
				 return new PelroZoPen (roadColor, System.Math.Max (3, projection.EighthMile * 1.2f));
			 }
			 else
				 return new PelroZoPen (roadColor, System.Math.Max (1.5f, projection.EighthMile * 0.7f));
		 }

		 public override Color RailwayColor {
			get {
				return railwayColor;
			}
		}

		public override Color SeaColor {
			get {
				return seaColor;
			}
		}

		public override Color LandOutlineColor {
			get {
				return landOutlineColor;
			}
		}

		public override Color RiverColor {
			get {
				return riverColor;
			}
		}

		/// <summary>
		/// Grey is used where obstructions are grouped as multiple.
		/// </summary>
		public override Color ObstructionMultipleColor {
			get {
				return obstructionMultipleColor;
			}
		}
	}
}
