/*
 * Supplies the colours, pens, brushes, waypoint symbols and labels of one chart style, each chosen
 * by a switch or a chain of type checks on the entity or airspace passed in. The colours and the
 * town pen and brush are static, so every instance shares them. Most Create methods build a new
 * pen or brush on each call, and return null when a type is not drawn. Airspace that is inactive
 * or intermittently inactive is faded to 30% alpha for some types only. Controlled airspace takes
 * its colour from its classification, and only the types allowed by CanAirspaceBeAggregated are
 * merged and tinted as one block.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The standard PelroZo chart style, and the base of the authority styles (UK CAA, German,
	/// French, Italian) and of PelroZo 2 and 3, which change only part of it.
	/// </summary>
	internal class PelroZo1ChartRenderer : ChartRenderer
	{
		public PelroZo1ChartRenderer()
		{
		}

		public override string ShortName { get { return "sd1"; } }

		public override string FriendlyName { get { return "PelroZo"; } }

		#region Colours

		private static readonly Color seaColor = ColorUtility.FromArgb(170, 211, 232);
		private static readonly Color landOutlineColor = ColorUtility.FromArgb(90, 160, 205);
		private static readonly Color riverColor = ColorUtility.FromArgb(60, 150, 215);
		private static readonly Color railwayColor = ColorUtility.FromArgb(60, 60, 60);

		/// <summary>
		/// Several of these hold the same value (controlled airspace, ATZ, airfields and reporting
		/// points), so those features look alike but can be recoloured one at a time.
		/// </summary>
		private static readonly Color controlledColor = ColorUtility.FromArgb(30, 60, 170);
		private static readonly Color classAColor = ColorUtility.FromArgb(200, 20, 40);
		private static readonly Color classEColor = ColorUtility.FromArgb(60, 140, 60);
		private static readonly Color atzColor = ColorUtility.FromArgb(30, 60, 170);
		private static readonly Color matzColor = ColorUtility.FromArgb(110, 110, 150);
		private static readonly Color suaColor = ColorUtility.FromArgb(210, 0, 0);
		private static readonly Color firColor = ColorUtility.FromArgb(0, 90, 160);
		private static readonly Color sportingColor = ColorUtility.FromArgb(190, 120, 0);
		private static readonly Color mandatoryZoneColor = ColorUtility.FromArgb(140, 40, 140);
		private static readonly Color otherColor = ColorUtility.FromArgb(120, 120, 120);

		private static readonly Color airfieldColor = ColorUtility.FromArgb(30, 60, 170);
		private static readonly Color militaryAirfieldColor = ColorUtility.FromArgb(150, 20, 100);
		private static readonly Color disusedAirfieldColor = ColorUtility.FromArgb(130, 130, 130);
		private static readonly Color reportingPointColor = ColorUtility.FromArgb(30, 60, 170);
		private static readonly Color radioAidColor = ColorUtility.FromArgb(0, 70, 120);
		private static readonly Color townLabelColor = ColorUtility.FromArgb(40, 40, 40);

		/// <summary>
		/// Handed out as the same instances by TownWaypointPen, TownWaypointBrush and
		/// CreateGroundCoverBrush for built-up areas, unlike the pens and brushes the other Create
		/// methods build afresh on each call.
		/// </summary>
		private static readonly PelroZoBrush townWaypointBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(250, 215, 90));
		private static readonly PelroZoPen townWaypointPen = new PelroZoPen(ColorUtility.FromArgb(150, 110, 20));

		/// <summary>
		/// Ascending elevation bands, shared by every call and every scale: callers must not
		/// change the array.
		/// </summary>
		private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
		{
			new KeyValuePair<int, Color>(500, ColorUtility.FromArgb(222, 238, 200)),
			new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(236, 240, 190)),
			new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(240, 226, 170)),
			new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(232, 206, 150)),
			new KeyValuePair<int, Color>(5000, ColorUtility.FromArgb(220, 184, 130)),
			new KeyValuePair<int, Color>(8000, ColorUtility.FromArgb(200, 160, 110)),
			new KeyValuePair<int, Color>(12000, ColorUtility.FromArgb(180, 140, 100)),
			new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(235, 235, 245))
		};

		#endregion

		#region Land, sea and lines

		public override Color SeaColor { get { return seaColor; } }

		public override Color LandOutlineColor { get { return landOutlineColor; } }

		public override Color RiverColor { get { return riverColor; } }

		public override Color RailwayColor { get { return railwayColor; } }

		public override PelroZoPen TownWaypointPen { get { return townWaypointPen; } }

		public override PelroZoBrush TownWaypointBrush { get { return townWaypointBrush; } }

		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}

		/// <summary>
		/// CommonRenderer's scale factor for the styles' pens: 1 + factor at minimumScale and
		/// closer, 1 at maximumScale and beyond.
		/// </summary>
		protected static float GetScale(MercatorProjection projection, float minimumScale, float maximumScale, float factor)
		{
			return CommonRenderer.GetScale(projection, minimumScale, maximumScale, factor);
		}

		/// <summary>
		/// Woods and built-up areas get the PelroZo tints; other covers are drawn as the base
		/// renderer draws them.
		/// </summary>
		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			// An out parameter must be set on every path; the wooded cases leave it null, so woods
			// are drawn with no border.
			borderPen = null;

			switch (type)
			{
				case GroundCoverType.Trees:
				case GroundCoverType.Forest:
				case GroundCoverType.MixedForest:
				case GroundCoverType.WoodedArea:
				case GroundCoverType.thickforest:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(90, 110, 180, 60));
				case GroundCoverType.BuiltUp:
				case GroundCoverType.BuiltUpArea:
				case GroundCoverType.CityUrban:
					borderPen = townWaypointPen;
					return townWaypointBrush;
				// Lakes and reservoirs use the sea colour with a river-coloured edge, so inland
				// water matches the sea.
				case GroundCoverType.Lake:
				case GroundCoverType.Reservoir:
				case GroundCoverType.ReservoirOrLock:
					borderPen = new PelroZoPen(riverColor);
					return new PelroZoSolidBrush(seaColor);
			}

			// Cover types not listed above keep the base renderer's brush and border.
			return base.CreateGroundCoverBrush(projection, type, out borderPen);
		}

		/// <summary>
		/// Dual carriageways are drawn wide with a white median; both fade towards 1:50,000.
		/// </summary>
		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;
			// With the scale limits and factor here, GetScale gives 1.75 at 1:50,000 and closer
			// and 1 at 1:100,000 and beyond, so fade runs from 0.25 up to 1: the road alpha is 50
			// close in and 200 further out; between the two it follows GetScale.
			float fade = 2 - GetScale(projection, 50000f, 100000f, 0.75f);
			Color color = ColorUtility.FromArgb((int)(200 * fade), 210, 40, 40);

			if (road.Median)
			{
				// The median alpha follows the same fade: 63 close in (255 × 0.25) and 255 at
				// 1:100,000 and beyond.
				medianPen = new PelroZoPen(ColorUtility.FromArgb((int)(255 * fade), 255, 255, 255), 1);
				// Dual carriageways are 1.2 times EighthMile wide but never under 3, so EighthMile
				// 5 gives 6 and EighthMile 2 gives 3.
				return new PelroZoPen(color, Math.Max(3.0f, projection.EighthMile * 1.2f));
			}

			// Other roads are 0.7 times EighthMile wide, with 1.5 as the least width.
			return new PelroZoPen(color, Math.Max(1.5f, projection.EighthMile * 0.7f));
		}

		#endregion

		#region Airspace

		/// <summary>
		/// Widths are whole or fractional multiples of eighthMile (1, 1.33, 1.5 or 3 times it). The
		/// alpha fade applies only to prohibited, restricted, danger and sporting areas; all other
		/// types keep full opacity even when inactive.
		/// </summary>
		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			// Inactive areas keep their line at 30% alpha: an opaque 255 becomes 76.
			float alpha = airspace.Active == AirspaceActive.Inactive || airspace.Active == AirspaceActive.IntermittentlyInactive ? 0.3f : 1f;

			switch (airspace.Type)
			{
				case AirspaceType.Fir:
				case AirspaceType.Firnza:
					return new PelroZoPen(firColor, eighthMile * 1.5f) { DashStyle = PelroZoDashStyle.DashDot };

				case AirspaceType.A:
				case AirspaceType.Class_A:
					return new PelroZoPen(classAColor, eighthMile * 1.33f);

				case AirspaceType.B:
				case AirspaceType.C:
				case AirspaceType.D:
				case AirspaceType.Cta:
				case AirspaceType.Cta1:
				case AirspaceType.Tma:
				case AirspaceType.ControlArea:
					// Colour follows the classification, not the type, so a class A TMA is drawn
					// in the class A red.
					return new PelroZoPen(GetControlledAirspaceColor(airspace.Classification), eighthMile * 1.33f);

				case AirspaceType.E:
					return new PelroZoPen(classEColor, eighthMile) { DashStyle = PelroZoDashStyle.Dash };

				case AirspaceType.Ctr:
				case AirspaceType.ControlZone:
					// Control zones are dashed so they stand apart from the areas above them.
					return new PelroZoPen(GetControlledAirspaceColor(airspace.Classification), eighthMile * 1.33f) { DashStyle = PelroZoDashStyle.LongDash1 };

				case AirspaceType.Atz:
					return new PelroZoPen(atzColor, eighthMile);

				case AirspaceType.Matz:
					return new PelroZoPen(matzColor, eighthMile) { DashStyle = PelroZoDashStyle.Dot };

				case AirspaceType.P:
				case AirspaceType.Prohibited:
				case AirspaceType.ProhibitedArea:
				case AirspaceType.Restricted:
					return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), suaColor), eighthMile * 1.33f);

				case AirspaceType.Danger:
				case AirspaceType.DangerArea:
				case AirspaceType.TemporaryDangerArea:
					PelroZoPen dangerPen = new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), suaColor), eighthMile);
					// Danger areas that are only sometimes active are dashed as well as faded.
					if (alpha < 1f)
						dangerPen.DashStyle = PelroZoDashStyle.Dash;
					return dangerPen;

				case AirspaceType.Training:
				case AirspaceType.GSEC:
				case AirspaceType.Glider:
				case AirspaceType.Gliding:
				case AirspaceType.Parachute:
					return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), sportingColor), eighthMile) { DashStyle = PelroZoDashStyle.Dot };

				case AirspaceType.Tmz:
				case AirspaceType.TransponderMandatoryZone:
					// Transponder zones use a fixed alpha of 128 and a line three times eighthMile
					// wide, whatever their activity.
					return new PelroZoPen(ColorUtility.FromArgb(128, mandatoryZoneColor), eighthMile * 3) { DashStyle = PelroZoDashStyle.CloseDots };

				case AirspaceType.RadioMandatoryZone:
					// A radio mandatory zone that IsTransponderMandatoryZone accepts is drawn
					// exactly as a transponder zone; any other is a thin dashed line at full
					// opacity.
					if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
						return new PelroZoPen(ColorUtility.FromArgb(128, mandatoryZoneColor), eighthMile * 3) { DashStyle = PelroZoDashStyle.CloseDots };
					return new PelroZoPen(mandatoryZoneColor, eighthMile) { DashStyle = PelroZoDashStyle.Dash };

				case AirspaceType.Notam:
				case AirspaceType.NoticeToAirMissions:
					Notam notam = airspace as Notam;
					// An airspace typed as a notice but not of the Notam class falls back to
					// DummyNotam, so CreateNotamPen always receives a Notam.
					if (notam == null) notam = DummyNotam;
					return CreateNotamPen(notam, eighthMile);

				case AirspaceType.GenericNotam:
				case AirspaceType.NTF:
				case AirspaceType.ADIZ:
				case AirspaceType.Ads:
				case AirspaceType.BasicServiceArea:
				case AirspaceType.Other:
					return new PelroZoPen(otherColor, eighthMile) { DashStyle = PelroZoDashStyle.Dash };
			}

			// Types with no case here (airways, UIRs, boundaries) get no outline.
			return null;
		}

		private static Color GetControlledAirspaceColor(AirspaceClassification classification)
		{
			// Class A maps to red, classes E, F and G to green, and every other classification, B,
			// C and D included, to the controlled blue.
			switch (classification)
			{
				case AirspaceClassification.A:
					return classAColor;
				case AirspaceClassification.E:
				case AirspaceClassification.F:
				case AirspaceClassification.G:
					return classEColor;
				default:
					return controlledColor;
			}
		}

		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			// Set before the switch so that each case that does not choose a rule, and the null
			// return, still leave it as FillAtGroundLevel.
			fillRule = AirspaceFillRule.FillAtGroundLevel;
			float alpha = airspace.Active == AirspaceActive.Inactive || airspace.Active == AirspaceActive.IntermittentlyInactive ? 0.3f : 1f;

			switch (airspace.Type)
			{
				case AirspaceType.P:
				case AirspaceType.Prohibited:
				case AirspaceType.ProhibitedArea:
				case AirspaceType.Restricted:
					// Prohibited and restricted areas are hatched at every level.
					fillRule = AirspaceFillRule.AlwaysFill;
					// Active areas are hatched at alpha 160; inactive ones at 48 (160 × 0.3).
					return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(160 * alpha), suaColor), ColorUtility.Transparent);

				case AirspaceType.Danger:
				case AirspaceType.DangerArea:
				case AirspaceType.TemporaryDangerArea:
					// The danger tint is very light: alpha 40 when active and 12 (40 × 0.3) when
					// inactive.
					return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(40 * alpha), suaColor));

				case AirspaceType.Ctr:
				case AirspaceType.ControlZone:
					// Control zones reach the ground, so they are tinted wherever they are drawn.
					return new PelroZoSolidBrush(ColorUtility.FromArgb(40, GetControlledAirspaceColor(airspace.Classification)));

				case AirspaceType.Atz:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(40, atzColor));

				case AirspaceType.Training:
				case AirspaceType.GSEC:
				case AirspaceType.Glider:
				case AirspaceType.Gliding:
				case AirspaceType.Parachute:
					fillRule = AirspaceFillRule.NeverFill;
					// The dots use alpha 128, or 38 when inactive (128 × 0.3 = 38.4, truncated by
					// the cast).
					return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb((int)(128 * alpha), sportingColor), ColorUtility.Transparent);

				case AirspaceType.RadioMandatoryZone:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(40, mandatoryZoneColor));

				case AirspaceType.Notam:
				case AirspaceType.NoticeToAirMissions:
					return CreateNotamBrush(airspace as Notam);
			}

			// Types with no case here, controlled areas included, get no fill brush; controlled
			// areas are tinted through the aggregate brush instead.
			return null;
		}

		/// <summary>
		/// Controlled airspace is drawn with a tinted band inside its edge, built once for each
		/// block of adjoining areas of one classification.
		/// </summary>
		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			// The same seven types as the controlled-airspace case of CreateAirspaceOutlinePen.
			switch (airspace.Type)
			{
				case AirspaceType.B:
				case AirspaceType.C:
				case AirspaceType.D:
				case AirspaceType.Cta:
				case AirspaceType.Cta1:
				case AirspaceType.Tma:
				case AirspaceType.ControlArea:
					return true;
			}
			return false;
		}

		public override bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
		{
			// Only the candidate is tested for type; the aggregate is expected to have passed
			// CanAirspaceBeAggregated already. Areas of one type group but different
			// classifications stay separate blocks.
			return CanAirspaceBeAggregated(candidate) && candidate.Classification == aggregate.Classification;
		}

		public override PelroZoBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, out float fillPenSize, out PelroZoPen pen)
		{
			pen = null;
			// Both out parameters are set before the early return, and the fill pen size is passed
			// through unchanged.
			fillPenSize = defaultFillPenSize;

			if (!CanAirspaceBeAggregated(airspace))
				return null;

			// The band uses the classification colour at alpha 90, more than twice the 40 used for
			// control-zone fills.
			return new PelroZoSolidBrush(ColorUtility.FromArgb(90, GetControlledAirspaceColor(airspace.Classification)));
		}

		#endregion

		#region Waypoints and labels

		private static Color GetAirfieldColor(Aerodrome airfield)
		{
			// Disused is tested first, so a disused military airfield is grey rather than military
			// purple.
			if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
				return disusedAirfieldColor;
			if (airfield.UsageType == AirfieldOwnership.Military)
				return militaryAirfieldColor;
			return airfieldColor;
		}

		/// <summary>
		/// Airfields, visual and instrument reporting points and radio aids have symbols; any other
		/// waypoint throws NotSupportedException.
		/// </summary>
		public override PelroZoWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness)
		{
			Aerodrome airfield = waypoint as Aerodrome;
			if (airfield != null)
				return new PelroZoWaypointSymbol(new PelroZoPen(GetAirfieldColor(airfield), outlineThickness), new PelroZoSolidBrush(ColorUtility.White));

			if (waypoint is VisualReportingPoint)
				return new PelroZoWaypointSymbol(new PelroZoPen(reportingPointColor, outlineThickness), new PelroZoSolidBrush(ColorUtility.White));
			if (waypoint is InstrumentReportingPoint)
				return new PelroZoWaypointSymbol(new PelroZoPen(reportingPointColor, outlineThickness));
			if (waypoint is RadioAid)
				return new PelroZoWaypointSymbol(new PelroZoPen(radioAidColor, outlineThickness));

			// Reached for any waypoint of another class, so callers must only ask for the four
			// kinds above.
			throw new NotSupportedException();
		}

		/// <summary>
		/// The airfield label every chart style uses, in the style's colours: the text follows the
		/// labelling option, the identifier is the fallback when the full text has no room, and
		/// the font is larger at 1:250,000 and closer (1:350,000 when printing).
		/// </summary>
		public static PelroZoLabel CreateAirfieldLabel(Aerodrome airfield, Color foreColor, Color backColor, EntityLabellingOptions options, double scale, bool printing)
		{
			// Airfields without an ICAO indicator are known by their own identifier.
			string identifier = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.Identifier;
			string text;

			switch (options.AirfieldLabelling)
			{
				case AirfieldLabellingType.IdentifierOnly:
					// For example, an airfield with an empty identifier is labelled with its name
					// even in this mode.
					text = identifier.Length > 0 ? identifier : airfield.Name;
					break;
				case AirfieldLabellingType.IdentifierAndName:
					// With identifier "XYZ" and name "Northfield" the text is "XYZ Northfield";
					// when the identifier equals the name it is written once.
					text = identifier.Length > 0 && identifier != airfield.Name ? identifier + " " + airfield.Name : airfield.Name;
					break;
				default:
					// The default mode, names only, falls back to the identifier for an unnamed
					// airfield.
					text = airfield.Name.Length > 0 ? airfield.Name : identifier;
					break;
			}

			// At 1:300,000 a print is close in and gets the medium font, while the screen at the
			// same scale gets the small one.
			bool closeIn = printing ? scale <= 350000 : scale <= 250000;

			PelroZoLabel label = new PelroZoLabel(text, foreColor, 5, closeIn ? PelroZoFontStyle.Medium : PelroZoFontStyle.Small);
			label.ShadowColor = backColor;
			// In IdentifierOnly mode the text usually is the identifier, so no alternative is set;
			// an empty identifier is never offered.
			if (identifier.Length > 0 && text != identifier)
				label.AlternativeText = new string[] { identifier };
			return label;
		}

		/// <summary>
		/// Type checks run in order, so an aerodrome is labelled as one before the reporting-point
		/// check; entities of other types get no label (null).
		/// </summary>
		public override PelroZoLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing)
		{
			Aerodrome airfield = entity as Aerodrome;
			if (airfield != null)
				return CreateAirfieldLabel(airfield, GetAirfieldColor(airfield), ColorUtility.White, options, scale, printing);

			ReportingPoint reportingPoint = entity as ReportingPoint;
			// Reporting points show their ChartName rather than their Name.
			if (reportingPoint != null)
				return new PelroZoLabel(reportingPoint.ChartName, reportingPointColor, 10, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.White };

			RadioAid radioAid = entity as RadioAid;
			if (radioAid != null)
				return new PelroZoLabel(radioAid.Identifier, radioAidColor, 25, PelroZoFontStyle.Medium) { ShadowColor = ColorUtility.White };

			Town town = entity as Town;
			if (town != null)
				return new PelroZoLabel(entity.Name, townLabelColor, 30, town.Importance == TownImportance.Capital ? PelroZoFontStyle.MediumBold : PelroZoFontStyle.SmallItalic);

			if (entity is UserWaypoint)
				return new PelroZoLabel(entity.Name, UserWaypointLabelColor, 15, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.White };

			Obstruction obstruction = entity as Obstruction;
			if (obstruction != null)
			{
				// Only obstructions at least 500 high are labelled, up to 1:350,000 on screen and
				// 1:500,000 when printing.
				bool show = ((!printing && scale <= 350000) || (printing && scale <= 500000)) && obstruction.Height >= 500;
				if (!show)
					return null;

				// The short form is formatted with the current culture, so its decimal separator
				// follows the user's settings.
				string text;
				// Close in the full altitude is written; further out it is rounded up to hundreds
				// and shown in thousands, so 1234 gives "1.3".
				if (scale <= 100000)
					text = FormattingOptions.Default.FormatVerticalDistance(obstruction.Altitude);
				else
					text = (Math.Ceiling(obstruction.Altitude / 100.0) / 10.0).ToString("f1", System.Globalization.CultureInfo.CurrentCulture);

				// Exactly 1:100,000 still uses the full altitude form, as the test is inclusive.
				return new PelroZoLabel(text, ObstructionColor, 35, PelroZoFontStyle.Small);
			}

			SpotElevation spotElevation = entity as SpotElevation;
			if (spotElevation != null)
				return new PelroZoLabel(FormattingOptions.Default.FormatVerticalDistance(spotElevation.Elevation, false), SpotElevationColor, 40, PelroZoFontStyle.Small);

			// Entities of any other type, and obstructions filtered out above, are left
			// unlabelled.
			return null;
		}

		#endregion
	}
}
