/*
 * Builds the pens, brushes, labels and colours used to draw a chart, with one shared renderer
 * selected through the static Current property. Subclasses supply the abstract pieces, such as
 * airspace outline pens and fills, terrain colours, entity labels and waypoint symbols, and may
 * override the virtual defaults for airways, rivers, railways, roads, ground cover and scenery
 * labels. Several helpers derive pen widths from a projection's WholeMile or EighthMile, clamp
 * them between a floor and a cap, and then pass them on to the abstract methods. Assigning a
 * different renderer to Current raises the static ChartRendererChanged event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using System.Runtime.CompilerServices;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Base for chart styles: the abstract members are the style-specific parts, and the virtual
	/// members give a default look that subclasses may replace.
	/// </summary>
	internal abstract class ChartRenderer
	{
		public static readonly Color UserWaypointLabelColor = ColorUtility.FromArgb(140, 0, 139);
		public static readonly Color MagicRedArrowsColor = ColorUtility.FromArgb(128, 128, 129);
		public static readonly Color DefaultNotamColor = ColorUtility.FromArgb(100, 139, 0, 139);


		/// <summary>
		/// The renderer shared by all callers; the static constructor sets it, and afterwards only
		/// the Current setter changes it.
		/// </summary>
		private static ChartRenderer current;
		/// <summary>
		/// Backing delegate for ChartRendererChanged; subscribing and unsubscribing are serialised
		/// by the synchronized accessors.
		/// </summary>
		private static EventHandler chartRendererChanged;
		/// <summary>
		/// Built once in the static constructor and handed to subclasses through DummyNotam, so
		/// they can reuse one Notam instance instead of constructing their own.
		/// </summary>
		private static Notam dummyNotam;
		private static readonly Color textAnnotationColor = ColorUtility.Black;
		private static readonly Color obstructionColor = ColorUtility.FromArgb(57, 44, 119);
		private static readonly Color obstructionMultipleColor = ColorUtility.FromArgb(128, 128, 128);
		private static readonly Color obstructionLinkColor = ColorUtility.FromArgb(0, 0, 0);

		private static readonly Color spotElevationColor = ColorUtility.FromArgb(0, 0, 0);

		private static readonly Color radioAidLinkColor = ColorUtility.FromArgb(0, 0, 0);

		private static readonly Color virtualRadarLandOutlineColor = ColorUtility.FromArgb(0, 128, 0);
		private static readonly Color virtualRadarLandFillColor1 = ColorUtility.FromArgb(132, 208, 61);
		private static readonly Color virtualRadarLandFillColor2 = ColorUtility.FromArgb(106, 170, 30);
		private static readonly Color virtualRadarSkyColor1 = ColorUtility.FromArgb(90, 165, 255);
		private static readonly Color virtualRadarSkyColor2 = ColorUtility.FromArgb(174, 254, 255);

		static ChartRenderer()
		{
			dummyNotam = new Notam(IcaoEntity.GetIcaoEntity("EGTT"), "XX", "XX", NotamTraffic2.VFR | NotamTraffic2.IFR, NotamPurpose.AirspaceRelated, NotamScope2.International, 0, 999, EarthPosition.Unknown, 5, new List<IcaoEntity>(), DateTime.MinValue, DateTime.MaxValue, false, string.Empty, string.Empty, string.Empty, string.Empty);

			// Assigned to the field directly rather than through Current, so no change event is
			// raised for this initial choice.
			current = new PelroZo2ChartRenderer();
		}

		protected ChartRenderer() { }

		protected Notam DummyNotam { get { return dummyNotam; } }


		public abstract string ShortName { get; }

		public abstract string FriendlyName { get; }

		public abstract PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile);

		public abstract PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule);

		public abstract KeyValuePair<int, Color>[] GetTerrainColors(double scale);

		/// <summary>
		/// The colour is picked from route.Type; other types use the airway identifier's first
		/// letter. The width is a type-specific multiple of eighthMile with a type-specific floor.
		/// For example, RNAV with eighthMile 4 gives Max(1, 2) = 2, before the cap is applied.
		/// Every pen returned is dashed.
		/// </summary>
		public virtual PelroZoPen CreateAirwayPen(AirwaySegmentGroup route, float eighthMile)
		{
			Color color;

			switch (route.Type)
			{
				case AirwayType.RNAV: color = ColorUtility.DarkBlue; break;
				case AirwayType.RNP: color = ColorUtility.DarkGreen; break;
				case AirwayType.FAA_SunsetFrom: color = ColorUtility.FromArgb(128, ColorUtility.Gray); break;
				case AirwayType.NDB_UK: color = ColorUtility.FromArgb(192, 192, 64, 64); break;
				default:
					// The length check keeps an empty identifier from being indexed.
					if (route.Airway.Identifier.Length > 0 && route.Airway.Identifier[0] == 'U')
						color = ColorUtility.FromArgb(0, 128, 0);
					else
						color = ColorUtility.FromArgb(86, 20, 0);
					break;
			}

			float penSize;

			if (route.Type == AirwayType.RNAV)
				penSize = Math.Max(  1, eighthMile * 0.5f);
			else if (route.Type == AirwayType.RNP)
				penSize = Math.Max(1.5f, eighthMile * 0.62f);
			else if (route.Type == AirwayType.FAA_SunsetFrom)
				penSize = Math.Max(  2, eighthMile * 0.75f);
			else if (route.Type == AirwayType.NDB_UK)
				penSize = Math.Max(3, eighthMile * 1.25f);
			else
				penSize = Math.Max(  2, eighthMile * 0.75f);

			// The cap is applied after the floors, so when ScaledRendering.MM(0.75F) is smaller
			// than a floor, the cap wins.
			penSize = Math.Min(penSize, ScaledRendering.MM(0.75F));

			PelroZoPen pen = new PelroZoPen(color, penSize);
			pen.DashStyle = PelroZoDashStyle.Dash;
			return pen;
		}

		/// <summary>
		/// Styling depends only on the type of the first segment, not on route.Type, so Segments
		/// must hold at least one entry. FAA_SunsetFrom routes return null for both labels. In
		/// every other branch, limitsLabel starts with empty text, shares the main label's layer
		/// and matches its colour or shadow.
		/// </summary>
		public PelroZoLabel CreateRouteLabel(AirwaySegmentGroup route, out PelroZoLabel limitsLabel)
		{
			PelroZoLabel label;

			if (route.Segments[0].Type == AirwayType.FAA_SunsetFrom)
			{
				label = null;
				limitsLabel = null;
			}
			else if (route.Segments[0].Type == AirwayType.RNAV)
			{
				label = new PelroZoLabel(route.GetChartNameLabel(), ColorUtility.White, 20, PelroZoFontStyle.Small);
				label.ShadowColor = ColorUtility.FromArgb(65, 105, 225);
				limitsLabel = new PelroZoLabel(string.Empty, ColorUtility.FromArgb(65, 105, 225), label.Layer, label.FontStyle);
			}
			else if (route.Segments[0].Type == AirwayType.RNP)
			{
				label = new PelroZoLabel(route.GetChartNameLabel(), ColorUtility.White, 20, PelroZoFontStyle.Small);
				label.ShadowColor = ColorUtility.FromArgb(70, 127, 36);
				limitsLabel = new PelroZoLabel(string.Empty, ColorUtility.FromArgb(70, 127, 36), label.Layer, label.FontStyle);
			}
			else
			{
				label = new PelroZoLabel(route.GetChartNameLabel(), ColorUtility.Black, 20, PelroZoFontStyle.Medium);
				label.ShadowColor = ColorUtility.White;
				limitsLabel = new PelroZoLabel(string.Empty, ColorUtility.Black, label.Layer, PelroZoFontStyle.Small);
			}

			return label;
		}

		public abstract PelroZoLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing);

		public abstract PelroZoWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness);

		public static event EventHandler ChartRendererChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { chartRendererChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { chartRendererChanged -= value; }
		}

		/// <summary>
		/// The event is static, so handlers receive a null sender.
		/// </summary>
		private static void OnChartRendererChanged(EventArgs e)
		{
			if (chartRendererChanged != null)
				chartRendererChanged(null, e);
		}


		/// <summary>
		/// The setter compares references and raises ChartRendererChanged only when a different
		/// instance is assigned; assigning the current renderer again does nothing.
		/// </summary>
		public static ChartRenderer Current
		{
			get { return current; }
			set
			{
				if (value != current)
				{
					current = value;
					OnChartRendererChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Both sizes are capped first and then raised to a floor, so the floors of 1 and 3 always
		/// hold. For example, pixelsPerMile 14 gives thin = Min(2, MM(0.5f)), at least 1, and fill
		/// = Min(14, MM(3f)), at least 3.
		/// </summary>
		public static void GetAirspacePenSizes(float pixelsPerMile, AirspaceEntity airspace, out float thinPenSize, out float fillPenSize)
		{
			thinPenSize = Math.Min(pixelsPerMile / 7f, ScaledRendering.MM(0.5f));
			thinPenSize = Math.Max(thinPenSize, 1f);

			fillPenSize = Math.Min(pixelsPerMile * 1f, ScaledRendering.MM(3f));
			fillPenSize = Math.Max(fillPenSize, 3f);
		}

		/// <summary>
		/// Only the thin size is used. The notam is passed where an AirspaceEntity is expected.
		/// </summary>
		public static PelroZoPen CreateNotamPen(Notam notam, MercatorProjection projection)
		{
			float thin, fill;
			GetAirspacePenSizes(projection.WholeMile, notam, out thin, out fill);

			return CreateNotamPen(notam, thin);
		}

		/// <summary>
		/// The colour comes from Code1 and Code2. Coloured pens are 1.33 times airspacePenSize, so
		/// 3 becomes 3.99, but the final default keeps the unscaled width.
		/// </summary>
		public static PelroZoPen CreateNotamPen(Notam notam, float airspacePenSize)
		{
			float penSize = airspacePenSize * 1.33f;

			if (notam.Code1 == "RD" || notam.Code1 == "RP" || notam.Code1 == "RR" || notam.Code1 == "RT" || notam.Code1 == "RM")
			{
				if (notam.Code2 == "CD" || notam.Code2 == "AW")
					return new PelroZoPen(ColorUtility.FromArgb(154, 205, 50), penSize);

				return new PelroZoPen(ColorUtility.FromArgb(255, 100, 11), penSize);
			}

			// Code1 must be non-empty here, because indexing [0] on an empty string throws.
			if (notam.Code1[0] == 'W')
			{
				if (notam.Code1 == "WC")
					return new PelroZoPen(ColorUtility.FromArgb(180, 180, 180), penSize);

				if (notam.Code1 == "WE")
					return new PelroZoPen(ColorUtility.FromArgb(255, 100, 11), penSize);

				// ItemE is searched ignoring case and culture, and the match must contain the
				// space.
				if (notam.ItemE.IndexOf("RED ARROWS", StringComparison.InvariantCultureIgnoreCase) != -1)
					return new PelroZoPen(MagicRedArrowsColor, penSize);

				// other warning areas
				return new PelroZoPen(ColorUtility.FromArgb(128, 128, 128), penSize);
			}

			if (notam.Code1 == "OB" || notam.Code1 == "OL")
				return new PelroZoPen(ColorUtility.FromArgb(160, 20, 220), penSize);

			return new PelroZoPen(DefaultNotamColor, airspacePenSize);
		}

		/// <summary>
		/// A null notam, or any code pair other than WW/LW, gets the hatched brush.
		/// </summary>
		protected static PelroZoBrush CreateNotamBrush(Notam notam)
		{
			if (notam != null && notam.Code1 == "WW" && notam.Code2 == "LW")
				return new PelroZoSolidBrush(ColorUtility.FromArgb(50, 128, 128, 128));

			return new PelroZoHatchBrush(PelroZoHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb(80, 255, 0, 255), ColorUtility.Transparent);
		}

		/// <summary>
		/// Turns the projection's WholeMile into the thin airspace width and hands it to the
		/// abstract overload that takes a width.
		/// </summary>
		public PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, MercatorProjection projection)
		{
			float thin, fill;
			GetAirspacePenSizes(projection.WholeMile, airspace, out thin, out fill);

			return CreateAirspaceOutlinePen(airspace, thin);
		}

		/// <summary>
		/// For Ctr and Tma the label is only the vertical-limits text; for other types the chart
		/// name is prefixed, and the vertical text alone is kept as AlternativeText. The colour is
		/// taken from the subclass's outline pen at width 1, darkened, and the layer (20 to 24) is
		/// chosen by airspace type.
		/// </summary>
		public virtual PelroZoLabel CreateAirspaceLabel(AirspaceEntity airspace)
		{
			string vert = airspace.VerticalGeometry.ToFriendlyVfrString();
			string text;

			if (airspace.Type == AirspaceType.Ctr || airspace.Type == AirspaceType.Tma)
				text = vert;
			else
				text = airspace.GetChartNameLabel() + " " + vert;

			// A subclass may return null here, and the label then falls back to black.
			PelroZoPen pen = CreateAirspaceOutlinePen(airspace, 1);

			Color color;

			if (pen == null)
				color = ColorUtility.Black;
			else
			{
				Hsv objectHsb = ColorUtility.ColorToHsv(pen.Color);
				// make darker
				objectHsb.Value = Math.Min(objectHsb.Value, 160 * 3 / 5);

				color = ColorUtility.HsvToColor(objectHsb);
			}

			int layer;
			if (airspace.Type == AirspaceType.Ads)
				layer = 20;
			else if (airspace.Type == AirspaceType.A || airspace.Type == AirspaceType.C || airspace.Type == AirspaceType.E)
				layer = 21;
			else if (airspace.Type == AirspaceType.Cta || airspace.Type == AirspaceType.Cta1)
				layer = 22;
			else if (airspace.Type == AirspaceType.Ctr || airspace.Type == AirspaceType.Tma || airspace.Type == AirspaceType.BasicServiceArea)
				layer = 23;
			else
				layer = 24;

			// When text equals vert, the only text is the vertical limits, so no alternative is
			// offered.
			return new PelroZoLabel(text, color, layer, PelroZoFontStyle.Small) { AlternativeText = text == vert ? null : new string[] { vert } };
		}

		/// <summary>
		/// The default does no aggregation. It returns a null brush and a null pen with a fill
		/// width of 1, which fits CanAirspaceBeAggregated returning false.
		/// </summary>
		public virtual PelroZoBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, out float fillPenSize, out PelroZoPen pen)
		{
			fillPenSize = 1;
			pen = null;
			return null;
		}

		public virtual bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			return false;
		}

		public virtual bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
		{
			return false;
		}


		/// <summary>
		/// Takes the first entry of the terrain colours at scale 500000, so GetTerrainColors must
		/// return at least one entry.
		/// </summary>
		public virtual Color LandFillColor { get { return GetTerrainColors(500000)[0].Value; } }

		public abstract PelroZoPen TownWaypointPen { get; }
		public abstract PelroZoBrush TownWaypointBrush { get; }
		public abstract Color RailwayColor { get; }
		public abstract Color SeaColor { get; }
		public abstract Color RiverColor { get; }
		public abstract Color LandOutlineColor { get; }


		/// <summary>
		/// minWidth is never below 1. desiredWidth is half an eighth-mile, capped at
		/// MMPrecise(1.5F); with EighthMile 6 it is 3 unless the cap is smaller. River types
		/// without a case return null, so callers must handle a missing pen.
		/// </summary>
		public virtual PelroZoPen CreateRiverPen(River river, MercatorProjection projection)
		{
			float minWidth = Math.Max(ScaledRendering.MMPrecise(0.3F), 1);
			float desiredWidth = Math.Min(projection.EighthMile * 0.5F, ScaledRendering.MMPrecise(1.5F));

			float width;

			switch (river.Type)
			{
				case RiverType.RiverWallingford_EWUM:
					width = Math.Max(minWidth * 2, desiredWidth);
					break;

				case RiverType.Coastline:
				case RiverType.RiverStrahler:
					width = Math.Max(minWidth * 1.5F, desiredWidth / 2);
					break;

				case RiverType.RiverMDB:
					width = minWidth;
					break;

				case RiverType.RiverAir:
					width = minWidth;
					break;

				default:
					return null;
			}

			return new PelroZoPen(RiverColor, width);
		}

		public virtual PelroZoPen CreateRailwayPen(Railway railway, MercatorProjection projection)
		{
			// The alpha of the railway colour is scaled by p, which is computed from the
			// projection through CommonRenderer.GetScale. Tunnels start from 92 instead of 255, so
			// they draw fainter than open track.
			float p = 2f - CommonRenderer.GetScale(projection, 25000, 50000, 0.75f);

			float size = Math.Max(ScaledRendering.MMPrecise(0.3F), 1);

			if ((railway.Flags & RailwayFlags.InTunnel) == RailwayFlags.InTunnel)
				return new PelroZoPen(ColorUtility.FromArgb((int)(92.0f * p), RailwayColor), size);

			return new PelroZoPen(ColorUtility.FromArgb((int)(255.0f * p), RailwayColor), size);
		}

		/// <summary>
		/// Roads with a median get a wider, more opaque pen with a floor of 3, plus a separate
		/// 1-pixel median pen. Other roads get a thinner pen with a floor of 1.5, and medianPen
		/// stays null.
		/// </summary>
		public virtual PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
		{
			medianPen = null;

			if (road.Median)
			{
				medianPen = new PelroZoPen(ColorUtility.FromArgb(255, 255, 0), 1);
				return new PelroZoPen(ColorUtility.FromArgb(200, 217, 18, 31), Math.Max(3.0f, projection.EighthMile * 1.2f));
			}

			return new PelroZoPen(ColorUtility.FromArgb(150, 217, 18, 31), Math.Max(1.5f, projection.EighthMile * 0.7f));
		}

		public virtual Color TextAnnotationColor { get { return textAnnotationColor; } }
		public virtual Color ObstructionColor { get { return obstructionColor; } }
		public virtual Color ObstructionMultipleColor { get { return obstructionMultipleColor; } }
		public virtual Color ObstructionLinkColor { get { return obstructionLinkColor; } }

		public virtual Color SpotElevationColor { get { return spotElevationColor; } }

		public virtual Color RadioAidLinkColor { get { return radioAidLinkColor; } }


		public virtual Color VirtualRadarLandOutlineColor { get { return virtualRadarLandOutlineColor; } }
		public virtual Color VirtualRadarLandFillColor1 { get { return virtualRadarLandFillColor1; } }
		public virtual Color VirtualRadarLandFillColor2 { get { return virtualRadarLandFillColor2; } }
		public virtual Color VirtualRadarSkyColor1 { get { return virtualRadarSkyColor1; } }
		public virtual Color VirtualRadarSkyColor2 { get { return virtualRadarSkyColor2; } }


		/// <summary>
		/// borderPen is set only for Estuary, FreshWater, ReservoirDam and WetLand, and stays null
		/// for the rest. Unlisted types return a null brush.
		/// </summary>
		public virtual PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;

			switch (type)
			{
				case GroundCoverType.Cloud: return new PelroZoSolidBrush(ColorUtility.FromArgb(160, 90, 90, 90));
				case GroundCoverType.Desert: return new PelroZoSolidBrush(ColorUtility.FromArgb(100, 255, 182, 38));
				case GroundCoverType.Estuary:
					borderPen = new PelroZoPen(RiverColor, 1);
					borderPen.DashStyle = PelroZoDashStyle.Dot;
					return new PelroZoSolidBrush(ColorUtility.FromArgb(60, 192, 233, 255));
				case GroundCoverType.Fog: return new PelroZoSolidBrush(ColorUtility.FromArgb(200, 255, 255, 255));
				case GroundCoverType.FreshWater:
				case GroundCoverType.ReservoirDam:
					borderPen = new PelroZoPen(ColorUtility.FromArgb(0, 152, 228));
					return new PelroZoSolidBrush(ColorUtility.FromArgb(147, 210, 242));
				case GroundCoverType.SaltWater: return new PelroZoSolidBrush(SeaColor);
				case GroundCoverType.Town: return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb(221, 173, 13), ColorUtility.Transparent);
				case GroundCoverType.Urban: return new PelroZoSolidBrush(ColorUtility.FromArgb(204, 188, 213, 72));
				case GroundCoverType.WetLand:
					borderPen = new PelroZoPen(ColorUtility.FromArgb(168, 168, 0));
					return new PelroZoSolidBrush(ColorUtility.FromArgb(253, 248, 2));

				default: return null;
			}
		}

		/// <summary>
		/// The range checks depend on the declaration order of SceneryLabelType; reordering its
		/// members would change which types fall inside each range. The scale argument is not used
		/// in this default.
		/// </summary>
		public virtual Color GetSceneryLabelColor(SceneryLabelType type, double scale)
		{
			if (type == SceneryLabelType.Other)
				return ColorUtility.FromArgb(128, 128, 0, 128);

			if (type >= SceneryLabelType.TownHouseOtherBuildings && type <= SceneryLabelType.TownCity)
				return ColorUtility.FromArgb(128, 39, 103, 198);

			if (type >= SceneryLabelType.AirportMilitaryLarge && type <= SceneryLabelType.AirportCivilMedium)
				return ColorUtility.FromArgb(128, 39, 103, 198);

			if (type == SceneryLabelType.WaterNameBodyOfWater)
				return ColorUtility.FromArgb(210, 127, 51, 0);

			return ColorUtility.FromArgb(128, 75, 85, 4);
		}

		/// <summary>
		/// Uses default labelling options, scale 500000 and non-printing output.
		/// </summary>
		public PelroZoLabel CreateEntityLabel(Entity entity)
		{
			return CreateEntityLabel(entity, new EntityLabellingOptions(), 500000, false);
		}
	}

	/// <summary>
	/// Pairs an outline pen with an optional fill brush; the one-argument constructor leaves Brush
	/// null.
	/// </summary>
	internal class PelroZoWaypointSymbol
	{
		public PelroZoBrush Brush;
		public PelroZoPen Pen;

		public PelroZoWaypointSymbol(PelroZoPen pen)
		{
			this.Pen = pen;
		}

		public PelroZoWaypointSymbol(PelroZoPen pen, PelroZoBrush brush)
			: this(pen)
		{
			this.Brush = brush;
		}
	}
}
