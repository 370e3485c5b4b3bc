/*
 * Supplies the Italian chart style by overriding PelroZo1ChartRenderer. Each override turns a
 * ground cover, airspace, road, entity or waypoint into a pen, brush, colour or label, and cases
 * it does not handle fall back to the base class. Airspace outlines and fills are chosen by
 * airspace type, and most of them fade to 30% alpha when the airspace is inactive. The static
 * urban pen and brush serve both urban ground cover and town waypoints, so a change to either one
 * changes both.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using SD = System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Chart renderer for Italian Avioportolano VFR charts
	/// </summary>
	class ItalianChartRenderer : PelroZo1ChartRenderer
	{
		/// <summary>
		/// Terrain colour table with keys in ascending order from 250 to 15000. GetTerrainColors
		/// returns this same array at every scale, so callers share one instance.
		/// </summary>
		private static readonly KeyValuePair<int, SD.Color>[] terrainColors = new KeyValuePair<int, SD.Color>[]{
			new KeyValuePair<int, SD.Color>(250, ColorUtility.FromArgb(255, 255, 255)),
			new KeyValuePair<int, SD.Color>(500, ColorUtility.FromArgb(235 , 232 , 227)),
			new KeyValuePair<int, SD.Color>(1000, ColorUtility.FromArgb(235 , 242 , 204)),
			new KeyValuePair<int, SD.Color>(2000, ColorUtility.FromArgb(212 , 222 , 140)),
			new KeyValuePair<int, SD.Color>(3000, ColorUtility.FromArgb(242 , 227 , 199)),
			new KeyValuePair<int, SD.Color>(5000, ColorUtility.FromArgb(237 , 204 , 163)),
			new KeyValuePair<int, SD.Color>(8000, ColorUtility.FromArgb(229 , 194 , 138)),
			new KeyValuePair<int, SD.Color>(11000, ColorUtility.FromArgb(217 , 181 , 130)),
			new KeyValuePair<int, SD.Color>(15000, ColorUtility.FromArgb(208 , 134 , 69))
		};
		/// <summary>
		/// This pen and the brush below are static, so one instance serves every call. They are
		/// used by the urban ground-cover case and by TownWaypointPen and TownWaypointBrush.
		/// </summary>
		private static PelroZoPen urbanAreaPen = new PelroZoPen(ColorUtility.FromArgb(186, 103, 31));
		private static PelroZoBrush urbanAreaBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(232, 130, 5));

		public override string ShortName {
			get { return "itap"; }
		}

		public override string FriendlyName {
			get { return "Italian Avioportolano VFR"; }
		}
		

		public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			// The out parameter must be assigned on every path. The default branch lets the base
			// method overwrite it.
			borderPen = null;
			switch (type) {
				case GroundCoverType.Water: 
				case GroundCoverType.BigWater: 
					// Same colour as SeaColor and RiverColor. A new brush is made on each call,
					// unlike the shared urban brush.
					return new PelroZoSolidBrush(ColorUtility.FromArgb(189, 224, 237));
				case GroundCoverType.Urban:
					borderPen = urbanAreaPen;
					return urbanAreaBrush;					
				default:
					return base.CreateGroundCoverBrush(projection, type, out borderPen);
			}
		}


		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			// No airspace of any type is aggregated in this style.
			return false;
		}

		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			// All based on type and active status
			float alpha = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1f; 
			// alpha scales the alpha channel of several colours below. For an inactive airspace,
			// 255 becomes (int)(255 * 0.3) = 76. The Restricted, ATZ/TMZ, military, alert and
			// boundary-class pens ignore it.
			switch (airspace.Type) {
				case AirspaceType.Restricted:
					// Restricted airspace gets a white line with a black outline, one eighth-mile
					// wide.
					return new PelroZoPen(ColorUtility.White, eighthMile) { OutlineColor = ColorUtility.Black };
					
				case AirspaceType.Prohibited:
				case AirspaceType.Danger:
				case AirspaceType.HangGlidingArea:
					// A floor above zero selects blue (62,74,153), otherwise red (226,21,26).
					// These types are drawn 1.5 eighth-miles wide, while the FIR/HTZ case below is
					// one eighth-mile wide.
					if (airspace.VerticalGeometry.Bottom.Value > 0)
						return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), 62, 74, 153), eighthMile * 1.5f);
					else
						return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), 226, 21, 26), eighthMile * 1.5f);
				
				case AirspaceType.FIRClass:
				case AirspaceType.HTZClass:
					if (airspace.VerticalGeometry.Bottom.Value > 0)
						return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), 62, 74, 153), eighthMile);
					else
						return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), 226, 21, 26), eighthMile);
				
				case AirspaceType.DangerArea:
				case AirspaceType.ProhibitedArea:
					// No outline for these types; they show only through the translucent black
					// fill from CreateAirspaceFillBrush.
					return null;

				case AirspaceType.TMZBoundary:
				case AirspaceType.ATZ:
					return new PelroZoPen(ColorUtility.FromArgb(253, 196, 0), eighthMile);
					
				case AirspaceType.Notam:
					// An airspace typed Notam that is not a Notam instance falls through to a
					// 1-pixel purple pen with alpha 100.
					Notam notam = airspace as Notam;
					if (notam != null)
						return ChartRenderer.CreateNotamPen(notam, eighthMile);
					return new PelroZoPen(ColorUtility.FromArgb(100, 139, 0, 139), 1);
				
				case AirspaceType.Military:
					// The widest line in this style, two eighth-miles, with a fixed colour
					// whatever the active status.
					return new PelroZoPen(ColorUtility.FromArgb(210, 105, 30), eighthMile * 2);

				case AirspaceType.Alert:
					return new PelroZoPen(ColorUtility.FromArgb(20, 124, 54), eighthMile * 1.5f);
				
				case AirspaceType.BoundaryClass:
					// Bird Zone?					
					if (AirspaceEntity.IsBirdZone(airspace)) {
						return new PelroZoPen(ColorUtility.FromArgb(20, 124, 54), eighthMile * 1.5f);
					}
					return new PelroZoPen(ColorUtility.FromArgb(150, 0, 0, 139), eighthMile * 1.2f) { 
						DashStyle = PelroZoDashStyle.Dash
					};
				
				default:
					// Airspace types not listed get no outline.
					return null;
			}
		}

		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			// The default fill rule for every branch that does not set NeverFill, such as
			// DangerArea, ATZ, Notam and unlisted types.
			fillRule = AirspaceFillRule.FillAtGroundLevel; 

			// All based on type and active status
			float alpha = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1f; 
			// Fill alphas scale the same way: when inactive, 128 becomes 38, 51 becomes 15 and 102
			// becomes 30.
			switch (airspace.Type) {
				case AirspaceType.Prohibited:
				case AirspaceType.Danger:
				case AirspaceType.HangGlidingArea:
					fillRule = AirspaceFillRule.NeverFill;
					// A diagonal hatch on a transparent background. It is blue at alpha 128 when
					// the floor is above zero, and dark red at alpha 153 otherwise.
					if (airspace.VerticalGeometry.Bottom.Value > 0)
						return new PelroZoHatchBrush(PelroZoHatchStyle.LightDownwardDiagonal,
							ColorUtility.FromArgb((int)(128 * alpha), 62, 74, 153), ColorUtility.Transparent);
					else
						return new PelroZoHatchBrush(PelroZoHatchStyle.LightDownwardDiagonal,
							ColorUtility.FromArgb((int)(153 * alpha), 124, 32, 28), ColorUtility.Transparent);

				case AirspaceType.DangerArea:
				case AirspaceType.ProhibitedArea:
					// Translucent black, alpha 51 when active or 15 when inactive, filled under
					// the default rule.
					return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(51 * alpha), 0, 0, 0));

				case AirspaceType.FIRClass:
				case AirspaceType.HTZClass:
					fillRule = AirspaceFillRule.NeverFill;
					if (airspace.VerticalGeometry.Bottom.Value > 0)
						return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(128 * alpha), 70, 112, 182));
					else
						return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(128 * alpha), 226, 21, 26));

				case AirspaceType.TMZBoundary:
				case AirspaceType.ATZ:
					return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(102 * alpha), 253 , 196 , 0));
				
				case AirspaceType.Notam:
					// Passes the airspace cast to Notam, which is null if the airspace is not a
					// Notam.
					return ChartRenderer.CreateNotamBrush(airspace as Notam);

				case AirspaceType.Military:
					fillRule = AirspaceFillRule.NeverFill;
					// Fixed alpha of 100, not scaled by active status.
					return new PelroZoSolidBrush(ColorUtility.FromArgb(100, 210, 105, 30));

				case AirspaceType.Alert:
					// Transparent
					fillRule = AirspaceFillRule.NeverFill;
					return new PelroZoHatchBrush(PelroZoHatchStyle.LightDownwardDiagonal, 
						ColorUtility.FromArgb((int)(128*alpha), 20, 124, 20), ColorUtility.Transparent);
					
				case AirspaceType.BoundaryClass:
					fillRule = AirspaceFillRule.NeverFill;
					// Bird Zone?					
					if (AirspaceEntity.IsBirdZone(airspace)) {
						return new PelroZoHatchBrush(PelroZoHatchStyle.LightDownwardDiagonal,
							ColorUtility.FromArgb((int)(128*alpha), 20, 124, 20), ColorUtility.Transparent);
					}
					return null;

				default:
					return null;
			}
		}


		public override KeyValuePair<int, SD.Color>[] GetTerrainColors(double scale)
		{
			// The scale argument is ignored; the same table is used at every scale.
			return terrainColors;
		}

		public override PelroZoPen TownWaypointPen
		{
			get {
				// The same pen instance used for urban ground-cover borders.
				return urbanAreaPen;
			}
		}

		public override PelroZoBrush TownWaypointBrush
		{
			get {
				return urbanAreaBrush;
			}
		}


		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;
			// Roads with a median get a yellow 1-pixel median pen plus a wider red road pen. Other
			// roads get a narrower pen and a null median pen.
			if (road.Median) {
				medianPen = new PelroZoPen(ColorUtility.FromArgb(247, 231 , 45), 1);
				// The width has a floor of 3. EighthMile 2 gives 2.4, which is raised to 3;
				// EighthMile 5 gives 6.
				return new PelroZoPen(ColorUtility.FromArgb(218 , 86 , 66), Math.Max(3, projection.EighthMile * 1.2f));
			} else {
				// The width has a floor of 1.5. EighthMile 4 gives 2.8; EighthMile 1 gives 0.7,
				// which is raised to 1.5.
				return new PelroZoPen(ColorUtility.FromArgb(218 , 86 , 66), Math.Max(1.5f, projection.EighthMile * 0.7f));
			}
		}

		public override SD.Color RailwayColor {
			get { return ColorUtility.Black; }
		}

		public override SD.Color SeaColor {
			get { 
				return ColorUtility.FromArgb(189, 224, 237);
			}
		}

		public override SD.Color RiverColor
		{
			get {
				return ColorUtility.FromArgb(189, 224, 237);
			}
		}

		public override SD.Color LandOutlineColor {
			get { 
				return ColorUtility.FromArgb(159, 197, 95);
			}
		}

		public override SD.Color SpotElevationColor
		{
			get {
				return ColorUtility.FromArgb(86, 34, 0);
			}
		}

		public override PelroZoLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing)
		{
            // The type tests run in order and the first match wins. Entities that match none of
            // them get a null label.
            Aerodrome airfield = entity as Aerodrome;
			if (airfield != null)
				return CreateAirfieldLabel(airfield, ColorUtility.Black, ColorUtility.White, options, scale, printing);

			ReportingPoint report = entity as ReportingPoint;
			if (report != null)
				return new PelroZoLabel(entity.Name, ColorUtility.FromArgb(62, 74, 153), 10, PelroZoFontStyle.MediumItalic);
					
			RadioAid aid = entity as RadioAid;
			if (aid != null) {
				return new PelroZoLabel(aid.Identifier, ColorUtility.Black, 25, PelroZoFontStyle.Small);
			}
			
			Town town = entity as Town;
			if (town != null) {
				return new PelroZoLabel(entity.Name, ColorUtility.FromArgb(61, 24, 0), 30, town.Importance == TownImportance.Major ? PelroZoFontStyle.Medium : PelroZoFontStyle.Small); 
			}

		    UserWaypoint uw = entity as UserWaypoint;
		    if (uw != null) {
                return new PelroZoLabel(entity.Name, ChartRenderer.UserWaypointLabelColor, 15, PelroZoFontStyle.Small) { ShadowColor = ColorUtility.White };
		    }

		    Obstruction obs = entity as Obstruction;
		    if (obs != null) {
		        bool showHeight;
                // Wind turbines stop showing a height at lower scale values than other
                // obstructions: 250000 on screen and 350000 printed, against 350000 and 500000. In
                // both cases Height must be at least 500.
                if (obs.Type == ObstructionType.WindTurbine || obs.Type == ObstructionType.WindTurbineFarm)
		            showHeight = ((!printing && scale <= 250000) || (printing && scale <= 350000)) && obs.Height >= 500;
		        else
		            showHeight = ((!printing && scale <= 350000) || (printing && scale <= 500000)) && obs.Height >= 500;
				if (showHeight) {
					string s = String.Empty; 
					// Up to scale 100000 the full altitude is formatted. Above that, the altitude
					// is rounded up to the next hundred and shown in thousands with one decimal.
					// For example, 1234 gives Ceiling(12.34) = 13, which is shown as 1.3.
					if (scale <= 100000) {
						s = FormattingOptions.Default.FormatVerticalDistance(obs.Altitude);
					} else {
						int altitude = (int)Math.Ceiling(obs.Altitude / 100.0);
						// Formats with the current culture, so the decimal separator follows the
						// user's locale.
						s = (altitude / 10.0).ToString("f1", System.Globalization.CultureInfo.CurrentCulture);
					}
					return new PelroZoLabel(s, ObstructionColor, 35, PelroZoFontStyle.Small);
				} else
					return null;
		    }

		    SpotElevation spotEl = entity as SpotElevation;
			if (spotEl != null) {
				string s = FormattingOptions.Default.FormatVerticalDistance(spotEl.Elevation, false);
				return new PelroZoLabel(s, ColorUtility.FromArgb(86, 34, 0), 40, PelroZoFontStyle.Small);
			}

			return null;
		}

		public override PelroZoWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness)
		{
			// Aerodromes whose primary traffic is gliders get a null brush and so show only an
			// outline. All other aerodromes are filled white.
			Aerodrome field = waypoint as Aerodrome;
			if (field != null) {
				PelroZoPen pen = new PelroZoPen(ColorUtility.Black, outlineThickness);
				PelroZoBrush brush = null;
			    if (field.TrafficType != AirfieldPrimaryTrafficType.Gliders)
					brush = new PelroZoSolidBrush(ColorUtility.White);
				return new PelroZoWaypointSymbol(pen, brush);
			}
			
			if (waypoint is VisualReportingPoint) {
				return new PelroZoWaypointSymbol(new PelroZoPen(ColorUtility.Black, outlineThickness), new PelroZoSolidBrush(ColorUtility.White) );
			}
			
			if (waypoint is InstrumentReportingPoint) {
				// Instrument reporting points and radio aids get outline-only symbols, unlike
				// visual reporting points, which are filled white.
				return new PelroZoWaypointSymbol(new PelroZoPen(ColorUtility.Black, outlineThickness));
			}
			
			if (waypoint is RadioAid) {
				return new PelroZoWaypointSymbol(new PelroZoPen(ColorUtility.Black, outlineThickness));
			}
						
			// Any other waypoint type throws, so a new waypoint class needs its own branch here.
			throw new NotSupportedException();
		}

	}
}
