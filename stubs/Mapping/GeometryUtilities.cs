// Stand-in for Garvelix.Mapping.GeometryUtilities (outside library): point-in-polygon, clipping
// and thinning of position lists, treating longitude/latitude as plane coordinates.
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping
{
    public static class GeometryUtilities
    {
        /// <summary>Even-odd test of whether the position lies inside the polygon.</summary>
        public static bool PointInPolygon(EarthPosition[] polygon, EarthPosition position)
        {
            if (polygon == null || polygon.Length < 3) return false;
            double x = position.LongitudeInDegrees, y = position.LatitudeInDegrees;
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                double xi = polygon[i].LongitudeInDegrees, yi = polygon[i].LatitudeInDegrees;
                double xj = polygon[j].LongitudeInDegrees, yj = polygon[j].LatitudeInDegrees;
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>True when the direct line between the positions crosses the 180 meridian.</summary>
        public static bool CrossesDateline(EarthPosition a, EarthPosition b)
        {
            return Math.Abs(a.LongitudeInDegrees - b.LongitudeInDegrees) > 180.0;
        }

        /// <summary>
        /// Thins a line so that consecutive kept points are at least spacing nautical miles apart.
        /// The first point is kept, and the last unless closed (a ring, whose last point joins the first).
        /// </summary>
        public static EarthPosition[] ReduceLineComplexity(EarthPosition[] points, double spacing, bool closed)
        {
            if (points == null || points.Length < 3 || !(spacing > 0)) return points;
            List<EarthPosition> kept = new List<EarthPosition>(points.Length);
            kept.Add(points[0]);
            for (int i = 1; i < points.Length - 1; i++)
            {
                if (GreatCircle.CalculateDistance(kept[kept.Count - 1], points[i]) >= spacing)
                    kept.Add(points[i]);
            }
            if (!closed || GreatCircle.CalculateDistance(kept[kept.Count - 1], points[points.Length - 1]) >= spacing)
                kept.Add(points[points.Length - 1]);
            return kept.ToArray();
        }

        enum Edge { West, East, South, North }

        static bool Inside(EarthPosition p, Edge edge, EarthClippingRegion r)
        {
            switch (edge)
            {
                case Edge.West: return p.LongitudeInDegrees >= r.FurthestWest;
                case Edge.East: return p.LongitudeInDegrees <= r.FurthestEast;
                case Edge.South: return p.LatitudeInDegrees >= r.FurthestSouth;
                default: return p.LatitudeInDegrees <= r.FurthestNorth;
            }
        }

        static EarthPosition Intersect(EarthPosition a, EarthPosition b, Edge edge, EarthClippingRegion r)
        {
            double ax = a.LongitudeInDegrees, ay = a.LatitudeInDegrees, bx = b.LongitudeInDegrees, by = b.LatitudeInDegrees;
            if (edge == Edge.West || edge == Edge.East)
            {
                double x = edge == Edge.West ? r.FurthestWest : r.FurthestEast;
                return new EarthPosition(x, ay + (by - ay) * (x - ax) / (bx - ax));
            }
            double y = edge == Edge.South ? r.FurthestSouth : r.FurthestNorth;
            return new EarthPosition(ax + (bx - ax) * (y - ay) / (by - ay), y);
        }

        /// <summary>Clips a polygon to the region (Sutherland-Hodgman); may return fewer than 3 points.</summary>
        public static EarthPosition[] SutherlandHodgman(EarthClippingRegion region, EarthPosition[] polygon)
        {
            List<EarthPosition> output = new List<EarthPosition>(polygon);
            foreach (Edge edge in new[] { Edge.West, Edge.East, Edge.South, Edge.North })
            {
                List<EarthPosition> input = output;
                output = new List<EarthPosition>(input.Count + 4);
                if (input.Count == 0) break;
                EarthPosition previous = input[input.Count - 1];
                foreach (EarthPosition current in input)
                {
                    bool currentInside = Inside(current, edge, region);
                    bool previousInside = Inside(previous, edge, region);
                    if (currentInside)
                    {
                        if (!previousInside) output.Add(Intersect(previous, current, edge, region));
                        output.Add(current);
                    }
                    else if (previousInside)
                    {
                        output.Add(Intersect(previous, current, edge, region));
                    }
                    previous = current;
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Clips an open line to the region (Liang-Barsky per segment). The kept pieces are joined
        /// in order into one list; a line wholly outside gives an empty array.
        /// </summary>
        public static EarthPosition[] ClipPolyline(EarthClippingRegion region, EarthPosition[] line)
        {
            List<EarthPosition> output = new List<EarthPosition>();
            for (int i = 0; i + 1 < line.Length; i++)
            {
                double x0 = line[i].LongitudeInDegrees, y0 = line[i].LatitudeInDegrees;
                double dx = line[i + 1].LongitudeInDegrees - x0, dy = line[i + 1].LatitudeInDegrees - y0;
                double t0 = 0, t1 = 1;
                double[] p = { -dx, dx, -dy, dy };
                double[] q = { x0 - region.FurthestWest, region.FurthestEast - x0, y0 - region.FurthestSouth, region.FurthestNorth - y0 };
                bool visible = true;
                for (int k = 0; k < 4 && visible; k++)
                {
                    if (p[k] == 0) { if (q[k] < 0) visible = false; }
                    else
                    {
                        double t = q[k] / p[k];
                        if (p[k] < 0) { if (t > t1) visible = false; else if (t > t0) t0 = t; }
                        else { if (t < t0) visible = false; else if (t < t1) t1 = t; }
                    }
                }
                if (!visible) continue;
                EarthPosition a = new EarthPosition(x0 + t0 * dx, y0 + t0 * dy);
                EarthPosition b = new EarthPosition(x0 + t1 * dx, y0 + t1 * dy);
                if (output.Count == 0 || output[output.Count - 1] != a) output.Add(a);
                output.Add(b);
            }
            return output.ToArray();
        }
    }
}
