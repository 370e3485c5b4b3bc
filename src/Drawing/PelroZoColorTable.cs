/*
 * Gathers the program's fixed colours as static readonly fields that drawing and list code read
 * wherever a colour is needed. Each warning set is a single shared PelroZoWarningColors instance,
 * so code can tell a warning's kind by comparing the reference it holds with these fields. Each
 * set gives, in constructor order, the text colour, its shadow, the four gradient stops from top
 * to bottom and the border.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// The colours of the program's own screens, instruments and map overlays, in one place so
	/// that they stay consistent with each other.
	/// </summary>
	internal static class PelroZoColorTable
	{
		#region Warnings

		// Red for airspace that must not be entered, yellow for cautions, blue for information and
		// white for a warning that is no longer in force.
		public static readonly PelroZoWarningColors RedPlanningWarningColors = new PelroZoWarningColors(
			Color.FromArgb(255, 255, 255), Color.FromArgb(64, 0, 0),
			Color.FromArgb(255, 130, 130), Color.FromArgb(235, 40, 40),
			Color.FromArgb(210, 0, 0), Color.FromArgb(190, 0, 0),
			Color.FromArgb(140, 0, 0));

		/// <summary>
		/// Black text with Color.Empty as its shadow, so no shadow is drawn on this light bar.
		/// </summary>
		public static readonly PelroZoWarningColors YellowPlanningWarningColors = new PelroZoWarningColors(
			Color.FromArgb(0, 0, 0), Color.Empty,
			Color.FromArgb(255, 248, 170), Color.FromArgb(255, 228, 60),
			Color.FromArgb(250, 210, 0), Color.FromArgb(235, 195, 0),
			Color.FromArgb(170, 130, 0));

		/// <summary>
		/// Built like the red set: white text over a dark shadow, on a gradient that darkens from
		/// top to bottom.
		/// </summary>
		public static readonly PelroZoWarningColors BluePlanningWarningColors = new PelroZoWarningColors(
			Color.FromArgb(255, 255, 255), Color.FromArgb(0, 0, 64),
			Color.FromArgb(140, 190, 255), Color.FromArgb(56, 124, 209),
			Color.FromArgb(9, 96, 202), Color.FromArgb(6, 73, 160),
			Color.FromArgb(0, 50, 120));

		/// <summary>
		/// Like the yellow set, black text with no shadow; the stops step down from pure white to
		/// light grey, with a mid grey border.
		/// </summary>
		public static readonly PelroZoWarningColors WhitePlanningWarningColors = new PelroZoWarningColors(
			Color.FromArgb(0, 0, 0), Color.Empty,
			Color.FromArgb(255, 255, 255), Color.FromArgb(240, 240, 240),
			Color.FromArgb(225, 225, 225), Color.FromArgb(210, 210, 210),
			Color.FromArgb(150, 150, 150));

		#endregion

		#region Lists

		/// <summary>
		/// These two match the blue warning set's second and fourth gradient stops, so headings
		/// share the blue bar's shades.
		/// </summary>
		public static readonly Color HeadingGradientColor1 = Color.FromArgb(56, 124, 209);
		public static readonly Color HeadingForegroundColor = Color.FromArgb(6, 73, 160);
		public static readonly Color TafHeadingGradientColor = Color.FromArgb(140, 170, 210);

		#endregion

		#region Instruments

		public static readonly Color InstrumentBackColor1 = Color.FromArgb(64, 64, 72);
		public static readonly Color InstrumentMagentaLineColor = Color.FromArgb(255, 0, 255);
		public static readonly Color InstrumentTrackingColor = Color.FromArgb(0, 255, 0);
		public static readonly Color ArrowDarkColor = Color.FromArgb(200, 160, 0);
		public static readonly Color ArrowLightColor = Color.FromArgb(255, 230, 80);
		public static readonly Color ArrowBorderColor = Color.FromArgb(0, 0, 0);

		#endregion

		#region Map

		/// <summary>
		/// The four-argument FromArgb takes alpha first, so 160 of 255 leaves the route fill partly
		/// transparent over the map.
		/// </summary>
		public static readonly Color RouteFillColor = Color.FromArgb(160, 255, 0, 255);
		public static readonly Color RouteEdgeColor = Color.FromArgb(90, 0, 90);
		/// <summary>
		/// Replaces RouteEdgeColor where the route is drawn as a danger.
		/// </summary>
		public static readonly Color RouteEdgeDangerColor = Color.FromArgb(255, 0, 0);
		public static readonly Color RouteAlternateColor = Color.FromArgb(160, 0, 160);
		public static readonly Color RouteSelectionMarkerColor = Color.FromArgb(255, 255, 0);
		public static readonly Color RouteDirectionMarkerColor = Color.FromArgb(255, 255, 255);
		public static readonly Color RouteTurningpointFillColor = Color.FromArgb(255, 255, 255);
		public static readonly Color RouteTurningpointStrokeColor = Color.FromArgb(90, 0, 90);
		public static readonly Color RouteTurningpointResolvedColor = Color.FromArgb(0, 255, 0);

		public static readonly Color UserWaypointLightColor = Color.FromArgb(255, 255, 255);
		public static readonly Color UserWaypointDarkColor = Color.FromArgb(0, 0, 139);
		public static readonly Color UserWaypointBlueDotFillColor = Color.FromArgb(30, 110, 255);
		public static readonly Color UserWaypointBlueDotBorderColor = Color.FromArgb(255, 255, 255);

		public static readonly Color BreadcrumbTrailOutlineColor = Color.FromArgb(40, 40, 40);
		public static readonly Color BreadcrumbTrailFillColor = Color.FromArgb(0, 200, 255);

		/// <summary>
		/// Also alpha 160, so the yellow highlight lets the text beneath it show through.
		/// </summary>
		public static readonly Color NotamCoordinateHighlightBackgroundColor = Color.FromArgb(160, 255, 255, 0);
		public static readonly Color NotamCoordinateHighlightForegroundColor = Color.FromArgb(255, 0, 0);

		/// <summary>
		/// Cyan over black, paired as the foreground and background of an active centreline.
		/// </summary>
		public static readonly Color RunwayCentrelineActiveForeColor = Color.FromArgb(0, 255, 255);
		public static readonly Color RunwayCentrelineActiveBackColor = Color.FromArgb(0, 0, 0);

		/// <summary>
		/// The approach land fill uses a pale tan, edged with a darker shade of the same hue.
		/// </summary>
		public static readonly Color ApproachInfoLandFillColor = Color.FromArgb(236, 230, 210);
		public static readonly Color ApproachInfoLandBorderColor = Color.FromArgb(150, 140, 110);

		#endregion
	}
}
