/*
 * Supplies the styling for the UK CAA/NATS chart by overriding the base chart renderer's hooks for
 * pens, brushes, labels, waypoint symbols, terrain bands and fixed colours. Each override chooses
 * a style by testing the entity's type, classification or sub-type and, in many cases, the
 * projection scale, where 1:250,000 divides the finer style from the coarser one. Colour, pen and
 * brush fields are static and shared by every instance, and some of them are returned directly
 * rather than copied, so callers should not alter them. Cases the renderer does not handle either
 * fall back to the base class or return null.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// UK CAA/NATS Aeronautical Information Chart.
	/// </summary>
	internal class UkCaaChartRenderer : PelroZo1ChartRenderer
	{
		public UkCaaChartRenderer()
		{
		}

		public override string ShortName
		{
			get { return "ukcaa2"; }
		}

		public override string FriendlyName
		{
			get { return "UK CAA/NATS"; }
		}
		
		private static readonly System.Drawing.Color seaColor = ColorUtility.FromArgb(181, 231, 254);
		private static readonly System.Drawing.Color landOutlineColor = ColorUtility.FromArgb(34, 182, 235);
		private static readonly System.Drawing.Color riverColor = ColorUtility.FromArgb(6, 175, 234);
		/// <summary>
		/// The two urban brushes are picked by scale in CreateGroundCoverBrush. Both they and
		/// urbanAreaPen are handed out as these same shared instances.
		/// </summary>
		private static readonly PelroZoBrush urbanAreaBrush500 = new PelroZoSolidBrush(ColorUtility.FromArgb(248, 251, 12));
		private static readonly PelroZoBrush urbanAreaBrush250 = new PelroZoSolidBrush(ColorUtility.FromArgb(181, 181, 181));
		private static readonly PelroZoPen urbanAreaPen = new PelroZoPen(ColorUtility.FromArgb(200, 0, 0, 0));
		private static readonly System.Drawing.Color roadColor = ColorUtility.FromArgb(229, 55, 64);
		private static readonly System.Drawing.Color treeColor = ColorUtility.FromArgb(200, 160, 200, 90);
		private static readonly System.Drawing.Color railwayColor = ColorUtility.FromArgb(41, 24, 41);
		private static readonly System.Drawing.Color sandColor = ColorUtility.FromArgb(50, 140, 80, 40);
		private static readonly System.Drawing.Color lakeColor = ColorUtility.FromArgb(90, 198, 247);
		
		private static readonly System.Drawing.Color solidBlueColor = ColorUtility.FromArgb(33, 49, 140);
		private static readonly System.Drawing.Color halfBlueColor = ColorUtility.FromArgb(140, 33, 33, 120);
		private static readonly System.Drawing.Color lightBlueColor = ColorUtility.FromArgb(50, 33, 49, 140);

		private static readonly System.Drawing.Color solidPurpleColor = ColorUtility.FromArgb(148, 8, 90);
		private static readonly System.Drawing.Color halfPurpleColor = ColorUtility.FromArgb(140, 148, 8, 60);
		private static readonly System.Drawing.Color lightPurpleColor = ColorUtility.FromArgb(50, 140, 40, 60);

		public static readonly System.Drawing.Color TownLabelColor = ColorUtility.FromArgb(20, 20, 20);

		private static readonly System.Drawing.Color firColor = ColorUtility.FromArgb(0, 0, 255);

		/// <summary>
		/// Sand, forest and water get fresh solid brushes with no border. Every other type goes to
		/// the base class, which then assigns borderPen itself.
		/// </summary>
		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;

			switch (type)
			{
				case GroundCoverType.Sand:
					return new PelroZoSolidBrush(sandColor);
				case GroundCoverType.Forest:
					return new PelroZoSolidBrush(treeColor);
				case GroundCoverType.Lake:
				case GroundCoverType.ReservoirOrLock:
					return new PelroZoSolidBrush(lakeColor);
				// The border and brush thresholds differ. At 1:100,000 there is no border and the
				// 250 brush. At 1:200,000 there is a border with the 250 brush. At 1:500,000 there
				// is a border with the 500 brush.
				case GroundCoverType.CityUrban:
					if (projection.Scale > 100000) borderPen = urbanAreaPen;
					return projection.Scale <= 250000 ? urbanAreaBrush250 : urbanAreaBrush500;
			}

			return base.CreateGroundCoverBrush(projection, type, out borderPen);
		}

		/// <summary>
		/// Aerodromes get a white-filled symbol outlined in their traffic/ownership colour. Visual
		/// reporting points get a white-filled symbol, while instrument points and radio aids get
		/// an outline only. Any other waypoint type throws NotSupportedException, so a new kind of
		/// waypoint needs its own case here.
		/// </summary>
		public override PelroZoWaypointSymbol CreateWaypointSymbol(Garvelix.Aviation.Waypoint waypoint, float outlineThickness)
		{
			Aerodrome airfield = waypoint as Aerodrome;
			if (airfield != null)
			{
				PelroZoPen outlinePen = new PelroZoPen(GetAirfieldColor(airfield.TrafficType, airfield.UsageType), outlineThickness);
				return new PelroZoWaypointSymbol(outlinePen, new PelroZoSolidBrush(ColorUtility.White));
			}

			if (waypoint is VisualReportingPoint)
				return new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor, outlineThickness), new PelroZoSolidBrush(ColorUtility.White));
			if (waypoint is InstrumentReportingPoint)
				return new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor, outlineThickness));
			if (waypoint is RadioAid)
				return new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor, outlineThickness));

			throw new NotSupportedException();
		}

		/// <summary>
		/// Tests the entity against each type in turn and returns the first match. Entities of
		/// unlisted types get null, as do obstructions and road labels hidden at the current scale.
		/// </summary>
		public override PelroZoLabel CreateEntityLabel(Garvelix.Mapping.Entity entity, EntityLabellingOptions options, double scale, bool printing)
		{
			Aerodrome airfield = entity as Aerodrome;
			if (airfield != null)
				return CreateAirfieldLabel(airfield, GetAirfieldColor(airfield.TrafficType, airfield.UsageType), ColorUtility.White, options, scale, printing);

			ReportingPoint pt = entity as ReportingPoint;
			if (pt != null)
				return new PelroZoLabel(pt.ChartName, solidBlueColor, 10, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.White, };

			RadioAid navaid = entity as RadioAid;
			if (navaid != null)
				return new PelroZoLabel(navaid.Identifier, solidBlueColor, 25, PelroZoFontStyle.Medium) { ShadowColor = ColorUtility.White, };

			Town t = entity as Town;
			if (t != null)
				return new PelroZoLabel(entity.Name, TownLabelColor, 30, t.Importance == TownImportance.Capital ? PelroZoFontStyle.MediumBold : PelroZoFontStyle.Medium);

			if (entity is UserWaypoint)
				return new PelroZoLabel(entity.Name, UserWaypointLabelColor, 15, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.White };

			Obstruction obstruction = entity as Obstruction;
			if (obstruction != null)
			{
				bool show;
				// Masts and towers have a tighter scale limit than other obstructions, and
				// printing allows one step further out. In every case the Height must be at least
				// 500. Example: a mast with Height 600 at 1:300,000 is labelled when printing
				// (limit 350,000) but not on screen (limit 250,000).
				if (obstruction.Type == ObstructionType.Mast || obstruction.Type == ObstructionType.Tower)
					show = ((!printing && scale <= 250000) || (printing && scale <= 350000)) && (obstruction.Height >= 500);
				else
					show = ((!printing && scale <= 350000) || (printing && scale <= 500000)) && (obstruction.Height >= 500);
				if (show)
				{
					string s = string.Empty;
					// At 1:100,000 or closer the full altitude is shown. Further out it is rounded
					// up to whole hundreds and shown in thousands with one decimal.
					if (scale <= 100000)
					{
						s = FormattingOptions.Default.FormatVerticalDistance(obstruction.Altitude);
					}
					else
					{
						// Example: altitude 1234 gives h = 13 and the text "1.3", while exactly
						// 1200 gives "1.2". Because the current culture is used, the decimal
						// separator can be a comma.
						int h = (int)Math.Ceiling(obstruction.Altitude/100.0);
						s = (h/10.0).ToString("f1", System.Globalization.CultureInfo.CurrentCulture);							
					}
					return new PelroZoLabel(s, ObstructionColor, 35, PelroZoFontStyle.Small);
				}

				return null;
			}

			SpotElevation se = entity as SpotElevation;
			if (se != null)
			{
				string s = FormattingOptions.Default.FormatVerticalDistance(se.Elevation, false);
				return new PelroZoLabel(s, ColorUtility.Black, 40, PelroZoFontStyle.Small);
			}

			RoadLabel roadLabel = entity as RoadLabel;
			if (roadLabel != null)
			{
				// Motorway labels show at every scale, and their text colour follows the motorway
				// pen used in CreateRoadPen for that scale. A and B road labels are dropped above
				// 1:250,000, and other road types get no label.
				switch (roadLabel.Type)
				{
					case RoadType.Motorway:
						return new PelroZoLabel(roadLabel.Label, scale > 250000 ? roadColor : ColorUtility.FromArgb(8, 165, 231), 40, PelroZoFontStyle.Small) { BackColor = ColorUtility.White };
					case RoadType.A:
					case RoadType.B:
						if (scale > 250000) return null;
						return new PelroZoLabel(roadLabel.Label, ColorUtility.FromArgb(247, 115, 24), 40, PelroZoFontStyle.Small) { BackColor = ColorUtility.FromArgb(255, ColorUtility.White), };
					default:
						return null;
				}
			}

			PointOfInterest poi = entity as PointOfInterest;
			if (poi != null)
				return new PelroZoLabel(poi.Name, ColorUtility.FromArgb(98, 55, 0), 10, PelroZoFontStyle.SmallItalic);

			return null;
		}

		/// <summary>
		/// Helicopter traffic is tested before ownership, so a military helicopter field still gets
		/// solidBlueColor. Only other military fields get solidPurpleColor.
		/// </summary>
		private static System.Drawing.Color GetAirfieldColor(AirfieldPrimaryTrafficType trafficType, AirfieldOwnership usageType)
		{
			if (trafficType == AirfieldPrimaryTrafficType.Helicopter)
				return solidBlueColor;

			switch (usageType)
			{
				case AirfieldOwnership.Military:
					return solidPurpleColor;
				default:
					return solidBlueColor;
			}
		}

		/// <summary>
		/// Widths are multiples of eighthMile. Types with no case return null, except a radio
		/// mandatory zone, which may go to the base class.
		/// </summary>
		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			// Fades intermittently inactive airspace by scaling a colour's alpha. For example, an
			// alpha of 255 becomes (int)(255 * 0.3) = 76. FIR, control area/zone and danger-area
			// pens ignore this factor.
			float alphaFactor = airspace.Active == AirspaceActive.IntermittentlyInactive ? 0.3f : 1;

			switch (airspace.Type)
			{
				case AirspaceType.FlightInformationRegion:
					return new PelroZoPen(firColor, eighthMile*2f);
				case AirspaceType.TemporaryDangerArea:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(solidPurpleColor.A * alphaFactor), solidPurpleColor), eighthMile*1.33f);
				case AirspaceType.PilotedParachuteJumpingArea:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(solidPurpleColor.A * alphaFactor), solidPurpleColor), eighthMile*1.33f);
				// HIRTA danger areas get the thinner 0.7 width. Inactivity is shown with a dash
				// instead of a faded colour.
				case AirspaceType.DangerArea:
					PelroZoPen pen = new PelroZoPen(solidPurpleColor,
						airspace.SubType == "HIRTA" ? eighthMile * 0.7f : eighthMile * 1.33f);
					if (airspace.Active == AirspaceActive.IntermittentlyInactive)
						pen.DashStyle = PelroZoDashStyle.Dash;
					return pen;
				case AirspaceType.MilitaryTrainingArea:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(solidBlueColor.A * alphaFactor), solidBlueColor), eighthMile*1.6f)
					{
						DashStyle = PelroZoDashStyle.Dot,
					};
				case AirspaceType.LowFlyingArea:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(solidPurpleColor.A * alphaFactor), solidPurpleColor), eighthMile*1.6f)
					{
						DashStyle = PelroZoDashStyle.Dot,
					};
				// The border colour comes from the classification, and every class except A is
				// long-dashed. An Unknown classification throws in
				// GetControlledAirspaceBorderColor.
				case AirspaceType.ControllableInformationZone:
				case AirspaceType.ControllableInformationArea:
					PelroZoPen p = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification),
						eighthMile*1.33f);
					if (airspace.Classification != AirspaceClassification.A)
						p.DashStyle = PelroZoDashStyle.LongDash1;
					return p;
				case AirspaceType.ControlArea:
				case AirspaceType.ControlZone:
					return new PelroZoPen(solidBlueColor, eighthMile*0.7f);
				// A NOTAM-typed airspace that is not a Notam instance gets a fixed pen of width 1,
				// which is not scaled by eighthMile.
				case AirspaceType.NoticeToAirMissions:
					Notam notam = airspace as Notam;
					if (notam != null)
						return CreateNotamPen(notam, eighthMile);
					return new PelroZoPen(ColorUtility.FromArgb(100, ColorUtility.FromArgb(139, 0, 139)), 1f);
				case AirspaceType.TransponderMandatoryZone:
					return new PelroZoPen(halfPurpleColor, eighthMile * 6f) { DashStyle = PelroZoDashStyle.CloseDots };
				case AirspaceType.ATZMandatoryRadio:
					return new PelroZoPen(solidBlueColor, eighthMile * 1f) { DashStyle = PelroZoDashStyle.Solid };
				// The transponder test runs before the bird-zone test. A zone that matches neither
				// keeps the base class's pen.
				case AirspaceType.RadioMandatoryZone:
					if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
						return new PelroZoPen(halfPurpleColor, eighthMile * 6f) { DashStyle = PelroZoDashStyle.CloseDots };
					if (AirspaceEntity.IsBirdZone(airspace))
						return new PelroZoPen(solidBlueColor, eighthMile * 1f) { DashStyle = PelroZoDashStyle.Solid };
					return base.CreateAirspaceOutlinePen(airspace, eighthMile);
			}

			return null;
		}

		/// <summary>
		/// Only controllable information areas and zones, and danger areas other than HIRTA,
		/// qualify. HIRTA areas keep their own thinner outline and grid-hatch fill.
		/// </summary>
		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			if (airspace.Type == AirspaceType.ControllableInformationArea || airspace.Type == AirspaceType.ControllableInformationZone)
				return true;
			if (airspace.Type == AirspaceType.DangerArea && airspace.SubType != "HIRTA")
				return true;
			return false;
		}

		/// <summary>
		/// Pairs with CanAirspaceBeAggregated. A CIA can join a CIZ aggregate and vice versa, but
		/// only with an equal classification. Any danger-area candidate joins a danger-area
		/// aggregate, and the candidate's sub-type is not tested here.
		/// </summary>
		public override bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
		{
			if (aggregate.Type == AirspaceType.ControllableInformationArea || aggregate.Type == AirspaceType.ControllableInformationZone)
				return ((candidate.Type == AirspaceType.ControllableInformationArea || candidate.Type == AirspaceType.ControllableInformationZone) && candidate.Classification == aggregate.Classification);
			if (aggregate.Type == AirspaceType.DangerArea && candidate.Type == AirspaceType.DangerArea)
				return true;
			return false;
		}

		/// <summary>
		/// Other types return null, leaving pen null and fillPenSize at its default.
		/// </summary>
		public override PelroZoBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, out float fillPenSize, out PelroZoPen pen)
		{
			pen = null;
			fillPenSize = defaultFillPenSize;

			switch (airspace.Type)
			{
				case AirspaceType.ControllableInformationZone:
				case AirspaceType.ControllableInformationArea:
					// Example: a default fill pen size of 4 becomes 6 for an ATZ.
					if (airspace.Classification == AirspaceClassification.ATZ)
						fillPenSize = fillPenSize*1.5f;
					return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));
				case AirspaceType.DangerArea:
					return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, solidPurpleColor,
						ColorUtility.FromArgb(0, 255, 255, 255));
			}

			return null;
		}

		/// <summary>
		/// fillRule starts as FillAtGroundLevel and is changed only for temporary danger and
		/// parachute areas (NeverFill, still returning a hatch brush) and military training areas
		/// (AlwaysFill).
		/// </summary>
		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			fillRule = AirspaceFillRule.FillAtGroundLevel;
			float alphaFactor = airspace.Active == AirspaceActive.IntermittentlyInactive ? 0.3f : 1;

			switch (airspace.Type)
			{
				case AirspaceType.TemporaryDangerArea:
				case AirspaceType.PilotedParachuteJumpingArea:
					fillRule = AirspaceFillRule.NeverFill;
					return
						new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal,
						                       ColorUtility.FromArgb((int) (solidPurpleColor.A*alphaFactor), solidPurpleColor),
						                       ColorUtility.FromArgb(0, 255, 255, 255));
				case AirspaceType.DangerArea:
					if (airspace.SubType == "HIRTA")
						return new PelroZoHatchBrush(PelroZoHatchStyle.SmallGrid,
						                              ColorUtility.FromArgb((int) (solidPurpleColor.A*alphaFactor), solidPurpleColor),
						                              ColorUtility.FromArgb(0, 255, 255, 255));
					return null;
				case AirspaceType.MilitaryTrainingArea:
					fillRule = AirspaceFillRule.AlwaysFill;
					return new PelroZoSolidBrush(ColorUtility.FromArgb((int) (lightBlueColor.A*alphaFactor), lightBlueColor));
				case AirspaceType.LowFlyingArea:
					return new PelroZoSolidBrush(ColorUtility.FromArgb((int) (lightPurpleColor.A*alphaFactor), lightPurpleColor));
				// This CTR fill ignores alphaFactor, unlike the training-area and low-flying
				// fills.
				case AirspaceType.ControllableInformationArea:
					if (airspace.SubType == "CTR")
						return new PelroZoSolidBrush(lightPurpleColor);
					return null;
				case AirspaceType.ControlArea:
				case AirspaceType.ControlZone:
					return null;
				case AirspaceType.NoticeToAirMissions:
					// The cast yields null when a NOTAM-typed airspace is not a Notam, and that
					// null is what CreateNotamBrush receives.
					return CreateNotamBrush(airspace as Notam);
				case AirspaceType.RadioMandatoryZone:
					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Class A gets halfPurpleColor, and ATZ and MATZ get lightBlueColor. Unknown throws
		/// NotSupportedException. Every other classification, D included, reaches halfBlueColor
		/// through the default label.
		/// </summary>
		private static System.Drawing.Color GetControlledAirspaceFillColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A:
					return halfPurpleColor;
				case AirspaceClassification.D:
				default:
					return halfBlueColor;
				case AirspaceClassification.ATZ:
				case AirspaceClassification.MATZ:
					return lightBlueColor;
				case AirspaceClassification.Unknown:
					throw new NotSupportedException(); 
			}
		}

		/// <summary>
		/// Only class A gets solidPurpleColor. Unknown throws, and all remaining classes get
		/// solidBlueColor.
		/// </summary>
		private System.Drawing.Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A:
					return solidPurpleColor;
				case AirspaceClassification.G:
				case AirspaceClassification.NotClassified:
				default:
					return solidBlueColor;
				case AirspaceClassification.Unknown:
					throw new NotSupportedException(); 
			}
		}

		/// <summary>
		/// Each table pairs ascending height thresholds with colours. The finer table, whose bands
		/// start lower, applies at or below 1:250,000.
		/// </summary>
		public override KeyValuePair<int, System.Drawing.Color>[] GetTerrainColors(double scale)
		{
			return scale <= 250000 ? terrainColors250 : terrainColors500;
		}

		private static readonly KeyValuePair<int, System.Drawing.Color>[] terrainColors500 = new KeyValuePair<int, System.Drawing.Color>[]
		{
			new KeyValuePair<int, System.Drawing.Color>(500, ColorUtility.FromArgb(255, 255, 255)),
			new KeyValuePair<int, System.Drawing.Color>(1000, ColorUtility.FromArgb(248, 216, 200)),
			new KeyValuePair<int, System.Drawing.Color>(2000, ColorUtility.FromArgb(241, 187, 173)),
			new KeyValuePair<int, System.Drawing.Color>(3000, ColorUtility.FromArgb(230, 166, 112)),
			new KeyValuePair<int, System.Drawing.Color>(10000, ColorUtility.FromArgb(212, 124, 53)),
			new KeyValuePair<int, System.Drawing.Color>(15000, ColorUtility.FromArgb(128, 128, 128)),
		};

		private static readonly KeyValuePair<int, System.Drawing.Color>[] terrainColors250 = new KeyValuePair<int, System.Drawing.Color>[]
		{
			new KeyValuePair<int, System.Drawing.Color>(200, ColorUtility.FromArgb(255, 255, 255)),
			new KeyValuePair<int, System.Drawing.Color>(400, ColorUtility.FromArgb(232, 248, 232)),
			new KeyValuePair<int, System.Drawing.Color>(600, ColorUtility.FromArgb(232, 248, 197)),
			new KeyValuePair<int, System.Drawing.Color>(1000, ColorUtility.FromArgb(248, 248, 120)),
			new KeyValuePair<int, System.Drawing.Color>(2000, ColorUtility.FromArgb(248, 199, 72)),
			new KeyValuePair<int, System.Drawing.Color>(10000, ColorUtility.FromArgb(248, 140, 47)),
			new KeyValuePair<int, System.Drawing.Color>(15000, ColorUtility.FromArgb(128, 128, 128)),
		};

		/// <summary>
		/// These are the same shared objects used for urban ground cover above 1:250,000.
		/// </summary>
		public override PelroZoBrush TownWaypointBrush
		{
			get { return urbanAreaBrush500; }
		}

		public override PelroZoPen TownWaypointPen
		{
			get { return urbanAreaPen; }
		}

		/// <summary>
		/// Above 1:250,000 every road, whatever its type, uses roadColor, drawn 1.5 times wider
		/// with a white median pen when it has a median. Closer in, colour and width depend on
		/// type, and types with no case return null.
		/// </summary>
		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;
			// Each width is clamped to at least 1.
			float medianSize = Math.Max(ScaledRendering.MMPrecise(0.35f), 1);

			if (projection.Scale > 250000)
			{	// Zoomed fully out
				float size = Math.Max(ScaledRendering.MMPrecise(0.5f), 1);
				if (road.Median)
				{
					medianPen = new PelroZoPen(ColorUtility.White, medianSize);
					return new PelroZoPen(roadColor, size*1.5f);
				}
				return new PelroZoPen(roadColor, size);
			}

			// The outline is drawn only when s is exactly 1. Any other value leaves it
			// transparent.
			float s = 2 - CommonRenderer.GetScale(projection, 50000, 100000, 0.75f);

			// 255 * s is the alpha.
			System.Drawing.Color motorColor = ColorUtility.FromArgb((int)(255 * s), 8, 165, 231);
			System.Drawing.Color majorColor = ColorUtility.FromArgb((int)(255 * s), 247, 115, 24);
			System.Drawing.Color minorColor = ColorUtility.FromArgb((int)(255 * s), 247, 214, 82);

			System.Drawing.Color outlineColor = s == 1 ? ColorUtility.FromArgb(160, ColorUtility.Black) : ColorUtility.Transparent;
			float roadSize = Math.Max(ScaledRendering.MMPrecise(0.65f), 1);

			// Only motorways and A/B roads draw a median. C roads and tracks ignore road.Median,
			// and the track pen's colour does not use s.
			switch (road.Type)
			{
				case RoadType.Motorway:
					if (road.Median) medianPen = new PelroZoPen(ColorUtility.White, medianSize);
					return new PelroZoPen(motorColor, roadSize * 1.5f) { OutlineColor = outlineColor };
				case RoadType.A:
				case RoadType.B:
					if (road.Median)
					{
						medianPen = new PelroZoPen(ColorUtility.White, medianSize);
						return new PelroZoPen(majorColor, roadSize*1.5f) { OutlineColor = outlineColor };
					}
					return new PelroZoPen(majorColor, roadSize) { OutlineColor = outlineColor };
				case RoadType.C:
					return new PelroZoPen(minorColor, roadSize) { OutlineColor = outlineColor };
				case RoadType.TrackPath:
					return new PelroZoPen(ColorUtility.FromArgb(128, 92, 92), roadSize * 1.5f) { DashStyle = PelroZoDashStyle.Dash };
			}

			return null;
		}

		public override System.Drawing.Color RailwayColor
		{
			get { return railwayColor; }
		}

		public override System.Drawing.Color SeaColor
		{
			get { return seaColor; }
		}

		public override System.Drawing.Color LandOutlineColor
		{
			get { return landOutlineColor; }
		}

		public override System.Drawing.Color RiverColor
		{
			get { return riverColor; }
		}
	}
}
