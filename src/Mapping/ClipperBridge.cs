using System.Collections.Generic;
using System.Drawing;
using ClipperLib;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Moves screen points in and out of the clipping library. Its integer coordinates are tenths
	/// of a pixel, so a buffer distance of one pixel is 10 units.
	/// </summary>
	internal static class ClipperBridge
	{
		/// <summary>
		/// Integer units per pixel.
		/// </summary>
		public const float Scale = 10f;

		public static List<IntPoint> PointsToIntPoints(PointF[] points)
		{
			List<IntPoint> result = new List<IntPoint>(points.Length);
			foreach (PointF point in points)
			{
				result.Add(new IntPoint((double)(point.X * Scale), (double)(point.Y * Scale)));
			}
			return result;
		}

		public static PointF[] IntPointsToPoints(List<IntPoint> points)
		{
			PointF[] result = new PointF[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				result[i] = new PointF(points[i].X / Scale, points[i].Y / Scale);
			}
			return result;
		}

		/// <summary>
		/// Grows closed polygons outward by distance pixels (inward when negative), keeping sharp
		/// corners.
		/// </summary>
		public static List<List<IntPoint>> BufferPolygons(List<List<IntPoint>> polygons, float distance)
		{
			ClipperOffset offsetter = new ClipperOffset();
			offsetter.AddPaths(polygons, JoinType.jtMiter, EndType.etClosedPolygon);
			List<List<IntPoint>> result = new List<List<IntPoint>>();
			offsetter.Execute(ref result, distance * Scale);
			return result;
		}

		/// <summary>
		/// Widens an open line into polygons reaching distance pixels either side of it. Round joins
		/// get round ends; the others get square ends.
		/// </summary>
		public static List<List<IntPoint>> BufferPolyline(List<IntPoint> line, float distance, JoinType joinType)
		{
			ClipperOffset offsetter = new ClipperOffset();
			offsetter.AddPaths(new List<List<IntPoint>> { line }, joinType, joinType == JoinType.jtRound ? EndType.etOpenRound : EndType.etOpenSquare);
			List<List<IntPoint>> result = new List<List<IntPoint>>();
			offsetter.Execute(ref result, distance * Scale);
			return result;
		}

		/// <summary>
		/// Projects the geometry and adds its rings (one for a plain polygon, one per part for a
		/// polygon with holes) to the list.
		/// </summary>
		public static void AddPolygonsToPolygonList(List<List<IntPoint>> polygons, ProjectedDataCache projectedDataCache, PortableProjection projection, Geometry geometry)
		{
			TwoDimensionalGeometry twoDimensional = geometry as TwoDimensionalGeometry;
			if (twoDimensional == null)
			{
				return;
			}

			PointF[] points = MapDrawingUtilities.GetOrCreatePoints(projectedDataCache, projection, twoDimensional);
			if (points.Length == 0)
			{
				return;
			}

			HolyPolygonGeometry holyPolygon = twoDimensional as HolyPolygonGeometry;
			if (holyPolygon != null)
			{
				foreach (PointF[] ring in PolygonUtilities.SplitHolyPolygon(holyPolygon, points))
				{
					polygons.Add(PointsToIntPoints(ring));
				}
			}
			else
			{
				polygons.Add(PointsToIntPoints(points));
			}
		}
	}
}
