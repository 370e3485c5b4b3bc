/*
 * Supplies the colours, pens, brushes, waypoint symbols and labels that the base chart renderer
 * asks for, so that a chart is drawn in a DFS-style palette. Each Create method switches on the
 * entity's runtime type, airspace type or classification and returns a drawing object, or null
 * when nothing is to be drawn. The shared state is a set of static readonly colours, plus one
 * urban brush and pen that both ground cover and town waypoints hand out. Inactive airspace is
 * faded by scaling alpha to 30%. Road and railway styling also depends on the projection's scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Chart renderer that gives charts the look of German DFS charts.
	/// </summary>
	internal class GermanDfsChartRenderer : PelroZo1ChartRenderer
	{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the GermanDfsChartRenderer class.
		/// </summary>
		public GermanDfsChartRenderer()
		{
		}

		#endregion

		#region Colours

		/// <summary>
		/// Pink serves both the class A controlled-airspace fill and the fill of ATZCTR airspace
		/// whose SubType is "CTR"; solid blue is the common ink for waypoints, labels and most
		/// airspace outlines.
		/// </summary>
		private static readonly Color pinkColor = ColorUtility.FromArgb(70, 180, 10, 0);
		private static readonly Color solidBlueColor = ColorUtility.FromArgb(230, 0, 0, 168);
		/// <summary>
		/// Half blue is the fill for class G, for unlisted classifications and for radio mandatory
		/// zones, so changing it affects all three.
		/// </summary>
		private static readonly Color halfBlueColor = ColorUtility.FromArgb(80, 0, 70, 255);
		private static readonly Color classAOutlineColor = ColorUtility.FromArgb(237, 132, 20, 84);
		private static readonly Color suaOutlineColor = ColorUtility.FromArgb(219, 0, 48);
		private static readonly Color seaColor = ColorUtility.FromArgb(186, 216, 241);
		private static readonly Color landOutlineColor = ColorUtility.FromArgb(0, 152, 228);
		private static readonly Color riverColor = ColorUtility.FromArgb(0, 159, 199);
		#endregion

		#region Colour Schemes

		/// <summary>
		/// Both stops hold the same near-white colour, so terrain gets one flat tint at any
		/// elevation between the two thresholds.
		/// </summary>
		private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
		{
			new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(250, 250, 250)),
			new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(250, 250, 250))
		};

		#endregion

		#region Look Configuration

		/// <summary>
		/// Roads and road-type railways are drawn in roadColor, while railwayColor reaches railway
		/// pens only through the RailwayColor property.
		/// </summary>
		private static readonly Color roadColor = ColorUtility.FromArgb(255, 0, 0);
		private static readonly Color roadMedianColor = ColorUtility.FromArgb(255, 255, 255);
		private static readonly Color railwayColor = ColorUtility.FromArgb(0, 0, 0);

		/// <summary>
		/// These single instances are shared by built-up ground cover and by town waypoints, which
		/// makes their fill and edge identical.
		/// </summary>
		private static readonly PelroZoBrush urbanBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(248, 204, 0));
		private static readonly PelroZoPen urbanPen = new PelroZoPen(ColorUtility.FromArgb(75, 60, 0));

		public override string ShortName 
		{
			get
			{
				return "dedfs2";
			}
		}

		public override string FriendlyName
		{
			get 
			{
				return "German DFS";
			}
		}

		/// <summary>
		/// Returns false whatever airspace is passed, so each airspace is always treated on its
		/// own.
		/// </summary>
		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			return false;
		}

		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			// Built-up areas and sand or desert set a border pen, while mixed forest keeps this
			// null; other types let the base method assign it.
			borderPen = null;

			switch (type)
			{
				case GroundCoverType.NoncontiguousBuiltupArea:
					borderPen = urbanPen;
					return urbanBrush;

				case GroundCoverType.MixedForest:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(89, 132, 255, 0));

				case GroundCoverType.Sand:
				case GroundCoverType.Desert:
					borderPen = new PelroZoPen(ColorUtility.FromArgb(84, 169, 211));
					return new PelroZoSolidBrush(ColorUtility.FromArgb(161, 207, 230));

				default:
					return base.CreateGroundCoverBrush(projection, type, out borderPen);
			}
		}

		/// <summary>
		/// Only aerodromes, visual and instrument reporting points and radio aids have symbols; any
		/// other waypoint type makes this throw NotSupportedException, so callers must filter
		/// first.
		/// </summary>
		public override PelroZoWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness)
		{
			if (waypoint is Aerodrome)
			{
				PelroZoPen pen = new PelroZoPen(solidBlueColor, outlineThickness);
				// A military-only aerodrome keeps a null brush and gets an outline only, while
				// every other aerodrome is filled white.
				PelroZoBrush brush = null;

				if (((Aerodrome) waypoint).TrafficType != AirfieldPrimaryTrafficType.MilitaryOnly)
				{
					brush = new PelroZoSolidBrush(ColorUtility.White);
				}

				return new PelroZoWaypointSymbol(pen, brush);
			}
			else if (waypoint is VisualReportingPoint)
			{
				return new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor, outlineThickness), (PelroZoBrush) new PelroZoSolidBrush(ColorUtility.White));
			}
			else if (waypoint is InstrumentReportingPoint)
			{
				// Instrument points invert the visual-point scheme, with a white outline over a
				// solid blue fill.
				return new PelroZoWaypointSymbol(new PelroZoPen(ColorUtility.White, outlineThickness), (PelroZoBrush) new PelroZoSolidBrush(solidBlueColor));
			}
			else if (waypoint is RadioAid)
			{
				return new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor, outlineThickness));
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Type checks run top to bottom, so the first match wins, and any entity type not listed,
		/// such as an obstruction or road label that fails its own checks, yields null.
		/// </summary>
		public override PelroZoLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing)
		{
			Aerodrome aerodrome = entity as Aerodrome;
			if (aerodrome != null)
			{
				return CreateAirfieldLabel(aerodrome, solidBlueColor, ColorUtility.White, options, scale, printing);
			}

			ReportingPoint rp = entity as ReportingPoint;
			if (entity is VisualReportingPoint)
			{
				return new PelroZoLabel(rp.ChartName, solidBlueColor, 10, PelroZoFontStyle.MediumBold)
				{
					ShadowColor = ColorUtility.White
				};
			}
			if (entity is InstrumentReportingPoint)
			{
				return new PelroZoLabel(rp.ChartName, solidBlueColor, 10, PelroZoFontStyle.Small)
				{
					ShadowColor = ColorUtility.White
			                         	};
			}

			RadioAid radioAid = entity as RadioAid;
			if (radioAid != null)
			{
				return new PelroZoLabel(radioAid.Identifier, solidBlueColor, 25, PelroZoFontStyle.MediumBold)
				{
					ShadowColor = ColorUtility.White
				};
			}

			Town town = entity as Town;
			if (town != null)
			{
				return new PelroZoLabel(entity.Name, ColorUtility.Black, 30, town.Importance == TownImportance.Primary ? PelroZoFontStyle.MediumBold : PelroZoFontStyle.Small);
			}

			if (entity is UserWaypoint)
			{
				return new PelroZoLabel(entity.Name, ChartRenderer.UserWaypointLabelColor, 15, PelroZoFontStyle.Small)
				{
					ShadowColor = ColorUtility.White
				};
			}

			Obstruction obstruction = entity as Obstruction;
			if (obstruction != null)
			{
				bool showLabel;
				const int TallObstructionPriority = 35;

				// Cables and cable cars need a tighter scale than other obstructions before they
				// are labelled, and every obstruction must be at least 500 high: on screen 250000
				// versus 350000, in print 350000 versus 500000.
				if (obstruction.Type == ObstructionType.Cable || obstruction.Type == ObstructionType.CableCar)
				{
					showLabel = ((!printing && scale <= 250000) || (printing && scale <= 350000)) && obstruction.Height >= 500;
				}
				else
				{
					showLabel = ((!printing && scale <= 350000) || (printing && scale <= 500000)) && obstruction.Height >= 500;
				}

				if (showLabel)
				{
					string label = String.Empty;

					// Large scales show the full formatted altitude; smaller scales show thousands
					// with one decimal in the current culture's format.
					if (scale <= 100000)
					{
						label = FormattingOptions.Default.FormatVerticalDistance(obstruction.Altitude);
					}
					else
					{
						// The altitude is first rounded up to whole hundreds, so 1234 gives
						// Ceiling(12.34) = 13 and then 13 / 10.0 = 1.3, never rounding down.
						int feet = (int)Math.Ceiling(obstruction.Altitude / 100.0);
						label = (feet / 10.0).ToString("f1", System.Globalization.CultureInfo.CurrentCulture);
					}

					return new PelroZoLabel(label, ObstructionColor, TallObstructionPriority, PelroZoFontStyle.Small);
				}

				return null;
			}

			SpotElevation spotElevation = entity as SpotElevation;
			if (spotElevation != null)
			{
				string label = FormattingOptions.Default.FormatVerticalDistance(spotElevation.Elevation, false);
				return new PelroZoLabel(label, ColorUtility.Black, 40, PelroZoFontStyle.Small);
			}

			RoadLabel roadLabel = entity as RoadLabel;
			if (roadLabel != null)
			{
				// Major road classes get white text on a red box with alpha 192 and a red border,
				// railway labels get plain red text, and every other road type yields null.
				switch (roadLabel.Type)
				{
					case RoadType.Motorway:
					case RoadType.Primary:
					case RoadType.MajorRoad:
						return new PelroZoLabel(roadLabel.Label, roadMedianColor, 40, PelroZoFontStyle.Small)
							   	{
							   		BackColor = ColorUtility.FromArgb(192, roadColor),
									BorderColor = roadColor
							   	};
					case RoadType.Railway:
						return new PelroZoLabel(roadLabel.Label, roadColor, 40, PelroZoFontStyle.Small);
				}

				return null;
			}

			PointOfInterest poi = entity as PointOfInterest;
			if (poi != null)
			{
				return new PelroZoLabel(poi.Name, ColorUtility.FromArgb(98, 55, 0), 10, PelroZoFontStyle.SmallItalic);
			}

			return null;
		}

		/// <summary>
		/// Outline width is driven by eighthMile, and for prohibited, ATZ, MATZ, CTA and TMA
		/// airspace the colour's alpha is multiplied by the transparency factor; Danger outlines
		/// ignore the active state.
		/// </summary>
		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			// Inactive airspace keeps 30% of its alpha, so solid blue at 230 becomes (int)(230 *
			// 0.3f) = 69.
			float transparency = airspace.Active == AirspaceActive.No ? 0.3f : 1;
			float lineWidth = eighthMile * 0.8f;

			switch (airspace.Type)
			{
				case AirspaceType.Danger:
					return new PelroZoPen(ColorUtility.Black, eighthMile);

				case AirspaceType.Prohibited:
					return new PelroZoPen(ColorUtility.FromArgb((int) (suaOutlineColor.A * transparency), suaOutlineColor), eighthMile * 1.33f);

				case AirspaceType.ATZ:
				case AirspaceType.MATZ:
					return new PelroZoPen(ColorUtility.FromArgb((int) (suaOutlineColor.A * transparency), suaOutlineColor), eighthMile);

				case AirspaceType.CTA:
				case AirspaceType.TMA:
					return new PelroZoPen(ColorUtility.FromArgb((int) (solidBlueColor.A * transparency), solidBlueColor), eighthMile * 1.25f) { DashStyle = PelroZoDashStyle.Dot };

				case AirspaceType.CTR:
				case AirspaceType.ATZCTR:
					// Only class D keeps the narrower 0.8 width, so with eighthMile 5 a class D
					// CTR is 4 wide and the others are 5.
					lineWidth = airspace.Classification == AirspaceClassification.D ? lineWidth : eighthMile;
					// A class RMZ CTR makes the border colour helper throw NotSupportedException.
					PelroZoPen pen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), lineWidth);

					// The long dash depends on SubType rather than on Type, so an ATZCTR whose
					// SubType is "CTR" is dashed as well.
					if (airspace.SubType == "CTR")
					{
						pen.DashStyle = PelroZoDashStyle.LongDash1;
					}

					return pen;

				case AirspaceType.SUAOther:
				case AirspaceType.SUAPrivate:
					return new PelroZoPen(solidBlueColor, eighthMile * 0.7f);

				case AirspaceType.Notam:
					Notam notam = airspace as Notam;
					if (notam != null)
					{
						return CreateNotamPen(notam, eighthMile);
					}

					// Airspace typed Notam that is not a Notam instance falls back to a fixed
					// translucent pen one unit wide.
					return new PelroZoPen(ColorUtility.FromArgb(100, 140, 0, 139), 1);

				case AirspaceType.TransponderMandatoryZone:
					return new PelroZoPen(ColorUtility.FromArgb(128, 0, 0, 0), eighthMile * 3) { DashStyle = PelroZoDashStyle.DashDot };

				case AirspaceType.Gliding:
					return new PelroZoPen(ColorUtility.FromArgb(192, 35, 93, 40), eighthMile * 1);

				// Restrictions are split by subtype tests: bird zones reuse the gliding pen,
				// transponder zones reuse the transponder pen, and the rest get a blue dashed
				// line.
				case AirspaceType.Restrictions:
					if (AirspaceEntity.IsBirdZone(airspace))
					{
						return new PelroZoPen(ColorUtility.FromArgb(192, 35, 93, 40), eighthMile * 1);
					}
					else if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
					{
						return new PelroZoPen(ColorUtility.FromArgb(128, 0, 0, 0), eighthMile * 3) { DashStyle = PelroZoDashStyle.DashDot };
					}
					else
					{
						return new PelroZoPen(solidBlueColor, eighthMile) { DashStyle = PelroZoDashStyle.Dash };
					}

				default:
					return null;
			}
		}

		/// <summary>
		/// fillRule defaults to FillAtGroundLevel, and only the hatched cases switch it to
		/// NeverFill, so every return path leaves it assigned.
		/// </summary>
		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			fillRule = AirspaceFillRule.FillAtGroundLevel;
			float transparency = airspace.Active == AirspaceActive.No ? 0.3f : 1;

			switch (airspace.Type)
			{
				case AirspaceType.Danger:
					return null;

				case AirspaceType.Prohibited:
				case AirspaceType.MATZ:
					fillRule = AirspaceFillRule.NeverFill;
					return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int) (suaOutlineColor.A * transparency), suaOutlineColor), Color.Transparent);

				case AirspaceType.ATZ:
					// HIRTA zones take a checkerboard and fill at ground level, while other ATZs
					// get a diagonal hatch that is never filled.
					PelroZoHatchStyle hatchStyle = airspace.SubType == "HIRTA" ? PelroZoHatchStyle.LargeCheckerBoard : PelroZoHatchStyle.LightUpwardDiagonal;

					if (airspace.SubType == "HIRTA")
					{
						fillRule = AirspaceFillRule.FillAtGroundLevel;
					}
					else
					{
						fillRule = AirspaceFillRule.NeverFill;
					}
					return new PelroZoHatchBrush(hatchStyle, ColorUtility.FromArgb((int) (suaOutlineColor.A * transparency), suaOutlineColor), Color.Transparent);

				case AirspaceType.CTR:
					// Unlike ATZCTR, a class E or F CTR still gets a brush, but its colour is
					// transparent.
					return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));

				case AirspaceType.CTA:
				case AirspaceType.TMA:
					return null;

				case AirspaceType.ATZCTR:
					// The SubType test comes before the classification test, so an ATZCTR with
					// SubType "CTR" is pink even when it is class E or F.
					if (airspace.SubType == "CTR")
					{
						return new PelroZoSolidBrush(pinkColor);
					}
					else 
						if (airspace.Classification == AirspaceClassification.E
							||
							airspace.Classification == AirspaceClassification.F)
					{
						return null;
					}
					else
					{
						return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));
					}

				case AirspaceType.SUAOther:
				case AirspaceType.SUAPrivate:
					return null;
					
				case AirspaceType.Notam:
					return CreateNotamBrush(airspace as Notam);

				case AirspaceType.RadioMandatoryZone:
					return new PelroZoSolidBrush(halfBlueColor);

				case AirspaceType.Gliding:
					fillRule = AirspaceFillRule.NeverFill;
					return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb((int) (128 * transparency), 20, 124, 20), ColorUtility.Transparent);

				case AirspaceType.Restrictions:
					// NeverFill is set first and overridden only for radio mandatory zones, so
					// bird zones and the null case keep it.
					fillRule = AirspaceFillRule.NeverFill;

					if (AirspaceEntity.IsBirdZone(airspace))
					{
						return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb((int) (128 * transparency), 20, 124, 20), ColorUtility.Transparent);
					}
					else if (AirspaceEntity.IsRadioMandatoryZone(airspace))
					{
						fillRule = AirspaceFillRule.FillAtGroundLevel;
						return new PelroZoSolidBrush(halfBlueColor);
					}
					else
					{
						return null;
					}

				default:
					return null;
			}
		}

		/// <summary>
		/// A maps to pink, E and F map to transparent, G and every unlisted classification map to
		/// half blue, and RMZ throws NotSupportedException.
		/// </summary>
		private static Color GetControlledAirspaceFillColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A:
					return pinkColor;

				case AirspaceClassification.G:
				default:
					return halfBlueColor;

				case AirspaceClassification.E:
				case AirspaceClassification.F:
					return Color.Transparent;

				case AirspaceClassification.RMZ:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Class A gets its own outline colour and RMZ throws NotSupportedException, while every
		/// other classification shares solid blue.
		/// </summary>
		private Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A:
					return classAOutlineColor;

				default:
					return solidBlueColor;

					case AirspaceClassification.RMZ:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The same static array is returned for every scale and is not copied.
		/// </summary>
		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}

		public override PelroZoBrush TownWaypointBrush
		{
			get
			{
				return urbanBrush;
			}
		}

		public override PelroZoPen TownWaypointPen
		{
			get
			{
				return urbanPen;
			}
		}

		public override PelroZoPen CreateRailwayPen(Railway railway, MercatorProjection projection)
		{
			// fade scales the alpha of both railway pens, and the cast to int truncates that
			// product.
			float fade = 2 - GetScale(projection, 50000f, 100000f, 0.75f);
			// Math.Max keeps the line at least 1 wide when 0.4 mm maps to less at the current
			// resolution.
			float lineWidth = Math.Max(ScaledRendering.MMPrecise(0.4f), 1);

			// Tunnels use base alpha 92 instead of 255 before fading, so they draw fainter than
			// open track.
			if ((railway.Flags & RailwayFlags.Tunnel) == RailwayFlags.Tunnel)
			{
				return new PelroZoPen(ColorUtility.FromArgb((int) (92 * fade), RailwayColor), lineWidth);
			}
			else
			{
				return new PelroZoPen(ColorUtility.FromArgb((int) (255 * fade), RailwayColor), lineWidth);
			}
		}

		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;
			float fade = 2 - GetScale(projection, 50000f, 100000f, 0.75f);
			float lineWidth = Math.Max(ScaledRendering.MMPrecise(0.4f), 1);
			// The darker outline edge appears only at scales of 250000 or less and is transparent
			// beyond that.
			bool outline = projection.Scale <= 250000;

			switch (road.Type)
			{
				case RoadType.Motorway:
				case RoadType.Primary:
				case RoadType.MajorRoad:
					// Roads with a median return a 2.5-times-wide red pen plus a white median pen
					// through the out parameter; roads without one return a 1.2-times-wide pen and
					// a null median pen.
					if (road.Median)
					{
						medianPen = new PelroZoPen(roadMedianColor, lineWidth);
						return new PelroZoPen(roadColor, lineWidth * 2.5f)
								{
									OutlineColor = outline ? ColorUtility.AdjustColorBrightness(roadColor, -100) : ColorUtility.Transparent
								};
					}
					else
					{
						return new PelroZoPen(roadColor, lineWidth * 1.2f)
								{
									OutlineColor = outline ? ColorUtility.AdjustColorBrightness(roadColor, -100) : ColorUtility.Transparent
								};
					}

				case RoadType.Railway:
					return new PelroZoPen(roadColor, lineWidth)
							{
								OutlineColor = outline ? ColorUtility.AdjustColorBrightness(roadColor, -75) : ColorUtility.Transparent
							};

				// Tracks are neither faded nor outlined, and only paths scale their alpha by fade
				// here.
				case RoadType.Track:
					return new PelroZoPen(ColorUtility.FromArgb(128, 92, 92), lineWidth * 1.5f)
							{
								DashStyle = PelroZoDashStyle.Dot
							};

				case RoadType.Path:
					Color c = ColorUtility.FromArgb((int) (255 * fade), 255, 255, 255);
					return new PelroZoPen(c, lineWidth)
							{
								OutlineColor = ColorUtility.FromArgb((int) (255 * fade), 128, 128, 128)
							};

				default:
					return null;
			}
		}

		/// <summary>
		/// CreateRailwayPen reads this property rather than the field, so a subclass override
		/// recolours railways.
		/// </summary>
		public override Color RailwayColor
		{
			get
			{
				return railwayColor;
			}
		}

		public override Color SeaColor
		{
			get
			{
				return seaColor;
			}
		}

		public override Color LandOutlineColor
		{
			get
			{
				return landOutlineColor;
			}
		}

		public override Color RiverColor
		{
			get
			{
				return riverColor;
			}
		}

		#endregion
	}
}
