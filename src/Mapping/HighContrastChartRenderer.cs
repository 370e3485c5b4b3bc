/*
 * Supplies a dark-background, high-contrast chart style by overriding the ChartRenderer factory
 * methods and color properties for each kind of map feature. Most factories switch on an entity's
 * runtime type or an enum value and do one of three things: build a new styled pen, brush, label
 * or symbol; return null so nothing is drawn; or fall back to the base implementation. Every color
 * is a static readonly field shared by all instances, while the town waypoint brush and pen are
 * single shared objects. The factories use the caller's eighthMile value as the unit for line
 * widths, so strokes scale with the projection.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;

namespace Garvelix.PelroZo.Mapping
{
	class HighContrastChartRenderer : ChartRenderer
	{
		public HighContrastChartRenderer()
		{
		}

		public override string ShortName { get { return "skdhc"; } }

		public override string FriendlyName { get { return "PelroZo High Contrast"; } }

		#region Ground Cover

		/// <summary>
		/// Only crops, bare land and thick forest get their own brushes; every other cover type is
		/// handled by the base renderer, which also decides borderPen. borderPen is set to null
		/// first because an out parameter must be assigned on every return path, including the two
		/// early returns. Crops and bare land use the same opaque color as seaColor, and thick
		/// forest uses a translucent fill with alpha 175.
		/// </summary>
		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;
			switch (type)
			{
				case GroundCoverType.crops:
				case GroundCoverType.bareland:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(0, 0, 160));
				case GroundCoverType.thickforest:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(175, 176, 135, 5));
			}

			return base.CreateGroundCoverBrush(projection, type, out borderPen);
		}

		#endregion

		#region Airway

		/// <summary>
		/// Keeps whatever width and dash style the base pen has and only replaces its color.
		/// Control airways reuse the cyan class D outline, advisory airways are lime, and any other
		/// type falls to yellow. The base pen is changed in place, so the caller gets that same
		/// object back.
		/// </summary>
		public override PelroZoPen CreateAirwayPen(AirwaySegmentGroup route, float eighthMile)
		{
			PelroZoPen pen = base.CreateAirwayPen(route, eighthMile);
			switch (route.Type)
			{
				case AirwayType.Control:
					pen.Color = classDOutlineColor;
					break;
				case AirwayType.Advisory:
					pen.Color = ColorUtility.Lime;
					break;
				default:
					pen.Color = ColorUtility.Yellow;
					break;
			}
			return pen;
		}

		#endregion

		#region Airspace

		/// <summary>
		/// Returns false for every airspace, so each one is drawn on its own.
		/// </summary>
		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace) { return false; }

		// Airspace Label
		public override PelroZoLabel CreateAirspaceLabel(AirspaceEntity airspace)
		{
			// The label reads chart name, a space, then the vertical limits. The vertical limits
			// alone are also set as the only alternative text. FIR, MATZ, ATZ, glider, parachute
			// and NOTAM airspace fall through the switch and get null, meaning no label.
			string verticalString = airspace.VerticalGeometry.ToFriendlyVfrString();
			string labelContent = airspace.GetChartNameLabel() + ' ' + verticalString;
			switch (airspace.Type)
			{
				case AirspaceType.Aerial:
				case AirspaceType.Danger:
				case AirspaceType.Restricted:
				case AirspaceType.ClassC:
				case AirspaceType.ClassD:
				case AirspaceType.Other:
					PelroZoLabel airspaceLabel =
						new PelroZoLabel(labelContent, airspaceLabelColor, 20, PelroZoFontStyle.Small);
					airspaceLabel.ShadowColor = ColorUtility.Black;
					airspaceLabel.AlternativeText = new string[] {verticalString};
					return airspaceLabel;
			}
			return null;
		}

		#endregion

		#region Waypoints

		/// <summary>
		/// Aerodromes are tested in order, so a disused field gets the disused color whatever its
		/// ownership. After that come civilian, then military, and anything else is drawn as a farm
		/// strip; all four have a black outline. Radio aids use the pen constructor without
		/// outlineThickness, so that argument has no effect on them. Any waypoint type not listed
		/// throws NotSupportedException.
		/// </summary>
		public override PelroZoWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness)
		{
			Aerodrome airfield = waypoint as Aerodrome;
			if (airfield != null)
			{
				PelroZoPen pen;
				if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
				{
					pen = new PelroZoPen(DisusedAirfieldColor, outlineThickness);
					pen.OutlineColor = ColorUtility.FromArgb(0,0,0);
				}
				else if (airfield.UsageType == AirfieldOwnership.Civilian)
				{
					pen = new PelroZoPen(CivilianAirfieldColor, outlineThickness);
					pen.OutlineColor = ColorUtility.FromArgb(0, 0, 0);
				}
				else if (airfield.UsageType == AirfieldOwnership.Military)
				{
					pen = new PelroZoPen(MilitaryAirfieldColor, outlineThickness);
					pen.OutlineColor = ColorUtility.FromArgb(0, 0, 0);
				}
				else
				{
					pen = new PelroZoPen(FarmStripColor, outlineThickness);
					pen.OutlineColor = ColorUtility.FromArgb(0, 0, 0);
				}
				return new PelroZoWaypointSymbol(pen);
			}
			else if (waypoint is VisualReportingPoint)
			{
				return new PelroZoWaypointSymbol(
					new PelroZoPen(VisualReportingPointOutlineColor, outlineThickness), new PelroZoSolidBrush(VisualReportingPointFillColor));
			}
			else if (waypoint is InstrumentReportingPoint)
			{
				return new PelroZoWaypointSymbol(new PelroZoPen(AirwaysReportingPointOutlineColor, outlineThickness) { OutlineColor = ColorUtility.FromArgb(0, 0, 0) });
			}
			else if (waypoint is RadioAid)
			{
				return new PelroZoWaypointSymbol(new PelroZoPen(RadioAidColor) {OutlineColor = ColorUtility.Black});
				
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		#endregion

		#region Labels

		/// <summary>
		/// Tries each entity type in turn and returns at the first match, so the order of the
		/// checks decides which style an entity gets. Airfields are white on black, or orange on
		/// black when disused, and their layout is delegated to
		/// PelroZo1ChartRenderer.CreateAirfieldLabel. Reporting points, radio aids, towns and user
		/// waypoints get fixed colors with a black shadow. Unmatched entities get null.
		/// </summary>
		public override PelroZoLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing)
		{
			// Airfields
			Aerodrome airfield = entity as Aerodrome;
			if (airfield != null)
			{
				Color foregroundColor = ColorUtility.FromArgb(255, 255, 255);
				Color backgroundColor = ColorUtility.FromArgb(0, 0, 0);

				if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
				{
					foregroundColor = DisusedAirfieldColor;
				}

				return PelroZo1ChartRenderer.CreateAirfieldLabel(airfield, foregroundColor, backgroundColor, options, scale, printing);
			}

			ReportingPoint reportingPoint = entity as ReportingPoint;
			if (reportingPoint != null)
			{
				return new PelroZoLabel(reportingPoint.ChartName, ReportingPointLabelColor, 10, PelroZoFontStyle.Small) {ShadowColor = ColorUtility.FromArgb(0, 0, 0) };
			}

			// Radio aid
			RadioAid navaid = entity as RadioAid;
			if (navaid != null)
			{
				return new PelroZoLabel(navaid.Identifier, RadioAidLabelColor, 25, PelroZoFontStyle.Medium) { ShadowColor = ColorUtility.FromArgb(0, 0, 0) };
			}

			// Towns
			if (entity is Town)
			{
				return new PelroZoLabel(entity.Name, TownLabelColor, 30, PelroZoFontStyle.SmallItalic) { ShadowColor = ColorUtility.FromArgb(0, 0, 0) };
			}
			
			// User waypoints
			if (entity is UserWaypoint)
			{
				return new PelroZoLabel(entity.Name, UserWaypointLabelColor, 15, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.FromArgb(0, 0, 0) };
			}

			// Both locals are declared here, unassigned, so the obstruction branch and the
			// spot-elevation branch can share them.
			bool showElevations;
			string elevationText;

			// Obstructions
			Obstruction obstruction = entity as Obstruction;
			if (obstruction != null)
			{
				// Wind farms and buildings show labels over a smaller scale range than other
				// obstructions: up to 250000 on screen or 350000 in print, against 350000 and
				// 500000. In both cases the height must be at least 500. Example: a 600-high mast
				// printed at scale 400000 is labelled, while a wind farm of the same height at
				// that scale is not.
				if (obstruction.Type == ObstructionType.WindFarm || obstruction.Type == ObstructionType.Building)
				{
					showElevations = ((!printing && scale <= 250000) ||
						(printing && scale <= 350000)) &&
						(obstruction.Height >= 500);
				}
				else
				{
					showElevations = ((!printing && scale <= 350000) ||
						(printing && scale <= 500000))
						&& (obstruction.Height >= 500);
				}

				if (showElevations)
				{
					elevationText = String.Empty;

					// At scale 100000 or below the full altitude is formatted. Above that, the
					// altitude is rounded up to the next hundred and shown in thousands with one
					// decimal in the current culture: 1234 gives Ceiling(12.34) = 13, which prints
					// as 1.3, and 1200 gives 12, which prints as 1.2.
					if (scale <= 100000)
						elevationText = FormattingOptions.Default.FormatVerticalDistance(obstruction.Altitude);
					else
					{
						int alt = (int)Math.Ceiling(obstruction.Altitude / 100.0);
						elevationText = (alt / 10.0).ToString("f1", System.Globalization.CultureInfo.CurrentCulture);
					}

					// Returning null when showElevations is false means obstructions that are too
					// low, or at too small a scale, get no label at all.
					return new PelroZoLabel(elevationText,
						ObstructionColor, 35, PelroZoFontStyle.Small);
				}
				else
					return null;
			}

			SpotElevation elevation = entity as SpotElevation;
			if (elevation != null)
			{
				// Unlike the other labels, spot elevations are drawn in black text with no shadow
				// color set.
				elevationText = FormattingOptions.Default.FormatVerticalDistance(elevation.Elevation, false);

				return new PelroZoLabel(elevationText,
					ColorUtility.Black, 40,
					PelroZoFontStyle.Small);
			}

			return null;
		}

		#endregion

		#region Airspace Styles

		/// <summary>
		/// The FIR outline is yellow with alpha 150, so it stays partly transparent over the map.
		/// </summary>
		static readonly Color firColor = ColorUtility.FromArgb(150, 255, 255, 0);

		static readonly Color classAOutlineColor = ColorUtility.FromArgb(255, 0, 255);
		static readonly Color classDOutlineColor = ColorUtility.FromArgb(0, 255, 255);
		static readonly Color classEOutlineColor = ColorUtility.FromArgb(124, 252, 0);
		static readonly Color atzOutlineColor = ColorUtility.FromArgb(255, 192, 203);
		static readonly Color atzShadowColor = ColorUtility.FromArgb(205, 92, 92);
		static readonly Color matzOutlineColor = ColorUtility.FromArgb(175, 238, 238);
		static readonly Color matzShadowColor = ColorUtility.FromArgb(32, 178, 170);
		static readonly Color sportingOutlineColor = ColorUtility.FromArgb(255, 255, 0);
		static readonly Color sportingShadowColor = ColorUtility.FromArgb(164, 164, 0);
		static readonly Color otherOutlineColor = ColorUtility.FromArgb(200, 200, 200);
		static readonly Color suaOutlineColor = ColorUtility.FromArgb(255, 0, 0);

		static readonly Color airspaceLabelColor = ColorUtility.FromArgb(200, 200, 200);

		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			// Inactive airspace gets a multiplier of 0.3, which scales the alpha of the SUA, MATZ
			// and ATZ outlines: 255 * 0.3 = 76.5, and the int cast makes it 76. FIR, controlled,
			// sporting, NOTAM and Other outlines ignore the multiplier.
			float multiplier = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1f;
			switch (airspace.Type)
			{
					// FIR
				case AirspaceType.Firnza:
					// FIR borders are twice the eighth-mile width and dash-dot.
					PelroZoPen pen = new PelroZoPen(firColor, eighthMile * 2);
					pen.DashStyle = PelroZoDashStyle.DashDot;
					return pen;

					// SUA
				case AirspaceType.Aerial:
				case AirspaceType.Danger:
				case AirspaceType.Restricted:
					PelroZoPen suaPen = new PelroZoPen(
						ColorUtility.FromArgb((int)(255 * multiplier), suaOutlineColor), eighthMile, ColorUtility.FromArgb(0, 0, 0));
					// Inactive SUA is both faded and dashed, so it stays distinct even where the
					// fade is hard to see.
					if (airspace.Active == AirspaceActive.Inactive)
						suaPen.DashStyle = PelroZoDashStyle.Dash;

					return suaPen;

					// MATZ
				case AirspaceType.Matz:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(255 * multiplier), matzOutlineColor), eighthMile * 1.25f, matzShadowColor) { DashStyle = PelroZoDashStyle.Dot };

					// ATZ
				case AirspaceType.Atz:
					return new PelroZoPen(
						ColorUtility.FromArgb((int)(255 * multiplier), atzOutlineColor), eighthMile * 1.25f, atzShadowColor) { DashStyle = PelroZoDashStyle.Dot };
					
					// CMA / CTA
				case AirspaceType.ClassC:
				case AirspaceType.ClassD:
					// The color comes from the classification. A CTR subtype is dashed unless it
					// is class A, so a class D CTR is dashed but a class A CTR is solid. A class G
					// classification makes GetControlledAirspaceBorderColor throw.
					PelroZoPen controlledPen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 1.33f,
						ColorUtility.FromArgb(0, 0, 0));
					if (airspace.SubType == "CTR" && airspace.Classification != AirspaceClassification.A)
						controlledPen.DashStyle = PelroZoDashStyle.Dash;
					
					return controlledPen;

					// Glider site / Parachute	
				case AirspaceType.Glider:
				case AirspaceType.Parachute:
					return new PelroZoPen(sportingOutlineColor, eighthMile * 0.9f, sportingShadowColor) { DashStyle = PelroZoDashStyle.Dot };


					// NOTAM
				case AirspaceType.Notam:
					// NOTAM-typed airspace that is not actually a Notam object is styled with
					// DummyNotam, so CreateNotamPen always receives an object. Whatever outline
					// color that pen had is then overwritten with magenta.
					Notam notam = airspace as Notam;
					if (notam == null) notam = DummyNotam;
					
					PelroZoPen notamPen = CreateNotamPen(notam, eighthMile);
					notamPen.OutlineColor = ColorUtility.FromArgb(255, 0, 255);
					return notamPen;

					// Other
				case AirspaceType.Other:
					return new PelroZoPen(otherOutlineColor, eighthMile) { DashStyle = PelroZoDashStyle.Dash };
			}
			return null;
		}

		/// <summary>
		/// Class A maps to magenta, classes E and F to green, and Uncontrolled or any unlisted
		/// class to the cyan class D color. Class G throws NotSupportedException.
		/// </summary>
		static Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
		{
			switch (classification)
			{
					// Class A
				case AirspaceClassification.A:
					return classAOutlineColor;

					// Class B, C, D or no specified class
				case AirspaceClassification.Uncontrolled:
				default:
					return classDOutlineColor;

					// Class E, F
				case AirspaceClassification.E:
				case AirspaceClassification.F:
					return classEOutlineColor;

					// Class G
				case AirspaceClassification.G:
					throw new NotSupportedException();
			}
		}

		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			// NeverFill is assigned before the switch so every return path, including types with
			// no brush, leaves the out parameter set.
			fillRule = AirspaceFillRule.NeverFill;
			
			float multiplier = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1f;
			switch (airspace.Type)
			{
					// FIR
				case AirspaceType.Firnza:
					return null;

					// SUA
				case AirspaceType.Aerial:
				case AirspaceType.Danger:
				case AirspaceType.Restricted:
					// Only special-use airspace is filled. HIRTA uses a backward hatch and is
					// filled at ground level; every other SUA subtype uses a forward hatch and is
					// never filled. The hatch color has alpha 128, or 38 when inactive (128 * 0.3
					// = 38.4, truncated), drawn over a fully transparent background.
					PelroZoHatchStyle style = airspace.SubType == "HIRTA" ? PelroZoHatchStyle.BackwardDiagonal : PelroZoHatchStyle.ForwardDiagonal;
					if (airspace.SubType == "HIRTA")
					{
						fillRule = AirspaceFillRule.FillAtGroundLevel;
					}
					else
						fillRule = AirspaceFillRule.NeverFill;
					return new PelroZoHatchBrush(style,
						ColorUtility.FromArgb((int)(128 * multiplier), suaOutlineColor), ColorUtility.FromArgb(0, 255, 255, 255));

					// MATZ / ATZ
				case AirspaceType.Matz:
				case AirspaceType.Atz:
					return null;

					// CMA / CTA
				case AirspaceType.ClassC:
				case AirspaceType.ClassD:
					return null;
				
				// Glider / Parachute
				case AirspaceType.Glider:
				case AirspaceType.Parachute:
					return null;

				case AirspaceType.Notam:
					// The result of the as-cast goes straight to CreateNotamBrush, so a non-Notam
					// object arrives there as null.
					return CreateNotamBrush(airspace as Notam);

				case AirspaceType.Other:
					return null;
			}
			return null;
		}

		#endregion

		#region Obstructions

		static readonly Color obstructionColor = ColorUtility.FromArgb(255, 165, 0);
		static readonly Color obstructionLinkColor = ColorUtility.FromArgb(255, 255, 0);

		public override Color ObstructionLinkColor { get { return obstructionLinkColor; } }
		public override Color ObstructionColor { get { return obstructionColor; } }

		#endregion

		#region Terrain

		/// <summary>
		/// The keys rise from 1000 to 10000, each paired with a color; GetTerrainColors returns
		/// this same array for every scale.
		/// </summary>
		static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
		{
			new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(45, 94, 0)),
			new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(71, 108, 0)),
			new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(99, 124, 6)),
			new KeyValuePair<int, Color>(4000, ColorUtility.FromArgb(130, 139, 20)),
			new KeyValuePair<int, Color>(6000, ColorUtility.FromArgb(183, 165, 37)),
			new KeyValuePair<int, Color>(8000, ColorUtility.FromArgb(212, 184, 49)),
			new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(167, 106, 13))
		};

		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}

		#endregion

		#region Land

		/// <summary>
		/// The sea uses the same opaque color as the crops and bare-land brush.
		/// </summary>
		static readonly Color seaColor = ColorUtility.FromArgb(0, 0, 160);
		static readonly Color landOutlineColor = ColorUtility.FromArgb(54, 86, 9);
		static readonly Color textAnnotationColor = ColorUtility.White;

		public override Color SeaColor { get { return seaColor; } }

		public override Color TextAnnotationColor { get { return textAnnotationColor; } }

		public override Color LandOutlineColor { get { return landOutlineColor; } }

		#endregion

		#region Could be reused elsewhere

		/// <summary>
		/// These are single static instances returned on every call, so any change a caller makes
		/// to them is seen by every later use, across all renderer instances.
		/// </summary>
		static readonly PelroZoBrush townWaypointBrush =
			new PelroZoSolidBrush(ColorUtility.FromArgb(255, 140, 0));

		static readonly PelroZoPen townWaypointPen = new PelroZoPen(ColorUtility.Black);

		public override PelroZoBrush TownWaypointBrush { get { return townWaypointBrush; } }
		public override PelroZoPen TownWaypointPen { get { return townWaypointPen; } }

		#endregion

		#region Virtual Radar

		static readonly Color virtualRadarLandOutlineColor = ColorUtility.FromArgb(0, 128, 0);
		static readonly Color virtualRadarLandFillColor1 = ColorUtility.FromArgb(132, 208, 61);
		static readonly Color virtualRadarLandFillColor2 = ColorUtility.FromArgb(106, 170, 30);
		static readonly Color virtualRadarSkyColor1 = ColorUtility.FromArgb(18, 92, 182);
		static readonly Color virtualRadarSkyColor2 = ColorUtility.FromArgb(100, 181, 182);


		public override Color VirtualRadarSkyColor1 { get { return virtualRadarSkyColor1; } }
		public override Color VirtualRadarSkyColor2 { get { return virtualRadarSkyColor2; } }

		#endregion

		#region River

		static readonly Color riverColor = ColorUtility.FromArgb(20, 24, 255);

		public override System.Drawing.Color RiverColor { get { return riverColor; } }

		#endregion

		#region Roads

		static readonly Color roadColor = ColorUtility.FromArgb(217, 18, 31);
		static readonly Color roadMedianColor = ColorUtility.FromArgb(253, 252, 252);		

		/// <summary>
		/// Roads with a median get a wider red pen, at least 3 and otherwise 1.2 eighth-miles, plus
		/// a 1-wide median pen. Other roads are at least 1.5 wide and otherwise 0.7 eighth-miles,
		/// with medianPen left null. Example: with eighthMile 2 the widths are 3 and 1.5; with
		/// eighthMile 5 they are 6 and 3.5.
		/// </summary>
		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;
			if (road.Median)
			{
				medianPen = new PelroZoPen(roadMedianColor, 1);
				return new PelroZoPen(roadColor, Math.Max(3, projection.EighthMile * 1.2f));
			}

			return new PelroZoPen(roadColor, Math.Max(1.5f, projection.EighthMile * 0.7f));
		}

		#endregion

		#region Railways

		static readonly Color railwayColor = ColorUtility.FromArgb(58, 47, 48);
		
		public override Color RailwayColor
		{
			get { return railwayColor; }
		}

		#endregion

		#region Waypoints, annotations

		/// <summary>
		/// These colors are read by CreateWaypointSymbol and CreateEntityLabel. User-waypoint and
		/// reporting-point labels share the same pink as the ATZ outline.
		/// </summary>
		static readonly Color CivilianAirfieldColor = ColorUtility.FromArgb(100, 149, 237);
		static readonly Color MilitaryAirfieldColor = ColorUtility.FromArgb(199, 21, 133);
		static readonly Color FarmStripColor = ColorUtility.FromArgb(50, 205, 50);
		static readonly Color DisusedAirfieldColor = ColorUtility.FromArgb(255, 106, 0);
		static readonly Color UserWaypointLabelColor = ColorUtility.FromArgb(255, 192, 203);
		static readonly Color ReportingPointLabelColor = ColorUtility.FromArgb(255, 192, 203);
		static readonly Color RadioAidLabelColor = ColorUtility.FromArgb(200, 200, 255);
		static readonly Color TownLabelColor = ColorUtility.FromArgb(255, 255, 64);

		static readonly Color VisualReportingPointFillColor = ColorUtility.FromArgb(255, 255, 255);
		static readonly Color VisualReportingPointOutlineColor = ColorUtility.FromArgb(0, 0, 139);
		static readonly Color AirwaysReportingPointOutlineColor = ColorUtility.FromArgb(0, 255, 255);
		static readonly Color RadioAidColor = ColorUtility.FromArgb(135, 206, 250);



		#endregion
	}
}
