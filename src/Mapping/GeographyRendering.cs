/*
 * Draws geography map entities (ground cover, roads, railways, rivers, mountain passes, tunnel
 * entrances and instrument approach fans) and lays out text one character at a time along a
 * polyline. Most render methods take a RenderEntityEventArgs, project world positions through
 * e.Projection, get pens or brushes from ChartRenderer.Current and draw through e.Context. Some
 * also set e.Result so the drawn symbol can be hit-tested. Two static entities at the end of the
 * class are passed to ChartRenderer only to pick colours for tunnel entrances and approach fans.
 */
using System.Drawing;
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Drawing.Drawing2D;
using Garvelix.PelroZo.Drawing;
using StringMetricsFunction=System.Func<System.Drawing.Size,float,float,float,float>;

using System.Globalization;
using Garvelix.PelroZo.Properties;
using Garvelix.Aviation.Managers;


namespace Garvelix.PelroZo.Mapping
{
	static class GeographyRendering
	{
		/// <summary>
		/// Passes the entity's geometry and type to the general overload. The cast to
		/// PortableProjection throws InvalidCastException if e.Projection is any other projection
		/// type.
		/// </summary>
		public static void RenderGroundCover(RenderEntityEventArgs e, GroundCover groundCover)
		{
			RenderGroundCover(e.Context, e.ProjectedDataCache, (PortableProjection)e.Projection, groundCover.Geometry, groundCover.Type, e.Printing);
		}

		public static void RenderGroundCover(DrawingContext context, ProjectedDataCache projectedDataCache, PortableProjection projection, TwoDimensionalGeometry geometry, GroundCoverType type, bool printing)
		{
			PelroZoPen backgroundPen;
			// The renderer returns the fill brush and gives the outline pen through the out
			// parameter. Drawing happens when either one is non-null, so a type that has neither
			// is skipped.
			var brush = ChartRenderer.Current.CreateGroundCoverBrush(projection, type, out backgroundPen);
			if (brush != null || backgroundPen != null)
				MapDrawingUtilities.DrawTwoDimensionalGeometry(context, projectedDataCache, projection, geometry, brush, backgroundPen);
		}

		/// <summary>
		/// Measures each character on its own as a one-character string and also returns the sum of
		/// those widths. DrawTextAlongLine steps along the line using these per-character widths.
		/// Empty text gives an empty array and a total of zero.
		/// </summary>
		static void MeasureCharacters(DrawingContext context, string text, Font font, out float[] characterWidths, out float totalCharacterWidth)
		{
			characterWidths = new float[text.Length];
			totalCharacterWidth = 0;

			for (int i = 0; i < text.Length; i++)
			{
				characterWidths[i] = IndependentText.MeasureTextSingleLine((Graphics)context, text.Substring(i, 1), font).Width;
				totalCharacterWidth += characterWidths[i];
			}
		}

		/// <summary>
		/// Same as the full overload, but the character positions are not collected.
		/// </summary>
		public static void DrawTextAlongLine(DrawingContext context, string text, Font baseFont, PointF[] line, Color color, bool padCharacters)
		{
			DrawTextAlongLine(context, text, baseFont, line, color, padCharacters, false);
		}

		/// <summary>
		/// Draws each character rotated to follow the polyline. Returns null when the text has
		/// fewer than two characters, when it measures zero width, or when an exception is caught.
		/// Otherwise it returns one centre point per character if withOutput is true, and null if
		/// it is false.
		/// </summary>
		public static PointF[] DrawTextAlongLine(DrawingContext context, string text, Font baseFont, PointF[] line, Color color, bool padCharacters, bool withOutput)
		{
			float totalCharacterWidth = 0;
			try
			{
				// The two-character minimum also keeps the divisor text.Length - 1 in the extraGap
				// step from being zero.
				if (text.Length < 2)
					return null;
				float lineLength = PolygonUtilities.MeasureLine(line);
				Font font = baseFont;
				MeasureCharacters(context, text, font, out float[] characterWidths, out totalCharacterWidth);
				if (totalCharacterWidth == 0)
					return null;

				// With padding, short text is enlarged to fill about a quarter of the line, then
				// measured again. Example: a line of 400 and a text width of 50 give ratio 100 /
				// 50 = 2, so the font size doubles. colorRatio is then 0.5, which halves the
				// alpha. The 0.25 floor keeps at least a quarter of the alpha however far the font
				// grows.
				if (totalCharacterWidth < lineLength * 0.25f && padCharacters)
				{
					// Make text bigger so we space it better
					var ratio = (lineLength * 0.25f) / totalCharacterWidth;
					font = ScaledRendering.AlterFontSize(baseFont, baseFont.Size * ratio);
					MeasureCharacters(context, text, font, out characterWidths, out totalCharacterWidth);
					var colorRatio = Math.Max((float)baseFont.Size / font.Size, 0.25f);
					color = ColorUtility.FromArgb((int)(color.A * colorRatio), color);
				}
				else if (totalCharacterWidth > lineLength)
				{
					// Text longer than the line is shrunk in proportion. Example: a line of 100
					// and a text width of 150 scale the font by about 0.667, and the text is
					// measured again.
					float ratio = lineLength / totalCharacterWidth;
					font = ScaledRendering.AlterFontSize(baseFont, baseFont.Size * ratio);
					MeasureCharacters(context, text, font, out characterWidths, out totalCharacterWidth);
				}

				// With padding, the leftover length is shared among the text.Length - 1 spaces
				// between characters. Example: a line of 300 and five characters of total width
				// 200 leave a gap of 100, so each space gets 25.
				float gap = lineLength - totalCharacterWidth;
				float extraGap = 0;
				if (gap > 0)
				{
					if (padCharacters)
						extraGap = gap / (text.Length - 1);
				}

				bool textDescendsLeftToRight = false;
				// A negative angle from the first point to the last makes GetPointOnLine walk the
				// line from its last point back to its first. The characters then run against the
				// order of the points.
				float rotation = PolygonUtilities.GetAngleBetween(line[0], line[line.Length - 1]); ;
				if (rotation < 0)
					textDescendsLeftToRight = true;
				// Without padding the text is centred on the line. Example: a line of 300 and text
				// of 200 make the first character start at 50.
				float distanceAlongLine = padCharacters ? 0 : lineLength / 2 - totalCharacterWidth / 2;
				PointF[] output = withOutput ? new PointF[text.Length] : null;
				for (int i = 0; i < text.Length; i++)
				{
					// Moving by half a width places the point at the character's centre. The
					// second half-width and the extraGap are added after drawing.
					distanceAlongLine += characterWidths[i] / 2;
					GetPointOnLine(line, distanceAlongLine, textDescendsLeftToRight, out PointF location, out float angle);
					if (withOutput)
					{
						output[i] = location;
						// The first and last output points are pushed half a character width
						// beyond their centres, backward for the first and forward for the last.
						if (i == 0)
						{
							// The first letter should be in a circle around the start
							output[i] = PolygonUtilities.GetCirclePoint(location, characterWidths[i] / 2.0, angle - 180);
						}
						else if (i == text.Length - 1)
						{
							// The last letter should be in a circle around the end
							output[i] = PolygonUtilities.GetCirclePoint(location, characterWidths[i] / 2.0, angle);
						}
					}
					// Rotates each glyph by the local segment angle minus 90 degrees.
					context.DrawRotatedLabel(font, text.Substring(i, 1), location, angle - 90, TextVAlign.Middle, color);
					distanceAlongLine += characterWidths[i] / 2;
					distanceAlongLine += extraGap;
				}
				// Only a font created here by scaling is disposed; baseFont belongs to the caller.
				if (font != baseFont)
					font.Dispose();

				return output;
			}
			catch (System.Runtime.InteropServices.ExternalException)
			{
				// sometimes we get a GDIPlus error, probably because we get pushed for resources
				// if we try drawing an array with zero members. whatever. don't crash.
				return null;
			}
			catch (Exception ex)
			{
				// Logs the text and the measured width, then returns null as the other failure
				// paths do.
				CrashReporter.LogException(ex, $"Text Line {text}, {totalCharacterWidth}");
				return null;
			}
		}

		/// <summary>
		/// Finds the point at a given distance along the polyline and the direction of the segment
		/// that holds it. With rotate set, it measures from the last point backward. A negative
		/// distance snaps to the start, and a distance past the total length snaps to the end. The
		/// line needs at least two points.
		/// </summary>
		static void GetPointOnLine(PointF[] line, float distanceAlongLine, bool rotate, out PointF location, out float angle)
		{
			if (distanceAlongLine < 0)
			{
				if (rotate)
				{
					location = line[line.Length - 1];
					angle = PolygonUtilities.GetAngleBetween(line[line.Length - 1], line[line.Length - 2]);
				}
				else
				{
					location = line[0];
					angle = PolygonUtilities.GetAngleBetween(line[0], line[1]);
				}
				return;
			}

			float currentDistance = 0;
			for (int j = 1; j < line.Length; j++)
			{
				// With rotate set, the first pass (j = 1) gives i = n - 2 and index0 = n - 1, so
				// segments are visited from the end toward the start.
				int i = rotate ? line.Length - 1 - j : j;
				int index0 = rotate ? i + 1 : i - 1;
				float distance = PolygonUtilities.CalculateDistance(line[index0], line[i]);
				if (distanceAlongLine < currentDistance + distance)
				{
					angle = PolygonUtilities.GetAngleBetween(line[index0], line[i]);
					// Example: with segments of 10 and 20 and a distance of 15, the first segment
					// ends at 10, which is not past 15, so currentDistance becomes 10. In the
					// second segment the point lies 5 from that segment's start.
					location = PolygonUtilities.GetCirclePoint(line[index0], distanceAlongLine - currentDistance, angle);
					return;
				}
				else
					currentDistance += distance;
			}
			// We didn't find a break point so must be off the end
			if (rotate)
			{
				location = line[0];
				angle = PolygonUtilities.GetAngleBetween(line[1], line[0]);
			}
			else
			{
				location = line[line.Length - 1];
				angle = PolygonUtilities.GetAngleBetween(line[line.Length - 2], line[line.Length - 1]);
			}
		}

		public static void RenderNameLine(RenderEntityEventArgs e, NameLine nl)
		{
			// No longer display NEFs at the moment
		}

		/// <summary>
		/// scaleForStyle is 2 at a map scale of 100000 or less and falls linearly to 1 at 500000
		/// and above. Example: a scale of 300000 gives 1 + 200000 / 400000 = 1.5. The label is set
		/// in an italic serif face.
		/// </summary>
		static Font CreateSceneryLabelFont(LabelContext labelContext, SceneryLabelType labelType, float mapScale)
		{
			float scaleForStyle = 1;
			if (mapScale <= 100000)
				scaleForStyle = 2;
			else if (mapScale < 500000)
				scaleForStyle = 1 + (500000 - mapScale) / 400000;
			
			var minMapAreaFontInPoints = 8;
			var maxMapAreaFontInPoints = 17f;

			var mFontSize = GetSceneryLabelFontSize(minMapAreaFontInPoints, maxMapAreaFontInPoints, labelType) * scaleForStyle;			

			return new Font(FontSizing.SerifFontFamily, mFontSize, FontStyle.Italic);
		}

		public static void RenderNamePoint(RenderEntityEventArgs e, NamePoint np, float scale)
		{
			// No longer display named points at the moment
		}

		/// <summary>
		/// Maps a label type to a size between minFontSize and maxFontSize. The numbered cases
		/// subtract the first member of their group, so they rely on the members of each group
		/// being consecutive enum values.
		/// </summary>
		static float GetSceneryLabelFontSize(float minFontSize, float maxFontSize, SceneryLabelType labelType)
		{
			switch (labelType)
			{
				case SceneryLabelType.Hills: return maxFontSize * 2;
				case SceneryLabelType.Hill01:
				case SceneryLabelType.Hill02:
				case SceneryLabelType.Hill03:
				case SceneryLabelType.Hill04:
				case SceneryLabelType.Hill05:
				case SceneryLabelType.Hill06:
					{
						// Hill01 to Hill06 give fractions 0 to 1 in fifths. Example: Hill03 gives
						// 2 / 5 = 0.4, so with 8 and 17 the size is 8 + 9 * 0.4 = 11.6.
						int hillId = labelType - SceneryLabelType.Hill01;
						float fraction = hillId / 5f;
						return minFontSize + (maxFontSize - minFontSize) * fraction;
					}
				case SceneryLabelType.Mountain01:
				case SceneryLabelType.Mountain02:
				case SceneryLabelType.Mountain03:
				case SceneryLabelType.Mountain04:
				case SceneryLabelType.Mountain05:
				case SceneryLabelType.Mountain06:
					{
						int mountainId = labelType - SceneryLabelType.Mountain01;
						float fraction = mountainId / 5f;
						return minFontSize + (maxFontSize - minFontSize) * fraction;
					}
				case SceneryLabelType.Desert01:
				case SceneryLabelType.Desert02:
				case SceneryLabelType.Desert03:
					{
						int desertId = labelType - SceneryLabelType.Desert01;
						// The desert fractions are 0, 0.25 and 0.5, so Desert03 reaches only
						// halfway: with 8 and 17 that is 12.5.
						float fraction = (desertId / 2f) * 0.5f;
						return minFontSize + (maxFontSize - minFontSize) * fraction;
					}
				case SceneryLabelType.Forests: return minFontSize * 0.85f;
				default: return minFontSize;
			}
		}

		public static void RenderRoadLabel(RenderEntityEventArgs e, RoadLabel rl, EntityLabellingOptions options, float scale)
		{
			// No longer display road labels
		}

		public static void RenderMountainPass(RenderEntityEventArgs e, MountainPass pass, float scale)
		{
			// The symbol is 5 * scale pixels across. rect is used both for hit-testing and as the
			// label anchor.
			Point point = e.Projection.WorldToLocalPlatform(pass.Position).Round();
			int diameter = (int)(5 * scale);

			Color fillColor = ColorUtility.FromArgb(255, 255, 100, 100);
			Color lineColor = ColorUtility.FromArgb(128, 0, 0);

			Rectangle rect;
			// With an angle, two bracket shapes are drawn on opposite sides of the point with a
			// small filled dot at its centre, inside a rect twice the diameter. Without an angle,
			// a plain filled circle of one diameter is drawn.
			if (pass.HasAngle)
			{
				rect = new Rectangle(point.X - diameter, point.Y - diameter, diameter * 2, diameter * 2);
				PelroZoPen pen = new PelroZoPen(lineColor, scale * 1.5f);
				// Subtracting the projection rotation makes the symbol turn with the map. The
				// short cast drops any fractional degrees.
				short passAngle = (short)(pass.AngleInDegrees - e.Projection.Rotation);
				DrawPassAngle(e.Context, pen, PolygonUtilities.GetCirclePoint(point, diameter / 2, passAngle + 90), passAngle, diameter, 45);
				DrawPassAngle(e.Context, pen, PolygonUtilities.GetCirclePoint(point, diameter / 2, passAngle - 90), passAngle, diameter, -45);
				e.Context.DrawEllipse(new RectangleF(point.X - scale, point.Y - scale, scale * 2, scale * 2), new PelroZoSolidBrush(lineColor), null);
			}
			else
			{
				rect = new Rectangle(point.X - (diameter / 2), point.Y - (diameter / 2), diameter, diameter);
				e.Context.DrawEllipse(rect, new PelroZoSolidBrush(fillColor), new PelroZoPen(lineColor, 1));
			}

			e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, rect);

			var labelToDraw = ChartRenderer.Current.CreateEntityLabel(pass);
			if (labelToDraw != null)
			{
				e.LabelContext.AddPointLabel(rect, labelToDraw, true);
			}
		}

		/// <summary>
		/// Draws a stroke of length 2 * size centred on basePoint along angle. At each end a tick
		/// of length size is angled off by tangent, mirrored between the two ends. The callers pass
		/// +45 and -45 so the two sides flare in opposite directions.
		/// </summary>
		static void DrawPassAngle(DrawingContext context, PelroZoPen pen, PointF basePoint, short angle, float size, int tangent)
		{
			PointF end = PolygonUtilities.GetCirclePoint(basePoint, size, angle);
			PointF scalloped_end = PolygonUtilities.GetCirclePoint(basePoint, size, angle + 180);
			context.DrawLines(pen, new PointF[] { PolygonUtilities.GetCirclePoint(end, size, angle + tangent), end, scalloped_end, PolygonUtilities.GetCirclePoint(scalloped_end, size, angle + 180 - tangent) });
		}

		public static void RenderTunnelEntrance(RenderEntityEventArgs e, TunnelEntrance te, float scale)
		{
			PointF point = e.Projection.WorldToLocalPlatform(te.Position);
			float lineThickness;
			float tunnelMarkerWidth;
			Color tunnelMarkerColor;
			switch (te.Type)
			{
				case TunnelEntranceType.Railway:
				default:
					// Stroke width is at least 1.5 pixels. The marker width is capped by the
					// projection's EighthMile, at 1.0 times for railways and 1.2 times for roads.
					lineThickness = Math.Max(ScaledRendering.MMPrecise(0.4f), 1.5f);
					tunnelMarkerWidth = Math.Min(lineThickness * 3, e.Projection.EighthMile * 1.0f);
					tunnelMarkerColor = ChartRenderer.Current.RailwayColor;
					break;
				case TunnelEntranceType.Road:
					lineThickness = Math.Max(ScaledRendering.MMPrecise(0.4f), 1.5f);
					tunnelMarkerWidth = Math.Min(lineThickness * 4, e.Projection.EighthMile * 1.2f);
					// The road colour comes from the pen the renderer would use for
					// dummyRoadForTunnelEntranceColoring, with its alpha forced to 255.
					tunnelMarkerColor = ChartRenderer.Current.CreateRoadPen(dummyRoadForTunnelEntranceColoring, e.Projection, out PelroZoPen roadMedianColor).Color;
					tunnelMarkerColor = ColorUtility.FromArgb(255, tunnelMarkerColor);
					break;
			}

			PelroZoPen pen = new PelroZoPen(tunnelMarkerColor, lineThickness);
			// The four points form an open bracket around the entrance. The outer ends sit at full
			// width and 110 degrees to either side of the angle, and the inner corners sit at 0.6
			// width and 90 degrees to either side.
			int angle = te.AngleInDegrees - 270 - (int)e.Projection.Rotation;
			PointF[] l = new PointF[]
			{
				PolygonUtilities.GetCirclePoint(point, tunnelMarkerWidth, angle - 110),
				PolygonUtilities.GetCirclePoint(point, tunnelMarkerWidth * 0.6f, angle - 90),
				PolygonUtilities.GetCirclePoint(point, tunnelMarkerWidth * 0.6f, angle + 90),
				PolygonUtilities.GetCirclePoint(point, tunnelMarkerWidth, angle + 110)
			};
			e.Context.DrawLines(pen, l);
		}

		public static void RenderRailway(RenderEntityEventArgs e, Railway railway)
		{
			var railwayPen = ChartRenderer.Current.CreateRailwayPen(railway, e.Projection);
			MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, e.Projection, railway.Geometry, null, railwayPen);
		}

		public static void RenderRoad(RenderEntityEventArgs e, Road road)
		{
			// The median pen is drawn over the road stroke only when the road has a median and the
			// renderer supplied a median pen.
			var roadPen = ChartRenderer.Current.CreateRoadPen(road, e.Projection, out PelroZoPen medianPen);
			if (roadPen != null)
				MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, e.Projection, road.Geometry, null, roadPen);

			if (road.Median && medianPen != null)
				MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, e.Projection, road.Geometry, null, medianPen);
		}

		public static void RenderRiver(RenderEntityEventArgs e, River river)
		{
			var pen = ChartRenderer.Current.CreateRiverPen(river, e.Projection);
			if (pen != null)
				MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.ProjectedDataCache, e.Projection, river.Geometry, null, pen);
		}

		public static void RenderBuiltUp(RenderEntityEventArgs e, BuiltUpGeography entity)
		{
			RenderGroundCover(e.Context, e.ProjectedDataCache, (PortableProjection)e.Projection, entity.Geometry, GroundCoverType.BuiltUp, e.Printing);
		}

		public static void RenderTrees(RenderEntityEventArgs e, TreesGeography entity)
		{
			RenderGroundCover(e.Context, e.ProjectedDataCache, (PortableProjection)e.Projection, entity.Geometry, GroundCoverType.Trees, e.Printing);
		}

		public static void RenderSand(RenderEntityEventArgs e, Sand entity)
		{
			RenderGroundCover(e.Context, e.ProjectedDataCache, (PortableProjection)e.Projection, entity.Geometry, GroundCoverType.Sand, e.Printing);
		}

		/// <summary>
		/// Draws a fan spreading 5 degrees to each side, pointing opposite the approach angle. Its
		/// length is the projected distance between Position and EndPosition. The hit-test triangle
		/// covers the fan's two edges.
		/// </summary>
		public static void RenderInstrumentApproachFan(RenderEntityEventArgs e, InstrumentApproachFan fan, float scale)
		{
			float distanceAtMaximumDisplayRange = PolygonUtilities.CalculateDistance(e.Projection.WorldToLocalPlatform(fan.Position), e.Projection.WorldToLocalPlatform(fan.EndPosition));
			PointF point = e.Projection.WorldToLocalPlatform(fan.Position);
			float angle = fan.AngleInDegrees - 180 - e.Projection.Rotation;
			PointF fan0 = PolygonUtilities.GetCirclePoint(point, distanceAtMaximumDisplayRange, angle - 5);
			PointF fan1 = PolygonUtilities.GetCirclePoint(point, distanceAtMaximumDisplayRange, angle + 5);
			float fanDistance = PolygonUtilities.CalculateDistance(fan0, fan1);
			// Thickness is 2% of the width across the fan's open end, at least 1 pixel and at most
			// 1 mm. The minimum is applied last, so 1 mm wins if it projects smaller than 1 pixel.
			float lineThickness = Math.Max(fanDistance * 0.02f, 1);
			lineThickness = Math.Min(lineThickness, ScaledRendering.MM(1));
			// The pen colour comes from the waypoint symbol for fakeIls and is redrawn at alpha
			// 75.
			var fanPen = ChartRenderer.Current.CreateWaypointSymbol(fakeIls, lineThickness).Pen;
			fanPen = new PelroZoPen(ColorUtility.FromArgb(75, fanPen.Color), fanPen.Thickness);
			e.Context.DrawLine(fanPen, point, fan0);
			e.Context.DrawLine(fanPen, point, fan1);
			float ticks = distanceAtMaximumDisplayRange / 20;
			// Draws 20 chevrons, one every twentieth of the length. The +1 tolerance keeps the
			// last chevron despite float rounding. The ticks > 0 test stops the loop when both
			// positions project to the same point.
			for (float distance = ticks; ticks > 0 && distance <= distanceAtMaximumDisplayRange + 1; distance += ticks)
			{
				PointF fan0af = PolygonUtilities.GetCirclePoint(point, distance, angle - 5);
				PointF fan1af = PolygonUtilities.GetCirclePoint(point, distance, angle + 5);
				float fanDistanceAF = PolygonUtilities.CalculateDistance(fan0af, fan1af) / 2;
				// Each chevron's tip is pulled back toward the origin by half the width across the
				// fan at that distance.
				PointF middleAF = PolygonUtilities.GetCirclePoint(point, distance - fanDistanceAF, angle);
				e.Context.DrawLines(fanPen, new[] { fan0af, middleAF, fan1af });
			}
			e.Result = EntityRenderResult.CreateHitTestPolygon(e.Entity, new[] { point, fan0, fan1 });
		}

		public static void RenderMaximumElevationFigures(RenderEntityEventArgs e, GridMefService mefService)
		{
			// Disabled for now
		}

		/// <summary>
		/// Skips NaN values and values below 100 in magnitude. A negative value is drawn in a
		/// different colour using its absolute value.
		/// </summary>
		static void RenderMaximumElevationFigure(RenderEntityEventArgs e, GridMefService mefService, float latitude, float longitude)
		{
			float mef = mefService.GetMaximumObstruction(longitude, latitude);
			if (float.IsNaN(mef))
				return;

			bool isDepression = false;
			if (mef < 0)
			{
				isDepression = true;
				mef = -mef;
			}

			if (mef < 100)
				return;

			// Rounds up to the next hundred and splits it into thousands and hundreds. Example:
			// 2345 gives 2400, drawn as a large 2 followed by a smaller 4.
			int mefCeil = (int)Math.Round(Math.Ceiling(mef / 100) * 100);
			int wholeThousands = mefCeil / 1000;
			int remainingHundreds = (mefCeil % 1000) / 100;

			Color figureColor = isDepression ? ColorUtility.FromArgb(128, 0, 0, 92) : ColorUtility.FromArgb(128, 0, 92, 0);

			var pointOnNextLongitude = e.Projection.WorldToLocalPlatform(new EarthPosition(longitude + 1, latitude));
			float oneDegreeOfLongitude = PolygonUtilities.CalculateDistance(pointOnNextLongitude, e.Projection.WorldToLocalPlatform(new EarthPosition(longitude, latitude)));

			// The font is 15% of the projected width of one degree of longitude, but never less
			// than 7 mm. The hundreds digit uses half that height.
			float fontSize = Math.Max(oneDegreeOfLongitude * 0.15f, ScaledRendering.MM(7));
			using (Font wholeFont = e.Context.Graphics.CreateFontToFitHeight(@"Tahoma", FontStyle.Regular, fontSize, "#"))
			using (Font remainderFont = e.Context.Graphics.CreateFontToFitHeight(@"Tahoma", FontStyle.Regular, fontSize * 0.5f, "#"))
			{
				var wholeText = wholeThousands.ToString(CultureInfo.CurrentCulture);
				var remainderText = remainingHundreds.ToString(CultureInfo.CurrentCulture);

				var wholeSize = e.Context.MeasureText(wholeText, wholeFont);
				var remainderSize = e.Context.MeasureText(remainderText, remainderFont);
				var totalSize = new Size(wholeSize.Width + remainderSize.Width, Math.Max(wholeSize.Height, remainderSize.Height));

				// The label is placed away from the next longitude's point, at 315 degrees minus
				// the map rotation. The distance is 0.7 times the diagonal of a square whose side
				// is the label width.
				var labelPoint = PolygonUtilities.GetCirclePoint(pointOnNextLongitude, PolygonUtilities.CalculateDistance(PointF.Empty, new PointF(totalSize.Width, totalSize.Width)) * 0.7f, 315f - (float)(e.Projection.Rotation));
				var wholeRectangle = new Rectangle((int)labelPoint.X - totalSize.Width / 2, (int)labelPoint.Y - totalSize.Height / 2, wholeSize.Width, wholeSize.Height);
				var remainderRectangle = new Rectangle((int)labelPoint.X + wholeSize.Width - totalSize.Width / 2, (int)labelPoint.Y - totalSize.Height / 2, remainderSize.Width, wholeSize.Height);
				// Raises the hundreds digit by 10% of its height.
				remainderRectangle.Y -= (int)(remainderRectangle.Height * 0.1);

				e.Context.DrawText(wholeText, wholeFont, wholeRectangle, TextHAlign.Center, TextVAlign.Middle, false, figureColor, ColorUtility.Transparent);
				e.Context.DrawText(remainderText, remainderFont, remainderRectangle, TextHAlign.Center, TextVAlign.Middle, false, figureColor, ColorUtility.Transparent);
			}
		}

		/// <summary>
		/// Both entities sit at EarthPosition.PelroZo and are read only for styling. The road is a
		/// minor road without a median and has a two-point line. The radio aid has type Ils.
		/// </summary>
		static Road dummyRoadForTunnelEntranceColoring = new Road(RoadType.Minor, false, new PolylineGeometry(new EarthPosition[] { EarthPosition.PelroZo, EarthPosition.PelroZo }));
		static RadioAid fakeIls = new RadioAid(string.Empty, string.Empty, EarthPosition.PelroZo, RadioAidType.Ils, 0, 0d, 0m, 0d);
    }
}
