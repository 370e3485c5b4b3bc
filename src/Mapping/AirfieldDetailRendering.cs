/*
 * Draws an aerodrome's runways on the map by turning each runway into a RunwayDrawingInformation
 * that holds its projected thresholds, ends, outline polygon, pixel width and colours; those
 * records then drive the outlines, fills, designators, displaced-threshold marks, centrelines and
 * dimension labels. RenderAirfieldRunwaysAndEntities calls DrawRunways, adds a wind symbol, and
 * registers that symbol's square as a region labels must avoid. DrawRunways builds the records,
 * may drop runways whose positions were estimated, sorts them by the runway's SortOrder, and draws
 * the shapes before the markings so the markings land on top of the fill. Markings appear only at
 * projection scales of 25000 or less.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Mapping
{
	internal static class AirfieldDetailRendering
	{
		/// <summary>
		/// The designator font family is read once from FontSizing.ReadingFontFamily, the first
		/// time the class is used.
		/// </summary>
		static AirfieldDetailRendering()
		{
			numbersFontName = FontSizing.ReadingFontFamily;
		}

		private static string numbersFontName;

		/// <summary>
		/// Returns the records from DrawRunways so callers can reuse the projected geometry.
		/// e.Results is replaced by the wind region, or by an empty array when no wind is drawn.
		/// </summary>
		public static List<RunwayDrawingInformation> RenderAirfieldRunwaysAndEntities(RenderEntityEventArgs e, ChartRenderer renderer, Aerodrome airfield, WindInformation wind, 
			AirfieldDetailRenderingOptions options)
		{
			List<EntityRenderResult> textAvoidanceRegions = new List<EntityRenderResult>();
			// Passing true drops estimated runways when a precise one exists; when only estimated
			// ones exist, it keeps just the longest of them.
			List<RunwayDrawingInformation> rdis = DrawRunways(e.Context, e.Projection, airfield, airfield.Runways, true);

			// The wind of a fresh METAR is drawn over the aerodrome, turned with the map as the
			// wind instrument turns its arrow; labels keep clear of it. A variable wind has no
			// direction to draw.
			if (wind != null && wind.DirectionType == WindDirectionType.Values)
			{
				PointF centre = e.Projection.WorldToLocalPlatform(airfield.Position);
				int radius = (int)ScaledRendering.MM(5);
				WeatherDrawing.DrawWind(e.Context, centre, radius, new Velocity(wind.Direction - e.Projection.Rotation, wind.Speed));
				// The hit-test rectangle is the square that bounds the wind circle. For example, a
				// 20 px radius at (100,100) gives x 80, y 80, width 40, height 40.
				textAvoidanceRegions.Add(EntityRenderResult.CreateHitTestRectangle(airfield, new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2)));
			}

			// Each region both keeps labels away and, through e.Results, serves as a hit-test
			// result for the aerodrome.
			foreach (EntityRenderResult region in textAvoidanceRegions)
				e.LabelContext.AddAvoidRectangle(region.HitTestBounds);
			e.Results = textAvoidanceRegions.ToArray();

			return rdis;
		}

		/// <summary>
		/// Runways whose base-end bearing is NaN are left out entirely. The returned list is the
		/// filtered and sorted set that was actually drawn.
		/// </summary>
		public static List<RunwayDrawingInformation> DrawRunways(DrawingContext context, PortableProjection projection, Aerodrome airfield, 
			IEnumerable<Runway> runways, bool removeEstimatedRunways)
		{
			List<RunwayDrawingInformation> rdis = new List<RunwayDrawingInformation>();
			int preciseRunwayCount = 0;
			int estimatedRunwayCount = 0;
			foreach (Runway runway in runways)
			{
				RunwayDrawingInformation rdi = CreateRunwayDrawingInformation(projection, airfield, runway);
				if (rdi != null)
				{
					rdis.Add(rdi);
					if (!rdi.MappedPrecisely)
						estimatedRunwayCount++;
					else if (rdi.MappedPrecisely)
						preciseRunwayCount++;
				}
			}

			// If both precise and estimated runways exist, every estimated one goes: 2 precise and
			// 1 estimated leaves 2. With no precise runways, two or more estimated ones are cut to
			// the aerodrome's LongestRunway. A single estimated runway is kept.
			if (removeEstimatedRunways)
			{
                // Keep the longest runway we're removing anyway. Necessary for e.g. Lasham which, oddly, only has half of its data mapped precisely

				if (estimatedRunwayCount > 0 && preciseRunwayCount > 0)
					RemoveEstimatedRunways(rdis, null);
				else if (estimatedRunwayCount > 1)
					RemoveEstimatedRunways(rdis, airfield.LongestRunway);
			}

			// Sort by the sortorder of the runways
			rdis.Sort(delegate(RunwayDrawingInformation s1, RunwayDrawingInformation s2) { return s1.runway.SortOrder.CompareTo(s2.runway.SortOrder); });

			// An OutOfMemoryException while drawing shapes is swallowed, so the scale check and
			// markings below still run.
			try
			{
				DrawRunwayShapes(context, rdis);
			}
			catch (OutOfMemoryException)
			{
				// Ignore
			}

            // Designators, centrelines and dimensions are drawn only at scale 25000 or smaller,
            // and dimensions are always requested here.
            if (projection.Scale <= 25000.0)
                DrawRunwayMarkings(context, rdis, true);

            return rdis;
		}

		/// <summary>
		/// Inactive runways get no markings. For each active runway it draws displaced-threshold
		/// marks, then a designator at each threshold facing along the runway, then a dashed
		/// centreline in the gap, then a boxed dimension label at the midpoint. The free length
		/// shrinks by each designator's height, so the centreline and label appear only if they fit
		/// in what remains.
		/// </summary>
		public static void DrawRunwayMarkings(DrawingContext context, List<RunwayDrawingInformation> rdis, bool drawDimensions)
		{
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				if (!rdi.runway.Active)
					continue;

				// The minimum free length for a centreline is 10 mm.
				float minCentrelineLength = ScaledRendering.MM(10);

				// Draw displaced threshold lines

				if (rdi.baseEndPoint != rdi.baseThresholdPoint)
					DrawDisplacedThresholdMarkings(context, rdi.textColor, rdi.baseEndPoint, rdi.baseThresholdPoint, rdi.runwayWidthInPixels, rdi.baseEnd.ThresholdDisplacementMetres);
				if (rdi.farEndPoint != rdi.farThresholdPoint)
					DrawDisplacedThresholdMarkings(context, rdi.textColor, rdi.farEndPoint, rdi.farThresholdPoint, rdi.runwayWidthInPixels, rdi.farEnd.ThresholdDisplacementMetres);

				// Draw identifiers

				PointF threshold0 = rdi.baseThresholdPoint;
				PointF threshold1 = rdi.farThresholdPoint;
				// The free length starts as the full end-to-end pixel length, including any
				// displaced parts.
				float distance = PolygonUtilities.CalculateDistance(rdi.baseEndPoint, rdi.farEndPoint);

				string designator = GetRunwayIdentifierWithNewline(rdi.baseEnd.Identifier);
				// The font may be null when no size fits. Then no designators are drawn and the
				// free length stays as it was.
				using (Font f = CreateRunwayDesignatorFont(context, rdi.runwayWidthInPixels, designator))
				{
					if (f != null)
					{
						Size size = IndependentText.DrawRotatedLabel(context, f, designator, rdi.baseThresholdPoint, rdi.angle, TextVAlign.Bottom, rdi.textColor);
						// The centreline's start moves past the designator, by the text height,
						// along the runway heading.
						threshold0 = PolygonUtilities.GetCirclePoint(threshold0, size.Height, rdi.angle);
						distance -= size.Height;

						// The far designator needs a far end with a non-empty identifier. It is
						// turned 180 degrees so it reads from the opposite approach.
						if (rdi.runway.FarEnd != null && rdi.runway.FarEnd.Identifier.Length > 0)
						{
							string designator2 = GetRunwayIdentifierWithNewline(rdi.farEnd.Identifier);
							Size size2 = IndependentText.DrawRotatedLabel(context, f, designator2, rdi.farThresholdPoint, rdi.angle + 180, TextVAlign.Bottom, rdi.textColor);
							threshold1 = PolygonUtilities.GetCirclePoint(threshold1, size2.Height, rdi.angle + 180);
							distance -= size2.Height;
						}
					}
				}

				// A centreline is drawn only on tarmac or concrete runways whose positions were
				// mapped precisely.
				if (distance >= minCentrelineLength && ShouldDrawCentrelinesForSurface(rdi.runway.SurfaceType) && rdi.MappedPrecisely)
				{
					// The dash width is 5% of the runway's pixel width, so runways narrower than
					// 20 px get no centreline.
					float width = 0.05f * rdi.runwayWidthInPixels;
					if (width >= 1)
					{
						PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb(128, rdi.borderColor), width);
						pen.DashStyle = PelroZoDashStyle.LongDash2;
						context.DrawLine(pen, threshold0, threshold1);
					}
				}

				// Draw dimensions

				{
					// With an unknown width (NaN or 0) the label is the length plus "m". Otherwise
					// it is "length x width" with no unit, e.g. 1200 and 30 give "1200 x 30".
					string dimensions = rdi.runway.Length.ToString();
					if (Single.IsNaN(rdi.runway.Width) || rdi.runway.Width == 0)
						dimensions += "m";
					else
						dimensions = dimensions + " x " + rdi.runway.Width;

					using (Font f = CreateRunwayDimensionsFont(context, rdi.runwayWidthInPixels))
					{
						if (f != null)
						{
							Size size = context.MeasureText(dimensions, f);
							// The label is drawn only if its width fits in the free length left
							// after the designators. With drawDimensions false it is measured but
							// not drawn.
							if (distance >= size.Width)
							{
								if (drawDimensions)
								{
									// pt1 is the midpoint between the thresholds. pt3 and pt4 span
									// a backing box 2 mm longer than the text and 0.6 text heights
									// deep, shifted 0.3 heights sideways so the box is centred on
									// pt1. The box is filled slightly brighter than the runway.
									PointF pt1 = PolygonUtilities.GetCirclePoint(rdi.baseThresholdPoint, PolygonUtilities.CalculateDistance(rdi.baseThresholdPoint, rdi.farThresholdPoint) / 2, PolygonUtilities.GetAngleBetween(rdi.baseThresholdPoint, rdi.farThresholdPoint));
									PointF pt3 = PolygonUtilities.GetCirclePoint(pt1, size.Width / 2 + ScaledRendering.MM(1), rdi.angle - 180);
									pt3 = PolygonUtilities.GetCirclePoint(pt3, size.Height * 0.3f, rdi.angle - 90);

									PointF pt4 = PolygonUtilities.GetCirclePoint(pt3, size.Width + ScaledRendering.MM(2), rdi.angle);
									PointF[] poly = new PointF[] { pt3, pt4, PolygonUtilities.GetCirclePoint(pt4, size.Height * 0.6f, rdi.angle + 90), PolygonUtilities.GetCirclePoint(pt3, size.Height * 0.6f, rdi.angle + 90) };
									context.DrawPolygon(poly, new PelroZoSolidBrush(ColorUtility.AdjustColorBrightness(rdi.fillColor, 30)), null);

									IndependentText.DrawRotatedLabel(context, f, dimensions, pt1, rdi.angle - 90, TextVAlign.Middle, rdi.textColor, true);
								}
							}

						}
					}
				}
			}
		}

		private static bool ShouldDrawCentrelinesForSurface(RunwaySurfaceType surface)
		{
			switch (surface)
			{
				case RunwaySurfaceType.Tarmac:
				case RunwaySurfaceType.Concrete:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Splits a designator that starts with two digits and has more characters, so "09L"
		/// becomes "09" above "L". Designators of two characters or fewer, or not starting with two
		/// digits, come back unchanged.
		/// </summary>
		public static string GetRunwayIdentifierWithNewline(string designator)
		{
			string newline = "\r\n";

			if (designator.Length > 2 && Char.IsDigit(designator, 0) && Char.IsDigit(designator, 1))		// Two digits
			{
				return designator.Substring(0, 2) + newline + designator.Substring(2);
			}

			return designator;		// Probably fine via a custom prefix
		}

        /// <summary>
        /// Always draws a bar across the full runway width at the threshold. Arrows pointing toward
        /// the threshold are added only when the displacement is at least 50 m.
        /// </summary>
        private static void DrawDisplacedThresholdMarkings(DrawingContext context, Color markingColor, PointF endPoint, PointF thresholdPoint, float runwayWidthInPixels, float displacementMetres)
		{
			// Notionally draw from the end to the threshold

			float heading = PolygonUtilities.GetAngleBetween(endPoint, thresholdPoint);

			PelroZoPen pen = new PelroZoPen(markingColor, Math.Max(2, ScaledRendering.MM(0.5f)));
			context.DrawLine(pen, PolygonUtilities.GetCirclePoint(thresholdPoint, runwayWidthInPixels / 2, heading - 90), PolygonUtilities.GetCirclePoint(thresholdPoint, runwayWidthInPixels / 2, heading + 90));

			if (displacementMetres >= 50)
			{
				// Draw arrows
				float distance = PolygonUtilities.CalculateDistance(endPoint, thresholdPoint);
				// There is one arrow per whole 55 m, with at least one: 50 m gives 1, 120 m gives
				// 2 and 170 m gives 3. Each arrow is centred in an equal slice of the displaced
				// pixel length.
				int arrowCount = Math.Max((int)Math.Floor(displacementMetres / 55f), 1);
				float spacing = distance / arrowCount;

				float lineWidth = Math.Max(runwayWidthInPixels * 0.05f, 1);
				float coreDistance = runwayWidthInPixels * 0.1f;
				// Arrows are skipped when 10% of the runway's pixel width, used as the arrow core
				// width, is under 0.2 mm.
				if (coreDistance >= ScaledRendering.MM(0.2f))
				{
					for (int i = 0; i < arrowCount; ++i)
					{
						PointF arrowCore = PolygonUtilities.GetCirclePoint(endPoint, spacing * (i + 0.5f), heading);

						// Construct the arrows
						PointF cp1 = PolygonUtilities.GetCirclePoint(arrowCore, spacing * 0.25f, heading - 180);
						// cp2 mirrors cp1 through the slice centre, so each arrow covers half its
						// slice, a quarter on each side, pointing along the heading.
						PointF cp2 = new PointF(arrowCore.X + (arrowCore.X - cp1.X), arrowCore.Y + (arrowCore.Y - cp1.Y));

						context.DrawArrow(markingColor, cp1, cp2, lineWidth, coreDistance, spacing * 0.17f);
					}
				}
			}
		}

		/// <summary>
		/// Returns the small reading font if its sample height is no more than half the runway's
		/// pixel width; otherwise it returns a font sized to fit that height. The caller disposes
		/// it.
		/// </summary>
		private static Font CreateRunwayDimensionsFont(DrawingContext context, float runwayWidthInPixels)
		{
			float minSize = runwayWidthInPixels * 0.5f;
			Font defaultFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small);

            if (context.MeasureText("AaBbCc", defaultFont).Height <= minSize)
                return defaultFont;

			return IndependentText.CreateFontToFitHeight((Graphics)context, FontSizing.ReadingFontFamily, FontStyle.Regular, minSize, "AaBbCc");
		}

		/// <summary>
		/// First tries a bold font whose designator fits 60% of the runway width. If that is null
		/// or smaller than 6, the font is disposed and the method retries at the full width less 2
		/// px, for example 12 px and then 18 px on a 20 px runway. The retry may return null.
		/// </summary>
		private static Font CreateRunwayDesignatorFont(DrawingContext context, float runwayWidthInPixels, string designator)
		{
			float minSize = 6;

			Font font = IndependentText.CreateFontToFitWidth(context.Graphics, numbersFontName, FontStyle.Bold, runwayWidthInPixels * 0.6f, designator);
			if (font != null)
			{
				if (font.Size >= minSize)
					return font;

				font.Dispose();
			}

			font = IndependentText.CreateFontToFitWidth(context.Graphics, numbersFontName, FontStyle.Bold, runwayWidthInPixels - 2, designator);
			return font;
		}

		/// <summary>
		/// All borders are drawn before any fill, so where runways cross, fills paint over the
		/// other runways' borders. Inactive runways get only a dashed outline and no fill.
		/// </summary>
		public static void DrawRunwayShapes(DrawingContext context, List<RunwayDrawingInformation> rdis)
		{
			// Draw the border
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				// The border is 8% of the runway's pixel width, with a 2 px minimum.
				float penWidth = Math.Max(rdi.runwayWidthInPixels * 0.08f, 2);

				PelroZoPen pen = new PelroZoPen(rdi.borderColor, penWidth);
				if (!rdi.runway.Active)
					pen.DashStyle = PelroZoDashStyle.Dash;

                context.DrawPolygon(rdi.polygon, null, pen);
			}

			// Draw the fill for the active runways
			foreach (RunwayDrawingInformation rdi in rdis)
			{
				if (!rdi.runway.Active)
					continue;

				context.DrawPolygon(rdi.polygon, new PelroZoSolidBrush(rdi.fillColor), null);
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries still to be visited. A null
		/// notThisOne removes every estimated runway.
		/// </summary>
		private static void RemoveEstimatedRunways(List<RunwayDrawingInformation> rdis, Runway notThisOne)
		{
			for (int n = rdis.Count - 1; n >= 0; --n)
			{
				if (!rdis[n].MappedPrecisely && rdis[n].runway != notThisOne)
					rdis.RemoveAt(n);
			}
		}

		/// <summary>
		/// Returns null when the base end has no true bearing. A threshold with an unknown position
		/// is placed half the runway length from the aerodrome position along the bearing (reversed
		/// for the base end). The record is then marked as not precisely mapped and gets a red
		/// border.
		/// </summary>
		private static RunwayDrawingInformation CreateRunwayDrawingInformation(PortableProjection projection, Aerodrome airfield, Runway runway)
		{
			bool mappedPrecisely;

			double trueBaseEndBearing = runway.BaseEnd.GetTrueBearing(out mappedPrecisely);
			if (Double.IsNaN(trueBaseEndBearing))
				return null;

			RunwayEnd baseEnd = runway.BaseEnd;
			RunwayEnd farEnd = runway.FarEnd;

			EarthPosition thresholdBase = runway.BaseEnd.ThresholdPosition;
			if (thresholdBase == EarthPosition.Unknown)
			{
				// Dividing by 1852 turns metres into nautical miles. A 1000 m runway puts each
				// estimated threshold about 0.27 nm from the aerodrome position.
				thresholdBase = GreatCircle.CalculatePosition(airfield.Position, trueBaseEndBearing - 180, runway.Length / 2 / 1852.0);
				mappedPrecisely = false;
			}

			EarthPosition thresholdFar = runway.FarEnd.ThresholdPosition;
			if (thresholdFar == EarthPosition.Unknown)
			{
				thresholdFar = GreatCircle.CalculatePosition(airfield.Position, trueBaseEndBearing, runway.Length / 2 / 1852.0);
				mappedPrecisely = false;
			}

			PointF thresholdBaseP = projection.WorldToLocalPlatform(thresholdBase);
			PointF thresholdFarP = projection.WorldToLocalPlatform(thresholdFar);

			// An unknown or non-positive width falls back to 18 m. The pixel width comes from
			// projecting a point that far to the side of the base threshold, with a 2 px floor.
			float runwayWidth = runway.Width > 0 ? runway.Width : 18;
			EarthPosition runwayWidthTestPosition = GreatCircle.CalculatePosition(thresholdBase, trueBaseEndBearing - 90, runwayWidth / 1852.0);
			float runwayWidthInPixels = PolygonUtilities.CalculateDistance(thresholdBaseP, projection.WorldToLocalPlatform(runwayWidthTestPosition));
			runwayWidthInPixels = Math.Max(runwayWidthInPixels, 2);

            // The heading is measured between projected points, so it follows the map's rotation
            // and projection rather than the true bearing.
            float drawingHeading = PolygonUtilities.GetAngleBetween(thresholdBaseP, thresholdFarP);

			PointF baseEndP = thresholdBaseP;
			PointF farEndP = thresholdFarP;

			// Adjust them for airfields with displaced runways

			if (baseEnd.ThresholdDisplacement != 0)
			{
				// The displacement is measured on the earth, turned into pixels and applied along
				// the screen heading, which moves the drawn ends outward past the thresholds.
				EarthPosition displaced = GreatCircle.CalculatePosition(thresholdBase, trueBaseEndBearing - 180, baseEnd.ThresholdDisplacementMetres / 1852f);
				float bl = PolygonUtilities.CalculateDistance(thresholdBaseP, projection.WorldToLocalPlatform(displaced));
				baseEndP = PolygonUtilities.GetCirclePoint(baseEndP, bl, drawingHeading - 180);
			}

			if (farEnd.ThresholdDisplacement != 0)
			{
				EarthPosition displaced = GreatCircle.CalculatePosition(thresholdFar, trueBaseEndBearing, farEnd.ThresholdDisplacementMetres / 1852f);
				float bl = PolygonUtilities.CalculateDistance(thresholdFarP, projection.WorldToLocalPlatform(displaced));
				farEndP = PolygonUtilities.GetCirclePoint(farEndP, bl, drawingHeading);
			}

			// The corners run base-left, far-left, far-right, base-right: a rectangle
			// runwayWidthInPixels wide covering the full length, including displaced parts.
			PointF[] polygon = new PointF[4];
			polygon[0] = PolygonUtilities.GetCirclePoint(baseEndP, runwayWidthInPixels / 2, drawingHeading - 90);
			polygon[1] = PolygonUtilities.GetCirclePoint(farEndP, runwayWidthInPixels / 2, drawingHeading - 90);
			polygon[2] = PolygonUtilities.GetCirclePoint(farEndP, runwayWidthInPixels / 2, drawingHeading + 90);
			polygon[3] = PolygonUtilities.GetCirclePoint(baseEndP, runwayWidthInPixels / 2, drawingHeading + 90);

			Color fill, border, text;
			GetRunwayColors(runway.SurfaceType, out fill, out border, out text);
			if (!mappedPrecisely)
				border = ColorUtility.Red;

			return new RunwayDrawingInformation(mappedPrecisely)
			{
				angle = drawingHeading,

				baseEnd = baseEnd,
				farEnd = farEnd,

				borderColor = border,
				fillColor = fill,
				textColor = text,

				baseThresholdPoint = thresholdBaseP,
				farThresholdPoint = thresholdFarP,

				baseEndPoint = baseEndP,
				farEndPoint = farEndP,

				polygon = polygon,

				basePosition = thresholdBase,
				farPosition = thresholdFar,

				runway = runway,

				runwayWidthInPixels = runwayWidthInPixels
			};
		}

		/// <summary>
		/// Text is white except on snow (black) and heliport (brown). Surfaces not listed get the
		/// default fill and border.
		/// </summary>
		public static void GetRunwayColors(RunwaySurfaceType runwaySurfaceType, out Color fillColor, out Color borderColor, out Color textColor)
		{
			textColor = ColorUtility.White;

			switch (runwaySurfaceType)
			{
				case RunwaySurfaceType.Tarmac:
					fillColor = ColorUtility.FromArgb(50, 50, 50);
					borderColor = ColorUtility.White;
					break;

				case RunwaySurfaceType.Concrete:
					fillColor = ColorUtility.FromArgb(120, 120, 120);
					borderColor = ColorUtility.White;
					break;

				case RunwaySurfaceType.Grass:
					fillColor = ColorUtility.FromArgb(106, 151, 64);
					borderColor = ColorUtility.FromArgb(255, 255, 128);
					break;

				case RunwaySurfaceType.Snow:
					fillColor = ColorUtility.White;
					borderColor = ColorUtility.Gray;
					textColor = ColorUtility.Black;
					break;

				case RunwaySurfaceType.Water:
					fillColor = ColorUtility.FromArgb(207, 236, 251);
					borderColor = ColorUtility.FromArgb(0, 177, 237);
					break;

                case RunwaySurfaceType.Heliport:
                    fillColor = ColorUtility.FromArgb(244, 164, 96);
				    borderColor = ColorUtility.Brown;
				    textColor = ColorUtility.Brown;
                    break;

				default:
					fillColor = ColorUtility.Brown;
					borderColor = ColorUtility.FromArgb(244, 164, 96);
					break;
			}
		}
	}

	/// <summary>
	/// AviationMapRenderer carries this into each render session.
	/// </summary>
	internal class AirfieldDetailRenderingOptions
	{
		public bool ShowTrafficGuidance = true;
	}

	/// <summary>
	/// One record per runway, built by CreateRunwayDrawingInformation and read by the drawing
	/// methods. The precision flag is set only through the constructor, while the other fields are
	/// public and mutable. Invalid is made with the private constructor and keeps default values.
	/// </summary>
	internal class RunwayDrawingInformation
	{
		public static readonly RunwayDrawingInformation Invalid = new RunwayDrawingInformation();

		private RunwayDrawingInformation()
		{
		}

		public RunwayDrawingInformation(bool mappedPrecisely)
		{
			this.mappedPrecisely = mappedPrecisely;
		}

		private bool mappedPrecisely;
		public bool MappedPrecisely
		{
			get { return mappedPrecisely; }
		}

		public Runway runway;
		public RunwayEnd baseEnd;
		public RunwayEnd farEnd;
		/// <summary>
		/// Screen heading, in degrees, from the base threshold to the far threshold.
		/// </summary>
		public float angle;
		public Color fillColor;
		public Color borderColor;
		public Color textColor;
		public PointF[] polygon;
		/// <summary>
		/// Designators sit at the threshold points. The end points bound the polygon and differ
		/// from the thresholds only where a threshold is displaced.
		/// </summary>
		public PointF baseThresholdPoint;
		public PointF farThresholdPoint;
		public PointF baseEndPoint;
		public PointF farEndPoint;
		public EarthPosition basePosition;
		public EarthPosition farPosition;
		public float runwayWidthInPixels;
	}
}
