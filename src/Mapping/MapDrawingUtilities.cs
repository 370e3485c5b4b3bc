/*
 * Projects earth positions into platform pixel points and draws two-dimensional geometry with
 * them. GetOrCreatePoints consults the optional ProjectedDataCache, otherwise projects under a
 * lock through a shared static buffer and caches a copy. DrawTwoDimensionalGeometry then strokes
 * polylines, fills and outlines ring-split polygons with holes, or clips plain polygons to the
 * inflated client bounds first. Dashed pens of thickness 1.5 or more use the native dotted-line
 * routine.
 */
using System;
using Garvelix.Mapping;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal static class MapDrawingUtilities
	{
		public static PointF[] ProjectPositions(PortableProjection projection, EarthPosition[] positions)
		{
			PointF[] points = new PointF[positions.Length];
			for (int count = 0; count < positions.Length; ++count)
			{
				points[count] = projection.WorldToLocalPlatform(positions[count]);
			}

			return points;
		}

		/// <summary>
		/// Scratch buffer shared by all callers; it only grows and is touched only inside the lock
		/// on sync.
		/// </summary>
		private static PointF[] projectedPoints = null;
		private static object sync = new object();
		public static PointF[] GetOrCreatePoints(ProjectedDataCache projectedDataCache, PortableProjection projection, TwoDimensionalGeometry geometry)
		{
			// A null cache skips lookup and storing; a cached result returns without projecting.
			PointF[] points = projectedDataCache != null ? projectedDataCache.GetCachedPoints(geometry) : null;
			if (points == null)
			{
				lock (sync)
				{
					EarthPosition[] positions = geometry.GetPoints();
						if (positions == null)
						{
							points = new PointF[0];
							if (projectedDataCache != null)
							{
								projectedDataCache.SetCachedPoints(geometry, points);
							}

							return points;
						}
						else
						{
							// Grows only when too short; after a 100-point geometry, a 40-point
							// one reuses it, writing indices 0 to 39.
							if (projectedPoints == null || positions.Length > projectedPoints.Length)
							{
								projectedPoints = new PointF[positions.Length];
							}

							for (int i = 0; i < positions.Length; ++i)
							{
								projectedPoints[i] = projection.WorldToLocalPlatform(positions[i]);
							}

							int positionCount = positions.Length;
							// Copying exactly positionCount points keeps the result independent of
							// later overwrites of the shared buffer.
							points = new PointF[positionCount];
							Array.Copy(projectedPoints, points, positionCount);
						}
				}

				// Can we cache these points?
				if (projectedDataCache != null)
				{
					projectedDataCache.SetCachedPoints(geometry, points);
				}
			}

			return points;
		}

		public static void DrawTwoDimensionalGeometry(DrawingContext context, ProjectedDataCache projectedDataCache, PortableProjection projection, TwoDimensionalGeometry geometry, PelroZoBrush brush, PelroZoPen pen)
		{
			PointF[] points = GetOrCreatePoints(projectedDataCache, projection, geometry);
			if (geometry is PolylineGeometry)
			{
				if (pen != null)
				{
					if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5f)
					{
						// Dashed line - draw native
						if (pen.ShouldDrawOutline)
						{
							using (Pen sdpOutline = pen.CreateSdpOutline())
							{
								context.Graphics.DrawLines(sdpOutline, points);
							}
						}

						// The outline goes first so the dotted line draws over it; false leaves
						// the line open.
						NativeSupport.DrawDottedLine(context.Bitmap, points, pen.Thickness, false, pen.Color, pen.DashStyle);
						return;
					}
					else
					{
						// Solid
						context.Graphics.DrawLines(pen, points);
					}
				}
			}
			else if (geometry is HolyPolygonGeometry)
			{
				if (brush != null)
				{
					NativeSupport.FillPolygon(context.Bitmap, points, ((HolyPolygonGeometry)geometry).StartIndices, brush);
				}

				if (pen != null)
				{
					using (Pen sdp = pen.CreateSdp())
					{
						DrawPolygonWithHoles(context.Graphics, points, ((HolyPolygonGeometry)geometry).StartIndices, null, sdp);
					}
				}
			}
			else
			{
				// Polygon
				RectangleF bounds = projection.GetClientBoundsInPlatformCoordinates();
				// Pen thickness plus 2, e.g. 5 for a 3-pixel pen, so edges created by clipping lie
				// outside the visible area.
				float inflation = pen != null ? pen.Thickness + 2f : 2f;
				bounds = bounds.InflateRect(inflation, inflation);
				points = PolygonUtilities.SutherlandHodgman(bounds, points);
				// Fewer than three points after clipping leaves no area to fill or stroke.
				if (points.Length < 3)
				{
					return;
				}

				if (brush != null)
				{
					// Fill
					NativeSupport.FillPolygon(context.Bitmap, points, brush);
				}

				if (pen != null)
				{
					if (pen.DashStyle != PelroZoDashStyle.Solid && pen.Thickness >= 1.5f)
					{
						if (pen.ShouldDrawOutline)
						{
							using (Pen sdpOutline = pen.CreateSdpOutline())
							{
								context.Graphics.DrawPolygon(sdpOutline, points);
							}
						}

						NativeSupport.DrawDottedLine(context.Bitmap, points, pen.Thickness, true, pen.Color, pen.DashStyle);
						return;
					}
					else
					{
						context.Graphics.DrawPolygon(pen, points);
					}
				}
			}
		}

		/// <summary>
		/// Splits points into rings at startIndices, reversing, rounding and closing each, then
		/// fills only the first ring and outlines all.
		/// </summary>
		internal static void DrawPolygonWithHoles(Graphics graphics, PointF[] points, int[] startIndices, Brush brush, Pen pen)
		{
			Point[][] points2 = new Point[startIndices.Length][];
			// Reverse the point order
			for (int i = 0; i < startIndices.Length; i++)
			{
				// Each ring runs to the next start, the last to the array end; startIndices {0, 5}
				// with 12 points gives 5 and 7.
				int count = i < startIndices.Length - 1 ? (startIndices[i + 1] - startIndices[i]) : (points.Length - startIndices[i]);
				Point[] pts = new Point[count];
				int c = 0;
				for (int j = startIndices[i] + count - 1; j >= startIndices[i]; --j)
				{
					pts[c] = points[j].Round();
					++c;
				}

				// Repeats the first point when the rounded ring is open, so 5 points become 6.
				if (pts[0] != pts[pts.Length - 1])
				{
					Point[] tmp = new Point[pts.Length + 1];
					Array.Copy(pts, 0, tmp, 0, pts.Length);
					tmp[tmp.Length - 1] = tmp[0];
					pts = tmp;
				}

				points2[i] = pts;
			}

			// Draw by polygons
			if (brush != null)
			{
				graphics.FillPolygon(brush, points2[0]);
			}
			if (pen != null)
			{
				foreach (Point[] pts in points2)
				{
					graphics.DrawPolygon(pen, pts);
				}
			}
		}
	}
}
